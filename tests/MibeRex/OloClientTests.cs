/*
 * Runs OloClient end to end against the stub Mellania API, which an xunit class fixture starts
 * once for the whole class. All tests share that server and its seeded restaurants, menu and
 * products. They create fresh users and baskets, so they do not depend on each other's data. They
 * then check values the server computed: basket totals, coupon and tax, distance order, nested
 * option groups, card checks, saved cards and transfers. The last test swaps in a recording HTTP
 * handler to see which OloClient method is outermost when a request is sent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MellaniaApi;
using MibeRex;
using MibeRex.Entities;
using MibeRex.Exceptions;
using MibeRex.Responses;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Tests.MibeRex
{
    /// <summary>stubs/MellaniaApi on a free loopback port, shared by the tests of this class.</summary>
    public sealed class MellaniaApiServer : IDisposable
    {
        /// <summary>
        /// Server.Start runs when the fixture is built, so the server is up before any test
        /// constructor reads Url. The first bound URL serves as the client's base.
        /// </summary>
        public WebApplication App { get; } = Server.Start();
        public string Url => App.Urls.First();
        /// <summary>
        /// Blocks until the stub stops, since Dispose here is synchronous.
        /// </summary>
        public void Dispose() => App.StopAsync().GetAwaiter().GetResult();
    }

    public class OloClientTests : IClassFixture<MellaniaApiServer>
    {
        private readonly MellaniaApiServer _server;
        private readonly OloClient _client;

        public OloClientTests(MellaniaApiServer server)
        {
            _server = server;
            // xunit builds a new class instance per test, so each test gets its own client, all
            // pointing at the shared server.
            _client = new OloClient(server.Url, "tests", "1.0", "device-1");
        }

        private async Task<User> NewUser(string password = "secret-1")
        {
            // A random hex GUID makes each email unique, so created users never clash on the
            // shared server.
            return await _client.CreateUserAsync("Ada", "Lovelace", Guid.NewGuid().ToString("N") + "@example.com", password);
        }

        [Fact]
        public async Task BasketAtASeededRestaurantCarriesTheTotalsTheServerComputed()
        {
            var basket = await _client.CreateBasketAsync(1, null, OrderMode.OrderAhead);
            // Burger 6.50, double +2.50, cheese +0.75 with its nested Swiss +0.25, 2 ketchup, 1 BBQ +0.30.
            var options = new Dictionary<long, int> { { 302, 1 }, { 303, 1 }, { 305, 1 }, { 306, 2 }, { 307, 1 } };

            // This adds product 101 at quantity 2 with the options above. Per unit it costs 6.50 +
            // 2.50 + 0.75 + 0.25 + 0.30 = 10.30, doubled to 20.60, so the two ketchups add nothing
            // to the price.
            var batch = await _client.AddProductBatchAsync(basket.Id, 101, 2, options, "No onions", null, null);

            Assert.Empty(batch.Errors);
            var line = Assert.Single(batch.Basket.Products);
            Assert.Equal(20.60m, line.TotalCost);
            // Swiss is an option under the cheese option, so it comes back indented one level.
            Assert.Equal(1m, line.Choices.Single(c => c.Name == "Swiss").Indent);
            Assert.Equal(2, line.Choices.Single(c => c.Name == "Ketchup").Quantity);
            var read = await _client.GetBasketAsync(basket.Id);
            Assert.Equal(20.60m, read.SubTotal);
            Assert.Equal(1.65m, read.SalesTax);
            // Total is subtotal plus tax: 20.60 + 1.65 = 22.25.
            Assert.Equal(22.25m, read.Total);

            var coupon = await _client.ApplyCouponAsync(basket.Id, "SAVE5");
            Assert.Equal(5m, coupon.CouponDiscount);
            // The discount comes off the subtotal before tax: 20.60 - 5 = 15.60, and tax falls
            // from 1.65 to 1.25.
            Assert.Equal(15.60m + 1.25m, coupon.Total);

            // A mandatory group left out comes back as a batch error, and the basket keeps its line.
            var refused = await _client.AddProductBatchAsync(basket.Id, 101, 1, new Dictionary<long, int> { { 306, 1 } }, null, null, null);
            // Only the ketchup option is given, so the mandatory Size group is missing. The
            // refusal arrives in Errors rather than as an exception.
            Assert.Contains("Size", refused.Errors[0].Message);
            Assert.Single((await _client.GetBasketAsync(basket.Id)).Products);
        }

        [Fact]
        public async Task WrongRequestsReachTheCallerAsMellaniaApiException()
        {
            // Not-found and bad-login replies are customer friendly, and the server's message
            // becomes the exception message.
            var unknownBasket = await Assert.ThrowsAsync<MellaniaApiException>(() => _client.GetBasketAsync("no-such-basket"));
            Assert.True(unknownBasket.IsCustomerFriendlyError);
            Assert.Equal("The basket could not be found.", unknownBasket.Message);

            var user = await NewUser();
            var badPassword = await Assert.ThrowsAsync<MellaniaApiException>(() => _client.AuthenticateUserAsync(user.EmailAddress, "wrong", null));
            Assert.True(badPassword.IsCustomerFriendlyError);
            Assert.Equal("The email address or password is not correct.", badPassword.Message);

            // An unknown auth token is reported as an expired session, not as a not-found error.
            var expired = await Assert.ThrowsAsync<MellaniaApiException>(() => _client.GetUserAsync("no-such-token"));
            Assert.Equal(ErrorCode.SessionExpired, expired.Error.Code);
        }

        [Fact]
        public async Task RestaurantsNearAPlaceComeNearestFirstWithinTheRadius()
        {
            var nearAirport = (await _client.GetRestaurantsNearAsync(40.6413, -73.7781, 25, 25)).ToList();
            // From the airport coordinates restaurant 3 is nearest, and the next check confirms
            // that distances grow along the list.
            Assert.Equal(new long[] { 3, 2, 1 }, nearAirport.Select(r => r.Id));
            Assert.True(nearAirport[1].Distance < nearAirport[2].Distance);

            var downtown = await _client.GetRestaurantsNearAsync(40.7128, -74.006, 5, 25);
            // Cutting the third argument from 25 to 5 around downtown drops restaurant 3, which
            // the airport search found.
            Assert.DoesNotContain(downtown, r => r.Id == 3);

            // The server resolves the address itself, and restaurant 2 is expected to be nearest
            // to it.
            var byAddress = await _client.GetRestaurantsNearAddressAsync("80 River Road, Springfield", 25, 25);
            Assert.Equal(2, byAddress.First().Id);
        }

        [Fact]
        public async Task MenuAndOptionGroupsArriveWithImageUrlsAndNestedGroupsOneLevelAtATime()
        {
            var menu = await _client.GetMenuAsync(1, null);
            var burger = menu.SelectMany(c => c.Products).Single(p => p.Id == 101);
            // The server returns the image path as an absolute URL built on its own base URL.
            Assert.Equal(_server.Url + "/images/burger.png", burger.Images[0].Url);

            // A shallow fetch marks options that have nested groups with Children and leaves
            // Modifiers null. Those nested groups are then fetched by option id.
            var groups = await _client.GetProductOptionGroupsShallowAsync(101, null);
            var cheese = groups.Single(g => g.Id == 202).Options.Single();
            Assert.True(cheese.Children);
            Assert.Null(cheese.Modifiers);
            var nested = await _client.GetNestedOptionGroupsAsync(cheese.Id, null);
            Assert.Equal("Cheese type", nested.Single().Description);
        }

        [Fact]
        public async Task OrderGoesThroughTheSubmissionBuilderAndTheSavedCardIsOffered()
        {
            var user = await NewUser();
            var basket = await _client.CreateBasketAsync(1, user.AuthToken, OrderMode.OrderAhead);
            basket = (await _client.AddProductBatchAsync(basket.Id, 102, 1, null, null, null, null)).Basket;

            // This number differs from the accepted one only in its last digit, and it fails card
            // validation.
            var badNumber = await Assert.ThrowsAsync<MellaniaApiException>(() => _client.BuildOrderSubmission(basket.Id).ForUser(user.AuthToken)
                .PayWithCreditCard("4111111111111112", 2040, 12, "123", "11001", false, basket.Total, 0, "US").SubmitAsync());
            Assert.Equal(ErrorCode.CreditCardValidationFailed, badNumber.Error.Code);
            // A non-digit in the CVV gives the CVV-specific code instead.
            var badCvv = await Assert.ThrowsAsync<MellaniaApiException>(() => _client.BuildOrderSubmission(basket.Id).ForUser(user.AuthToken)
                .PayWithCreditCard("4111111111111111", 2040, 12, "12a", "11001", false, basket.Total, 0, "US").SubmitAsync());
            Assert.Equal(ErrorCode.CreditCardInvalidCvv, badCvv.Error.Code);

            // Only this submission passes true as the sixth argument. Afterwards the next basket's
            // billing scheme offers one saved account ending 1111.
            var order = await _client.BuildOrderSubmission(basket.Id).ForUser(user.AuthToken)
                .PayWithCreditCard("4111111111111111", 2040, 12, "123", "11001", true, basket.Total, 0, "US").SubmitAsync();

            // Status is cast to string so it can be compared with the OrderState constant.
            Assert.Equal(OrderState.InProgress, (string) order.Status);
            Assert.Equal(basket.Total, order.Total);
            Assert.Contains(await _client.ListRecentOrdersAsync(user.AuthToken), o => o.Id == order.Id);
            var next = await _client.CreateBasketAsync(1, user.AuthToken, OrderMode.OrderAhead);
            // The billing scheme is requested for a new basket of the same user, after the order
            // has been placed.
            var card = await _client.GetBillingSchemeAsync(next.Id, 1);
            Assert.Equal("1111", card.Accounts.Single().CardSuffix);
        }

        [Fact]
        public async Task TransferReportsTheProductsTheOtherRestaurantDoesNotSell()
        {
            var basket = await _client.CreateBasketAsync(1, null, OrderMode.OrderAhead);
            await _client.AddProductBatchAsync(basket.Id, 101, 1, new Dictionary<long, int> { { 301, 1 } }, null, null, null);
            await _client.AddProductBatchAsync(basket.Id, 102, 1, null, null, null, null);

            // Moving the basket from restaurant 1 to restaurant 3 keeps only Fries. The Burger is
            // listed as not transferred, and the basket now belongs to vendor 3.
            var result = await _client.Transfer(basket.Id, 3);

            Assert.Equal(new[] { "Burger" }, result.ItemsNotTransferred);
            Assert.Equal(3, result.Basket.VendorId);
            Assert.Equal("Fries", result.Basket.Products.Single().Name);
        }

        /// <summary>Records the stack at the moment the request reaches the HTTP handler.</summary>
        private class StackRecorder : DelegatingHandler
        {
            /// <summary>
            /// One stack per request, in send order.
            /// </summary>
            public readonly List<StackTrace> Stacks = new List<StackTrace>();
            /// <summary>
            /// Wraps a real handler so requests still reach the stub server.
            /// </summary>
            public StackRecorder() : base(new HttpClientHandler()) { }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The stack is captured before forwarding, while it still holds the calls that
                // started the request.
                Stacks.Add(new StackTrace());
                return base.SendAsync(request, cancellationToken);
            }
        }

        [Fact]
        public async Task OutermostMibeRexFrameAtTheHandlerIsTheOloClientMethod()
        {
            // The app's metrics tag each call by that frame and skip batches made only of LogMetrics calls.
            var recorder = new StackRecorder();
            // Passing false for disposeHandler keeps the recorder usable if OloClient disposes an
            // HttpClient. The factory makes the client send through the recorder.
            var client = new OloClient(_server.Url, "tests", "1.0", null, () => new HttpClient(recorder, false));

            await client.LogMetrics("apps", new List<TimedMetric> { new TimedMetric { Key = "api_calls", Duration = 5, Tags = new List<string>() } });
            await client.GetBrand();

            // GetFrames lists the innermost frame first, so Last picks the outermost frame from
            // the MibeRex assembly in each stack.
            var outermost = recorder.Stacks.Select(stack => stack.GetFrames().Select(f => f.GetMethod())
                .Last(m => m.DeclaringType?.Assembly == typeof(OloClient).Assembly)).ToList();
            Assert.All(outermost, m => Assert.Equal(typeof(OloClient), m.DeclaringType));
            // Exactly two requests are expected, one per call, in call order.
            Assert.Equal(new[] { "LogMetrics", "GetBrand" }, outermost.Select(m => m.Name));
        }
    }
}
