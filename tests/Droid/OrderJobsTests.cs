/*
 * Drives the app's order-history, favourite, check-in and delivery-tracking screens through their
 * real views. Each test places orders straight through the client, either for a new signed-in user
 * or for a guest. It then restarts the app with its data kept and taps through Home, the order
 * lists and an order's details, checking shown texts, dialogs and the server's state.
 * SignedInWithOrders starts the app, signs a user in, calls Place once per basket action and
 * starts the app again. Place builds each basket from a fixed first product plus an optional
 * filler (Curbside, Held, Dispatch or a lambda). Every client call blocks on its task, so each
 * step is done before the next tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AppCore.Converters;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Services;
using AppCore.ViewModels;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;
using MibeRex;
using MibeRex.Entities;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Xunit;

namespace Tests.Droid
{
    /// <summary>
    /// Tests sharing the "Mvx" collection run one after another rather than in parallel, which
    /// these need because every test resolves its services from the static Mvx.IoCProvider.
    /// </summary>
    [Collection("Mvx")]
    public class OrderJobsTests
    {
        /// <summary>
        /// Signs a new user in through the app's user service, places the orders through the app's
        /// client as checkout does (storing the last as the most recent order), then starts the app again.
        /// </summary>
        private static (RunningApp App, List<OrderStatus> Orders) SignedInWithOrders(params Action<IOloClient, string>[] baskets)
        {
            // The first start gives the container its services, so the client and user service can
            // be resolved; the later start with keepData reuses what this run stored.
            RunningApp.Start();
            var client = Mvx.IoCProvider.Resolve<IOloClient>();
            // The "N" format gives 32 hex digits without hyphens, so each run signs up a fresh
            // address and never collides with a user made by an earlier test.
            var email = Guid.NewGuid().ToString("N") + "@example.com";
            client.CreateUserAsync("Ada", "Lovelace", email, "secret-1").GetAwaiter().GetResult();
            var users = Mvx.IoCProvider.Resolve<IUserService>();
            // Signing in through the user service rather than the client is what makes
            // CurrentUser.AuthToken available below and later to the restarted app.
            users.Login(email, "secret-1").GetAwaiter().GetResult();
            // Orders are placed in argument order and ToList forces them all before the restart,
            // so orders[i] matches the i-th basket action and the last one ends as the most recent
            // order.
            var orders = baskets.Select(fill => Place(client, users.CurrentUser.AuthToken, fill)).ToList();
            // Only the app from this second start is returned, so its screens load the orders from
            // the kept data and the server instead of from anything the first start had in memory.
            return (RunningApp.Start(keepData: true), orders);
        }

        /// <summary>
        /// A null authToken makes a guest order; a null fill leaves the basket with just its first
        /// product.
        /// </summary>
        private static OrderStatus Place(IOloClient client, string authToken, Action<IOloClient, string> fill)
        {
            var basket = client.CreateBasketAsync(1, authToken, OrderMode.OrderAhead).GetAwaiter().GetResult();
            // Every basket starts with one of product 102, so an order with no filler lists that
            // one line, shown in the tests below as "1x Fries".
            client.AddProductBatchAsync(basket.Id, 102, 1, null, null, null, null).GetAwaiter().GetResult();
            fill?.Invoke(client, basket.Id);
            // The total is read after the filler has run, so the in-store payment covers every
            // product and handoff change made to the basket.
            var total = client.GetBasketAsync(basket.Id).GetAwaiter().GetResult().Total;
            var submission = client.BuildOrderSubmission(basket.Id);
            submission = authToken == null ? submission.ForGuest("Ada", "Lovelace", "ada@example.com", "5550100", null) : submission.ForUser(authToken);
            var order = submission.PayInStore(total, 0).SubmitAsync().GetAwaiter().GetResult();
            // Each call replaces the stored most recent order, so after several Place calls only
            // the last placed order remains stored there.
            Mvx.IoCProvider.Resolve<IKeyValueStore>().UpdateMostRecentOrder(order, Mvx.IoCProvider.Resolve<IMvxMessenger>());
            // The order's confirmation screen lists a curbside order as waiting for its check-in.
            if (order.PendingOloCheckin())
                Mvx.IoCProvider.Resolve<IStateManager>().AddOrderIdPendingCheckIn(order.OloId);
            return order;
        }

        /// <summary>
        /// Switches the basket to curbside handoff and fills custom field 1, so the order is placed
        /// as curbside.
        /// </summary>
        private static void Curbside(IOloClient client, string basketId)
        {
            client.SetCurbsideAsync(basketId).GetAwaiter().GetResult();
            client.SetCustomFieldAsync(basketId, 1, "Red").GetAwaiter().GetResult();
        }

        /// <summary>The shown texts of the view model's screen, once the text is among them.</summary>
        private static List<string> TextsWith(object viewModel, string text)
        {
            // Waiting for the text first keeps the snapshot from being taken before the view
            // model's data has been drawn.
            RunningApp.Labelled(viewModel, text);
            return RunningApp.Texts(RunningApp.ViewOf(viewModel));
        }

        /// <summary>The rows of the one list on the view model's screen.</summary>
        private static List<View> Rows(object viewModel)
        {
            // Single fails when the screen holds no list or more than one. ChildCount counts only
            // rows the ListView has laid out, so rows scrolled out of view are not returned.
            var list = RunningApp.ViewsOn<ListView>(viewModel).Single();
            return Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt).ToList();
        }

        /// <summary>
        /// Keeps only the product-name views, in screen order, so the sequence checks below compare
        /// lines like "1x Fries" without prices or other texts.
        /// </summary>
        private static List<string> BasketProducts(BasketViewModel basket) =>
            RunningApp.ViewsOn<TextView>(basket).Where(view => view.Id == Resource.Id.TextViewProductName).Select(view => view.Text).ToList();

        /// <summary>
        /// Row 0 is the newest order, as the list orders newest first.
        /// </summary>
        private static OrderDetailsViewModel OpenRecentOrder(RunningApp app, int row)
        {
            RunningApp.Click(app.Home, "Your recent orders");
            var recent = app.Shows<RecentOrdersViewModel>();
            // The list fills asynchronously, so the row is waited for before it is tapped.
            RunningApp.Until(() => Rows(recent).Count > row);
            RunningApp.Click(Rows(recent)[row]);
            return app.Shows<OrderDetailsViewModel>();
        }

        [Fact]
        public void RecentOrdersListNewestFirstAndOpenDetails()
        {
            // A plain pickup order is placed first and a curbside one second, so row 0 is the
            // curbside order and row 1 the pickup order.
            var (app, _) = SignedInWithOrders(null, Curbside);

            RunningApp.Click(app.Home, "Your recent orders");
            var recent = app.Shows<RecentOrdersViewModel>();
            RunningApp.Until(() => Rows(recent).Count == 2);
            // Neither order waits to be released, so no row offers it.
            Assert.All(Rows(recent), row => Assert.Equal(new[] { "Mellania Downtown" }, RunningApp.Texts(row)));

            // The older row is the pickup order: its details list its products.
            RunningApp.Click(Rows(recent)[1]);
            var details = app.Shows<OrderDetailsViewModel>();
            var texts = TextsWith(details, "1x Fries");
            Assert.Contains("Pickup", texts);
            Assert.Contains("$2.97", texts);
            Assert.DoesNotContain("Curbside", texts);
        }

        [Fact]
        public void AGuestSeesTheStoredOrder_WithNoReorderOrFavourite()
        {
            RunningApp.Start();
            // A null token and a null filler place a guest order holding only the base product,
            // which Place also stores as the most recent order.
            Place(Mvx.IoCProvider.Resolve<IOloClient>(), null, null);
            var app = RunningApp.Start(keepData: true);

            // For a guest, "Your recent orders" opens the stored order's details directly rather
            // than a list.
            RunningApp.Click(app.Home, "Your recent orders");
            var texts = TextsWith(app.Shows<OrderDetailsViewModel>(), "1x Fries");
            Assert.DoesNotContain("Order again", texts);
            Assert.DoesNotContain("Save as favorite", texts);
        }

        [Fact]
        public void AFailedLoadOfRecentOrdersShowsItsError()
        {
            // Home counts the held order once its own load of the recent orders is done; only then does the token stop working.
            var (app, _) = SignedInWithOrders(Held);
            RunningApp.Labelled(app.Home, "Pending order");
            // The user signs out elsewhere, so the app's token no longer works.
            Mvx.IoCProvider.Resolve<IOloClient>().RemoveAuthenticationTokenAsync(Mvx.IoCProvider.Resolve<IUserService>().CurrentUser.AuthToken).GetAwaiter().GetResult();

            RunningApp.Click(app.Home, "Your recent orders");
            Assert.Equal("Something went wrong. Please try again.", RunningApp.Answer().Message);
            // The list whose load failed is not shown: its loading indicator goes, and nothing comes.
            RunningApp.Until(() => !RunningApp.Loading);
            Assert.DoesNotContain(RunningApp.Fragments(), fragment => fragment.ViewModel is RecentOrdersViewModel);
        }

        [Fact]
        public void SaveAFavouriteReorderOrderTheFavouriteAndDeleteIt()
        {
            // The lambda adds two of product 103 with one modifier, so the order has two lines,
            // which the baskets below list as "1x Fries" then "2x Soda".
            var (app, _) = SignedInWithOrders((c, b) => c.AddProductBatchAsync(b, 103, 2, new Dictionary<long, int> { { 309, 1 } }, null, null, null).GetAwaiter().GetResult());
            var details = OpenRecentOrder(app, 0);

            // A blank name saves nothing; a name saves the order's basket as a favourite.
            RunningApp.Click(details, "Save as favorite");
            // The blank name closes the prompt without saving, which is why Save as favorite is
            // tapped a second time before a real name is given.
            var prompt = RunningApp.Answer(text: " ");
            Assert.Equal(("Name this favorite", "Favorite name"), (prompt.Title, ((EditText) prompt.View).Hint));
            RunningApp.Click(details, "Save as favorite");
            RunningApp.Answer(text: "Usual");
            Assert.Equal("Saved to favorites.", RunningApp.Answer().Message);

            RunningApp.Click(details, "Order again");
            var basket = app.Shows<BasketViewModel>();
            // The reorder fills the basket asynchronously, so the product names are polled rather
            // than read once.
            RunningApp.Until(() => BasketProducts(basket).SequenceEqual(new[] { "1x Fries", "2x Soda" }));

            // A restart makes the favourites list load from the server instead of reusing the
            // screens opened so far.
            app = RunningApp.Start(keepData: true);
            RunningApp.Click(app.Home, "Your favorites");
            var favorites = app.Shows<FavoritesViewModel>();
            RunningApp.Until(() => Rows(favorites).Count == 1);
            RunningApp.Click(favorites, "Usual");
            // The predicate skips the earlier basket view model, so the check below reads the
            // basket built from the favourite.
            basket = app.Shows<BasketViewModel>(vm => vm != basket);
            RunningApp.Until(() => BasketProducts(basket).SequenceEqual(new[] { "1x Fries", "2x Soda" }));

            // A long press asks to remove it: Cancel keeps the favourite; Remove deletes it on the server.
            app = RunningApp.Start(keepData: true);
            RunningApp.Click(app.Home, "Your favorites");
            favorites = app.Shows<FavoritesViewModel>();
            RunningApp.LongClick(RunningApp.Labelled(favorites, "Usual"));
            Assert.Equal("Remove Usual from your favorites?", RunningApp.Answer(DialogButtonType.Neutral).Message);
            // The favourite is still listed after the Neutral answer.
            Assert.Single(Rows(favorites));
            RunningApp.LongClick(RunningApp.Labelled(favorites, "Usual"));
            RunningApp.Answer(DialogButtonType.Negative);
            RunningApp.Until(() => Rows(favorites).Count == 0);
            // The server's own list is asked as well, so the empty list on screen is known to be a
            // deletion and not just a hidden row.
            Assert.Empty(Mvx.IoCProvider.Resolve<IUserService>().ListFavorites().GetAwaiter().GetResult());
        }

        [Fact]
        public void EditOneOrderAndCancelAnother()
        {
            // The plain order comes first and the one with three of product 104 second, so row 0
            // opens orders[1] and row 1 opens orders[0].
            var (app, orders) = SignedInWithOrders(null, (c, b) => c.AddProductBatchAsync(b, 104, 3, null, null, null, null).GetAwaiter().GetResult());
            var details = OpenRecentOrder(app, 0);

            // "No" keeps the order; "Yes" cancels it on the server and shows it again, canceled.
            RunningApp.Click(details, "Cancel order");
            // In this dialog the positive button keeps the order and the negative button cancels
            // it, as the second tap shows.
            Assert.Equal("Cancel this order?", RunningApp.Answer(DialogButtonType.Positive).Title);
            RunningApp.Click(details, "Cancel order");
            RunningApp.Answer(DialogButtonType.Negative);
            Assert.Equal("Your order was canceled.", RunningApp.Answer().Message);
            // The canceled order opens as a new details view model; the predicate keeps the old
            // one from matching.
            var canceled = app.Shows<OrderDetailsViewModel>(vm => vm != details);
            var texts = TextsWith(canceled, "Canceled");
            // orders[1] is the newest order, the one opened from row 0, so its status on the
            // server must now be canceled.
            Assert.Equal(OrderState.Canceled, Mvx.IoCProvider.Resolve<IOloClient>().GetOrderAsync(orders[1].Id).GetAwaiter().GetResult().Status);
            // A canceled order can be neither canceled nor changed.
            Assert.DoesNotContain("Cancel order", texts);
            Assert.DoesNotContain("Change order", texts);

            app = RunningApp.Start(keepData: true);
            // Row 1 is orders[0], whose basket held only the base product, so Change order
            // rebuilds a basket with just "1x Fries".
            details = OpenRecentOrder(app, 1);
            RunningApp.Click(details, "Change order");
            var basket = app.Shows<BasketViewModel>();
            RunningApp.Until(() => BasketProducts(basket).SequenceEqual(new[] { "1x Fries" }));
        }

        /// <summary>
        /// Asks for the order to be held until the customer says they are there, which makes Home
        /// show a pending order.
        /// </summary>
        private static void Held(IOloClient client, string basketId) => client.SetWantedManualFireAsync(basketId).GetAwaiter().GetResult();

        [Fact]
        public void ReleaseAHeldOrderAtCurbside()
        {
            var (app, orders) = SignedInWithOrders(Held);
            RunningApp.Click(app.Home, "Pending order");
            var details = app.Shows<OrderDetailsViewModel>();
            RunningApp.Labelled(details, "Waiting for Check in");

            RunningApp.Click(details, "I'm here");
            var choices = app.Shows<ManualFireHandoffChoicesViewModel>();
            // The handoff choices load asynchronously; each row must show exactly one text, with
            // Pickup before Curbside.
            RunningApp.Until(() => Rows(choices).Select(row => RunningApp.Texts(row).Single()).SequenceEqual(new[] { "Pickup", "Curbside" }));
            RunningApp.Labelled(choices, "Handoff");
            RunningApp.Click(choices, "Curbside");
            var fields = app.Shows<ManualFireCustomFieldsViewModel>();
            RunningApp.Until(() => Rows(fields).Count == 1);
            // The curbside step asks for one custom field; its typed value is checked on the
            // server below.
            RunningApp.ViewsIn<EditText>(Rows(fields)[0]).Single().Text = "Blue";
            RunningApp.Click(fields, "I'm here");
            Assert.Equal("The store knows you are here.", RunningApp.Answer().Message);

            var released = app.Shows<OrderDetailsViewModel>(vm => vm != details);
            var texts = TextsWith(released, "In progress");
            Assert.Contains("Curbside", texts);
            Assert.DoesNotContain("I'm here", texts);
            // The held order had no custom field before, so "Blue" can only have come from the
            // value typed on the custom-field screen.
            Assert.Equal("Blue", Mvx.IoCProvider.Resolve<IOloClient>().GetOrderAsync(orders[0].Id).GetAwaiter().GetResult().CustomFields.Single().Value);
        }

        /// <summary>
        /// Two held orders: Home's item lists just those; one released meanwhile elsewhere can't be released again.
        /// </summary>
        [Fact]
        public void PendingOrdersListTheHeldOnes_AndAReleasedOneShowsTheError()
        {
            // Three orders of which the first and last are held: the list must leave out the
            // middle one. Newest first, row 0 is orders[2] and row 1 is orders[0].
            var (app, orders) = SignedInWithOrders(Held, null, Held);
            RunningApp.Click(app.Home, "Pending orders");
            var pending = app.Shows<RecentOrdersViewModel>();
            RunningApp.Until(() => Rows(pending).Count == 2);
            Assert.All(Rows(pending), row => Assert.Equal(new[] { "Mellania Downtown", "I'm here" }, RunningApp.Texts(row)));

            // The older row is the order released elsewhere.
            Mvx.IoCProvider.Resolve<IOloClient>().ManualFireOrderByGuid(orders[0].Id, null, new List<ManualFireCustomField>()).GetAwaiter().GetResult();
            RunningApp.Click(RunningApp.ViewsIn<Button>(Rows(pending)[1]).Single());
            RunningApp.Click(app.Shows<ManualFireHandoffChoicesViewModel>(), "Pickup");
            Assert.Equal("We could not tell the store you are here. Please try again.", RunningApp.Answer().Message);
        }

        [Fact]
        public void CheckInOnArrival()
        {
            // Two curbside orders around a plain one; row 1 of the pending list is orders[0],
            // whose arrival is checked at the end.
            var (app, orders) = SignedInWithOrders(Curbside, null, Curbside);
            RunningApp.Click(app.Home, "Pending orders");
            var pending = app.Shows<RecentOrdersViewModel>();
            RunningApp.Until(() => Rows(pending).Count == 2);
            RunningApp.Click(Rows(pending)[1]);
            var details = app.Shows<OrderDetailsViewModel>();

            RunningApp.Click(details, "Check In");
            var checkIn = app.Shows<CheckInViewModel>();
            RunningApp.Click(checkIn, "Check In");
            // The first tap has no parking spot typed yet, so check-in is refused before anything
            // is sent.
            Assert.Equal("Please tell us where you are parked.", RunningApp.Answer().Message);
            RunningApp.ViewsOn<EditText>(checkIn).Single().Text = "Row 3";
            // While the server holds the arrival, the screen shows that it is checking in and takes no second tap.
            lock (RunningApp.ApiStore)
            {
                RunningApp.Click(checkIn, "Check In");
                // Five seconds are allowed for the indicator; leaving the lock then lets the held
                // request finish.
                RunningApp.Until(() => RunningApp.Loading, seconds: 5, failure: "No loading indicator shows while checking in.");
            }
            // Two dialogs follow in turn, each taken by its own Answer call: the check-in result,
            // then the order's new state.
            Assert.Equal("You're checked in", RunningApp.Answer().Title);
            Assert.Equal("Checked in", RunningApp.Answer().Title);
            // The details screen drops its Check In button once the order has arrived.
            RunningApp.Until(() => !RunningApp.Texts(RunningApp.ViewOf(details)).Contains("Check In"));
            Assert.Equal(ArrivalStatus.Arrived, Mvx.IoCProvider.Resolve<IOloClient>().GetOrderAsync(orders[0].Id).GetAwaiter().GetResult().ArrivalStatus);
        }

        private static void Dispatch(IOloClient client, string basketId)
        {
            client.AddProductBatchAsync(basketId, 102, 3, null, null, null, null).GetAwaiter().GetResult();
            // Three more of product 102 and a dispatch address turn the order into a delivery,
            // which gives Home its "Track order" item.
            client.SetDispatchAddressAsync(basketId, new DeliveryAddress { StreetAddress = "5 Elm Street", City = "Springfield", ZipCode = "11001" }).GetAwaiter().GetResult();
        }

        [Fact]
        public void TrackADelivery()
        {
            var (app, orders) = SignedInWithOrders(Dispatch);
            RunningApp.Click(app.Home, "Track order");
            var summary = app.Shows<DispatchSummaryViewModel>();
            // The row comes first; its texts follow once the app has filled its delivery in.
            RunningApp.Until(() => Rows(summary).Count == 1 && RunningApp.Texts(Rows(summary)[0]).SequenceEqual(new[] { "Preparing", "Mellania Delivery" }),
                failure: "The one delivery does not read Preparing at Mellania Delivery.");

            RunningApp.Click(Rows(summary)[0]);
            var status = app.Shows<DispatchStatusViewModel>();
            // Steps not yet reached show an empty text under their title, so the sequence includes
            // empty strings.
            Assert.Equal(new[] { "Preparing", "The store is preparing your order. Contact the store with any questions.", "Picked up", "", "On the way", "", "Sam", "Refresh status" },
                TextsWith(status, "Refresh status"));
            // The converter takes the status view model and a step as its parameter; the preparing
            // step counts as the current one.
            Assert.Equal("state_current.png", new DispatchStateIconPathValueConverter().Convert(null, typeof(string), Tuple.Create(status, DispatchProgressStep.Prepare), null));

            // A delivery the store cancels reads as such, and the button then calls the store.
            Mvx.IoCProvider.Resolve<IOloClient>().CancelOrderAsync(orders[0].Id).GetAwaiter().GetResult();
            // After the store cancels, a refresh replaces the first step's title and text with the
            // delivery problem, and the button's label changes.
            RunningApp.Click(status, "Refresh status");
            Assert.Equal(new[] { "Delivery problem", "There is a problem with your delivery. Please call the store.", "Picked up", "", "On the way", "", "Sam", "Call store" },
                TextsWith(status, "There is a problem with your delivery. Please call the store."));
            // The count of intents started so far is taken first, so ExternalIntent(seen) reads
            // only the one this tap starts.
            var seen = Android.App.ActivityStack.ExternalIntents.Count;
            RunningApp.Click(status, "Call store");
            Assert.Equal("tel:5550101", RunningApp.ExternalIntent(seen));
        }
    }
}
