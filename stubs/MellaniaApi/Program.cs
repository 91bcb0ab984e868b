// Replaces the ordering API's server (not available): a minimal API on 127.0.0.1 with one endpoint per
// OloClient request, following JsonRestClient's conventions (X-HTTP-Method-Override, 400 with {num, message}).
// Start alone: dotnet run --project stubs/MellaniaApi -- --urls http://127.0.0.1:5080
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MibeRex.Entities;
using MibeRex.Responses.Payloads;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MellaniaApi
{
    public static class Server
    {
        public static void Main(string[] args) => Build(args).Run();

        /// <summary>Starts the server in-process; app.Urls holds the bound address.</summary>
        public static WebApplication Start(string url = "http://127.0.0.1:0", string dataFile = null)
        {
            var app = Build(new[] { "--urls", url }, dataFile);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static WebApplication Build(string[] args, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:0");
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            var store = new Store(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json")));
            builder.Services.AddSingleton(store);
            var app = builder.Build();

            app.Use(async (c, next) =>
            {
                var method = c.Request.Headers["X-HTTP-Method-Override"].FirstOrDefault();
                if (c.Request.Method == "POST" && !string.IsNullOrEmpty(method)) c.Request.Method = method.ToUpperInvariant();
                var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
                c.Items["body"] = (string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text)) as JObject ?? new JObject();
                await next();
            });
            app.UseRouting();
            Map(app, store);
            return app;
        }

        private static string V(HttpContext c, string key) => c.Request.RouteValues[key]?.ToString() ?? c.Request.Query[key].FirstOrDefault();
        private static long L(HttpContext c, string key) => long.Parse(V(c, key), CultureInfo.InvariantCulture);
        private static double D(HttpContext c, string key) => double.Parse(V(c, key), CultureInfo.InvariantCulture);
        private static JObject B(HttpContext c) => (JObject) c.Items["body"];
        private static string Images(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}/images/";

        private static IResult Send(Store store, Func<object> answer)
        {
            lock (store)
            {
                try
                {
                    return Results.Content(JsonConvert.SerializeObject(answer() ?? new JObject(), Store.Json), "application/json");
                }
                catch (Fault fault)
                {
                    return Results.Content(JsonConvert.SerializeObject(new { num = fault.Number, message = fault.Message }), "application/json", null, 400);
                }
            }
        }

        private static void Map(WebApplication app, Store s)
        {
            void Get(string path, Func<HttpContext, object> f) => app.MapGet(path, (HttpContext c) => Send(s, () => f(c)));
            void Post(string path, Func<HttpContext, object> f) => app.MapPost(path, (HttpContext c) => Send(s, () => f(c)));
            void Put(string path, Func<HttpContext, object> f) => app.MapPut(path, (HttpContext c) => Send(s, () => f(c)));
            void Delete(string path, Func<HttpContext, object> f) => app.MapDelete(path, (HttpContext c) => Send(s, () => f(c)));
            object None(Action action) { action(); return null; }
            string Id(HttpContext c) => V(c, "id");

            // Brand, restaurants and menus
            Get("/brand", c => s.Brand());
            Get("/restaurants/near", c => new RestaurantListPayload
            {
                Restaurants = V(c, "address") is string address
                    ? s.NearAddress(address, D(c, "radius"), (int) L(c, "limit"))
                    : s.Near(D(c, "lat"), D(c, "long"), D(c, "radius"), (int) L(c, "limit"))
            });
            Get("/restaurants/byslug/{slug}", c => s.RestaurantBySlug(V(c, "slug")));
            Get("/restaurants/{id:long}", c => s.Restaurant(L(c, "id")));
            Get("/restaurants/{id:long}/menu", c => new MenuPayload { Categories = s.Menu(L(c, "id")), ImagePath = Images(c) });
            Get("/restaurants/{id:long}/menu/disclaimers", c => new DisclaimersPayload { Disclaimers = s.Disclaimers(L(c, "id")), ImagePath = Images(c) });
            Get("/restaurants/{id:long}/calendars", c => new CalendarPayload
            {
                Calendar = s.Calendars(L(c, "id"), DateTime.ParseExact(V(c, "from"), "yyyyMMdd", CultureInfo.InvariantCulture), DateTime.ParseExact(V(c, "to"), "yyyyMMdd", CultureInfo.InvariantCulture))
            });
            Post("/restaurants/{id:long}/checkdeliverycoverage", c => s.DeliveryCoverage(L(c, "id"), B(c)));
            Post("/restaurants/{id:long}/notifyorderingavailable", c => None(() => s.NotifyOrderingAvailable(L(c, "id"), B(c))));
            Get("/restaurants/{id:long}/offers", c => new OffersPayload { Rewards = s.Offers(L(c, "id"), V(c, "authtoken")) });
            Get("/products/{id:long}/modifiers", c => new OptionGroupsPayload { OptionGroups = s.ProductModifiers(L(c, "id"), V(c, "includeall") == "true"), ImagePath = Images(c) });
            Get("/options/{id:long}/modifiers", c => new OptionGroupsPayload { OptionGroups = s.OptionModifiers(L(c, "id")), ImagePath = Images(c) });
            Get("/optiongroups/{id:long}", c => new OptionGroupsPayload { OptionGroups = s.OptionGroup(L(c, "id")), ImagePath = Images(c) });

            // Baskets
            Post("/baskets/create", c => s.CreateBasket(B(c)));
            Post("/baskets/createfromorder", c => s.CreateFromOrder(B(c)));
            Post("/baskets/createfromfave", c => s.CreateFromFave(B(c)));
            Get("/baskets/{id}", c => s.BasketOf(Id(c)));
            Post("/baskets/{id}/batchproducts", c => s.AddProducts(Id(c), B(c)));
            Put("/baskets/{id}/batchproducts/{product:long}", c => s.UpdateProduct(Id(c), L(c, "product"), B(c)));
            Delete("/baskets/{id}/products/{product:long}", c => s.RemoveProduct(Id(c), L(c, "product")));
            Post("/baskets/{id}/productbyextref", c => s.AddByReference(Id(c), B(c)));
            Put("/baskets/{id}/tip", c => s.SetTip(Id(c), B(c)));
            Put("/baskets/{id}/coupon", c => s.ApplyCoupon(Id(c), B(c)));
            Delete("/baskets/{id}/coupon", c => s.RemoveCoupon(Id(c)));
            Put("/baskets/{id}/timewanted", c => s.SetTimeWanted(Id(c), B(c)));
            Delete("/baskets/{id}/timewanted", c => s.SetTimeMode(Id(c), TimeMode.ASAP));
            Put("/baskets/{id}/manualfire", c => s.SetTimeMode(Id(c), TimeMode.ManualFire));
            Put("/baskets/{id}/deliverymode", c => s.SetDeliveryMode(Id(c), B(c)));
            Put("/baskets/{id}/deliveryaddress", c => s.SetAddress(Id(c), DeliveryMode.Delivery, B(c), null));
            Put("/baskets/{id}/deliveryaddress/{address:long}", c => s.SetAddress(Id(c), DeliveryMode.Delivery, null, L(c, "address")));
            Put("/baskets/{id}/dispatchaddress", c => s.SetAddress(Id(c), DeliveryMode.Dispatch, B(c), null));
            Put("/baskets/{id}/dispatchaddress/{address:long}", c => s.SetAddress(Id(c), DeliveryMode.Dispatch, null, L(c, "address")));
            Put("/baskets/{id}/customfields", c => s.SetCustomField(Id(c), B(c)));
            Delete("/baskets/{id}/customfields/{field:long}", c => s.RemoveCustomField(Id(c), L(c, "field")));
            Post("/baskets/{id}/validate", c => s.Validate(Id(c), V(c, "checkupsell") == "true"));
            Get("/baskets/{id}/billingschemes", c => new BillingSchemesPayload { BillingSchemes = s.BillingSchemes(Id(c)) });
            Post("/baskets/{id}/billingschemes/{scheme:long}/balance", c => s.Balance(Id(c), B(c)));
            Post("/billingschemes/{scheme:long}/binvalidation", c => s.PinRequired(B(c)));
            Get("/baskets/{id}/loyaltyschemes", c => new LoyaltySchemesPayload { Schemes = s.LoyaltySchemes(Id(c), V(c, "authtoken")) });
            Post("/baskets/{id}/loyaltyschemes", c => new LoyaltySchemesPayload { Schemes = s.JoinLoyalty(Id(c), B(c)) });
            Get("/baskets/{id}/loyaltyrewards/qualifying", c => new LoyaltyRewardsPayload { Rewards = s.QualifyingRewards(Id(c), V(c, "authtoken"), L(c, "membershipid")) });
            Get("/baskets/{id}/loyaltyrewards", c => new LoyaltyRewardsPayload { Rewards = s.AppliedRewards(Id(c)) });
            Delete("/baskets/{id}/loyaltyrewards/{reward:long}", c => s.UnApplyReward(Id(c), L(c, "reward")));
            Put("/baskets/{id}/loyaltyrewards/byref", c => s.ApplyRewards(Id(c), B(c)));
            Post("/baskets/{id}/upsell", c => s.AddUpsell(Id(c), B(c)));
            Post("/baskets/{id}/transfer", c => s.Transfer(Id(c), B(c)));
            Post("/baskets/{id}/submit", c => s.Submit(Id(c), B(c)));

            // Orders
            Get("/orders/{id}", c => s.Order(Id(c)).Status);
            Post("/orders/{id}/edit", c => s.EditOrder(Id(c)));
            Post("/orders/{id}/cancel", c => s.Cancel(Id(c)));
            Post("/orders/{id}/manualfire", c => s.ManualFire(Id(c), B(c)));
            Post("/orders/{id}/arrival", c => s.Arrived(Id(c), B(c)));
            Get("/orders/{id}/deliverystatus", c => s.Deliveries(Id(c)));

            // Users
            Post("/users/create", c => s.CreateUser(B(c)));
            Post("/users/authenticate", c => s.Authenticate(B(c)));
            Post("/users/getorcreate", c => s.GetOrCreateSso(B(c)));
            Post("/users/createfromorder", c => s.ConvertGuest(B(c)));
            Post("/users/forgotpassword", c => None(() => s.ForgotPassword(B(c))));
            Get("/users/auth/{provider}", c => new ExternalAuthStartPayload
            {
                RedirectUrl = $"{c.Request.Scheme}://{c.Request.Host}/users/auth/{Uri.EscapeDataString(V(c, "provider"))}/signin?deeplink={Uri.EscapeDataString(V(c, "deeplink") ?? "")}"
            });
            app.MapGet("/users/auth/{provider}/signin", (HttpContext c) =>
            {
                // The external provider's stand-in page: signs in at once and returns to the app's link.
                lock (s)
                {
                    var (token, external) = s.ExternalSignIn(V(c, "provider"));
                    var deeplink = V(c, "deeplink");
                    return string.IsNullOrEmpty(deeplink)
                        ? Results.Text("Signed in.")
                        : Results.Redirect($"{deeplink}?authtoken={token}&externaltoken={external}");
                }
            });
            Get("/users/{token}", c => s.UserOf(V(c, "token")));
            Put("/users/{token}", c => s.UpdateUser(V(c, "token"), B(c)));
            Delete("/users/{token}/authtoken", c => None(() => s.SignOut(V(c, "token"))));
            Get("/users/{token}/recentorders", c => new RecentOrdersPayload { Orders = s.RecentOrders(V(c, "token")) });
            Get("/users/{token}/faves", c => new UserFavesPayload { Faves = s.Faves(V(c, "token")) });
            Post("/users/{token}/faves", c => s.CreateFave(V(c, "token"), B(c)));
            Delete("/users/{token}/faves/{fave:long}", c => None(() => s.DeleteFave(V(c, "token"), L(c, "fave"))));
            Get("/users/{token}/favelocations", c => new UserFaveLocationsPayload { FaveLocations = s.User(V(c, "token")).FaveLocations });
            Post("/users/{token}/favelocations/{vendor:long}", c => s.CreateFaveLocation(V(c, "token"), L(c, "vendor")));
            Delete("/users/{token}/favelocations/{vendor:long}", c => None(() => s.DeleteFaveLocation(V(c, "token"), L(c, "vendor"))));
            Delete("/users/{token}/billingaccounts/{account:long}", c => None(() => s.DeleteBillingAccount(V(c, "token"), L(c, "account"))));
            Get("/users/{token}/contactdetails", c => new ContactDetailsPayload { ContactDetails = s.User(V(c, "token")).ContactDetails });
            Put("/users/{token}/contactdetails", c => None(() => s.SetContactDetails(V(c, "token"), B(c))));
            Get("/users/{token}/contactoptions", c => s.User(V(c, "token")).ContactOptions);
            Put("/users/{token}/contactoptions", c => None(() => s.SetContactOptions(V(c, "token"), B(c))));
            Post("/users/{token}/password", c => None(() => s.ChangePassword(V(c, "token"), B(c))));
            Get("/users/{token}/deliveryaddresses", c => new UserDeliveryAddressPayload { DeliveryAddresses = s.User(V(c, "token")).Addresses });
            Delete("/users/{token}/deliveryaddresses/{address:long}", c => None(() => s.DeleteAddress(V(c, "token"), L(c, "address"))));

            // Recorded only
            Post("/feedback", c => None(() => s.Feedback.Add(B(c))));
            Get("/feedback", c => s.Feedback);
            Post("/metrics/{source}", c => None(() => s.Metrics.Add(B(c))));
        }
    }
}
