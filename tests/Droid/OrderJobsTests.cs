using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Widget;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Services;
using AppCore.ViewModels;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.User;
using MibeRex;
using MibeRex.Entities;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Xunit;

namespace Tests.Droid
{
    [Collection("Mvx")]
    public class OrderJobsTests
    {
        /// <summary>
        /// Signs a new user in through the app's user service, places the orders through the app's
        /// client as checkout does (storing the last as the most recent order), then starts the app again.
        /// </summary>
        private static (RunningApp App, List<OrderStatus> Orders) SignedInWithOrders(params Action<IOloClient, string>[] baskets)
        {
            RunningApp.Start();
            var client = Mvx.IoCProvider.Resolve<IOloClient>();
            var email = Guid.NewGuid().ToString("N") + "@example.com";
            client.CreateUserAsync("Ada", "Lovelace", email, "secret-1").GetAwaiter().GetResult();
            var users = Mvx.IoCProvider.Resolve<IUserService>();
            users.Login(email, "secret-1").GetAwaiter().GetResult();
            var orders = baskets.Select(fill => Place(client, users.CurrentUser.AuthToken, fill)).ToList();
            return (RunningApp.Start(keepData: true), orders);
        }

        private static OrderStatus Place(IOloClient client, string authToken, Action<IOloClient, string> fill)
        {
            var basket = client.CreateBasketAsync(1, authToken, OrderMode.OrderAhead).GetAwaiter().GetResult();
            client.AddProductBatchAsync(basket.Id, 102, 1, null, null, null, null).GetAwaiter().GetResult();
            fill?.Invoke(client, basket.Id);
            var total = client.GetBasketAsync(basket.Id).GetAwaiter().GetResult().Total;
            var submission = client.BuildOrderSubmission(basket.Id);
            submission = authToken == null ? submission.ForGuest("Ada", "Lovelace", "ada@example.com", "5550100", null) : submission.ForUser(authToken);
            var order = submission.PayInStore(total, 0).SubmitAsync().GetAwaiter().GetResult();
            Mvx.IoCProvider.Resolve<IKeyValueStore>().UpdateMostRecentOrder(order, Mvx.IoCProvider.Resolve<IMvxMessenger>());
            // The order's confirmation screen lists a curbside order as waiting for its check-in.
            if (order.PendingOloCheckin())
                Mvx.IoCProvider.Resolve<IStateManager>().AddOrderIdPendingCheckIn(order.OloId);
            return order;
        }

        private static void Curbside(IOloClient client, string basketId)
        {
            client.SetCurbsideAsync(basketId).GetAwaiter().GetResult();
            client.SetCustomFieldAsync(basketId, 1, "Red").GetAwaiter().GetResult();
        }

        [Fact]
        public void J16_RecentOrdersListNewestFirstAndOpenDetails()
        {
            var (app, orders) = SignedInWithOrders(null, Curbside);

            RunningApp.Tap(app.Home.MenuItemSelectedCommand, app.HomeItem("Your recent orders"));
            var recent = app.Shows<RecentOrdersViewModel>(vm => vm.RecentOrders != null);
            Assert.Equal(orders.Select(o => o.Id).Reverse(), recent.RecentOrders.Select(o => o.Id));

            // The list shows both orders; a tap on the older opens its details.
            var list = RunningApp.ViewsOn<ListView>(recent).Single();
            Assert.Equal(2, list.Adapter.Count);
            Assert.Equal("Mellania Downtown", RunningApp.ViewsIn<TextView>(list.Adapter.GetView(1, null, list)).First().Text);
            list.PerformItemClick(null, 1, 1);
            var details = app.Shows<OrderDetailsViewModel>(vm => vm.Restaurant != null);
            Assert.Equal(orders[0].Id, details.Order.Id);
        }

        [Fact]
        public void J16_GuestOpensTheStoredOrder_AndCannotReorderOrSaveIt()
        {
            RunningApp.Start();
            var order = Place(Mvx.IoCProvider.Resolve<IOloClient>(), null, null);
            var app = RunningApp.Start(keepData: true);

            RunningApp.Tap(app.Home.MenuItemSelectedCommand, app.HomeItem("Your recent orders"));
            var details = app.Shows<OrderDetailsViewModel>(vm => vm.Restaurant != null);
            Assert.Equal(order.Id, details.Order.Id);

            RunningApp.Tap(details.ReOrderCommand);
            Assert.Equal("This order cannot be placed again.", RunningApp.Answer().Message);
            RunningApp.Begin(details.SaveAsFavoriteCommand);
            Assert.Equal("Please enter a name for the favorite.", RunningApp.Answer().Message);
        }

        [Fact]
        public void J16_AFailedLoadShowsItsError()
        {
            var (app, _) = SignedInWithOrders();
            var recentOrders = app.HomeItem("Your recent orders");
            // The user signs out elsewhere, so the app's token no longer works.
            Mvx.IoCProvider.Resolve<IOloClient>().RemoveAuthenticationTokenAsync(Mvx.IoCProvider.Resolve<IUserService>().CurrentUser.AuthToken).GetAwaiter().GetResult();

            var opening = RunningApp.Begin(app.Home.MenuItemSelectedCommand, recentOrders);
            Assert.Equal("Something went wrong. Please try again.", RunningApp.Answer().Message);
            // The list whose load failed is not shown.
            RunningApp.Until(() => opening.IsCompleted);
            Assert.DoesNotContain(RunningApp.Fragments(), fragment => fragment.ViewModel is RecentOrdersViewModel);
        }

        [Fact]
        public void J17_SaveAFavouriteReorderOrderTheFavouriteAndDeleteIt()
        {
            var (app, orders) = SignedInWithOrders((c, b) => c.AddProductBatchAsync(b, 103, 2, new Dictionary<long, int> { { 309, 1 } }, null, null, null).GetAwaiter().GetResult());
            RunningApp.Tap(app.Home.MenuItemSelectedCommand, app.HomeItem("Your recent orders"));
            var recent = app.Shows<RecentOrdersViewModel>(vm => vm.RecentOrders != null);
            RunningApp.Tap(recent.SelectOrderCommand, recent.RecentOrders[0]);
            var details = app.Shows<OrderDetailsViewModel>(vm => vm.Restaurant != null);

            // A blank name saves nothing; a name saves the order's basket as a favourite.
            var blank = RunningApp.Begin(details.SaveAsFavoriteCommand);
            Assert.Equal("Name this favorite", RunningApp.Answer(text: " ").Title);
            RunningApp.Until(() => blank.IsCompleted);
            RunningApp.Begin(details.SaveAsFavoriteCommand);
            RunningApp.Answer(text: "Usual");
            Assert.Equal("Saved to favorites.", RunningApp.Answer().Message);

            RunningApp.Tap(details.ReOrderCommand);
            var basket = app.Shows<BasketViewModel>();
            Assert.Equal(new[] { "Fries", "Soda" }, basket.CurrentBasket.Products.Select(p => p.Name));
            Assert.Equal(orders[0].SubTotal, basket.CurrentBasket.SubTotal);

            app = RunningApp.Start(keepData: true);
            RunningApp.Tap(app.Home.MenuItemSelectedCommand, app.HomeItem("Your favorites"));
            var favorites = app.Shows<FavoritesViewModel>(vm => vm.Faves != null);
            var fave = Assert.Single(favorites.Faves);
            Assert.Equal("Usual", fave.Name);
            RunningApp.Tap(favorites.OrderFavoriteCommand, fave);
            Assert.Equal(new[] { "Fries", "Soda" }, app.Shows<BasketViewModel>(vm => vm != basket).CurrentBasket.Products.Select(p => p.Name));

            // Cancel keeps the favourite; Remove deletes it on the server.
            var deleting = RunningApp.Begin(favorites.DeleteFavoriteCommand, fave);
            Assert.Equal("Remove Usual from your favorites?", RunningApp.Answer(DialogButtonType.Neutral).Message);
            RunningApp.Until(() => deleting.IsCompleted);
            Assert.Single(favorites.Faves);
            deleting = RunningApp.Begin(favorites.DeleteFavoriteCommand, fave);
            RunningApp.Answer(DialogButtonType.Negative);
            RunningApp.Until(() => deleting.IsCompleted);
            Assert.Empty(favorites.Faves);
            Assert.Empty(Mvx.IoCProvider.Resolve<IUserService>().ListFavorites().GetAwaiter().GetResult());
        }

        private static OrderDetailsViewModel OpenRecentOrder(RunningApp app, int index)
        {
            RunningApp.Tap(app.Home.MenuItemSelectedCommand, app.HomeItem("Your recent orders"));
            var recent = app.Shows<RecentOrdersViewModel>(vm => vm.RecentOrders != null);
            RunningApp.Tap(recent.SelectOrderCommand, recent.RecentOrders[index]);
            return app.Shows<OrderDetailsViewModel>(vm => vm.Restaurant != null);
        }

        [Fact]
        public void J22_EditOneOrderAndCancelAnother()
        {
            var (app, orders) = SignedInWithOrders(null, (c, b) => c.AddProductBatchAsync(b, 104, 3, null, null, null, null).GetAwaiter().GetResult());
            var details = OpenRecentOrder(app, 0);

            // "No" keeps the order; "Yes" cancels it on the server and shows it again, canceled.
            var cancelling = RunningApp.Begin(details.TryCancelOrderCommand);
            Assert.Equal("Cancel this order?", RunningApp.Answer(DialogButtonType.Positive).Title);
            RunningApp.Until(() => cancelling.IsCompleted);
            RunningApp.Begin(details.TryCancelOrderCommand);
            RunningApp.Answer(DialogButtonType.Negative);
            Assert.Equal("Your order was canceled.", RunningApp.Answer().Message);
            var canceled = app.Shows<OrderDetailsViewModel>(vm => vm != details && vm.Restaurant != null);
            Assert.Equal(OrderState.Canceled, canceled.Order.Status);
            Assert.Equal(OrderState.Canceled, Mvx.IoCProvider.Resolve<IOloClient>().GetOrderAsync(orders[1].Id).GetAwaiter().GetResult().Status);
            // A canceled order can be neither canceled nor changed: nothing is asked or sent.
            Assert.False(canceled.CanEditCancelOrder);
            RunningApp.Tap(canceled.TryCancelOrderCommand);
            Assert.False(Android.Support.V7.App.AlertDialog.Latest.IsShowing);

            app = RunningApp.Start(keepData: true);
            details = OpenRecentOrder(app, 1);
            RunningApp.Tap(details.EditOrderCommand);
            var basket = app.Shows<BasketViewModel>();
            Assert.Equal(new[] { "Fries" }, basket.CurrentBasket.Products.Select(p => p.Name));
        }

        private static void Held(IOloClient client, string basketId) => client.SetWantedManualFireAsync(basketId).GetAwaiter().GetResult();

        [Fact]
        public void J23_ReleaseAHeldOrderAtCurbside()
        {
            var (app, orders) = SignedInWithOrders(Held);
            var home = app.Shows<HomeViewModel>(vm => vm.MenuItems.Any(i => i.Text == "Pending order"));
            RunningApp.Tap(home.MenuItemSelectedCommand, home.MenuItems.First(i => i.Text == "Pending order"));
            var details = app.Shows<OrderDetailsViewModel>(vm => vm.Restaurant != null);
            Assert.Equal(orders[0].Id, details.Order.Id);

            RunningApp.Tap(details.ManualFireOrderCommand);
            var choices = app.Shows<ManualFireHandoffChoicesViewModel>(vm => vm.HandoffModes != null);
            var modes = RunningApp.ViewsOn<ListView>(choices).Single();
            Assert.Equal(new[] { "pickup", "curbside" }, choices.HandoffModes.Select(m => (string) m.Mode));
            Assert.Equal(2, modes.Adapter.Count);
            modes.PerformItemClick(null, 1, 1);
            var fields = app.Shows<ManualFireCustomFieldsViewModel>(vm => vm.CustomFields != null);
            var field = RunningApp.ViewsIn<EditText>(RunningApp.ViewsOn<ListView>(fields).Single().Adapter.GetView(0, null, null)).Single();
            field.Text = "Blue";
            RunningApp.ViewsOn<Button>(fields).Single().PerformClick();
            Assert.Equal("The store knows you are here.", RunningApp.Answer().Message);

            var released = app.Shows<OrderDetailsViewModel>(vm => vm != details && vm.Restaurant != null);
            Assert.Equal(OrderState.InProgress, released.Order.Status);
            Assert.Equal("curbside", (string) released.Order.DeliveryMode);
            Assert.Equal("Blue", released.Order.CustomFields.Single().Value);
        }

        /// <summary>
        /// Two held orders: Home's item lists just those; one released meanwhile elsewhere can't be released again.
        /// </summary>
        [Fact]
        public void J23_PendingOrdersListTheHeldOnes_AndAReleasedOneShowsTheError()
        {
            var (app, orders) = SignedInWithOrders(Held, null, Held);
            var home = app.Shows<HomeViewModel>(vm => vm.MenuItems.Any(i => i.Text == "Pending orders"));
            RunningApp.Tap(home.MenuItemSelectedCommand, home.MenuItems.First(i => i.Text == "Pending orders"));
            var pending = app.Shows<RecentOrdersViewModel>(vm => vm.RecentOrders != null);
            Assert.Equal(new[] { orders[2].Id, orders[0].Id }, pending.RecentOrders.Select(o => o.Id));

            Mvx.IoCProvider.Resolve<IOloClient>().ManualFireOrderByGuid(orders[0].Id, null, new List<ManualFireCustomField>()).GetAwaiter().GetResult();
            var list = RunningApp.ViewsOn<ListView>(pending).Single();
            RunningApp.ViewsIn<Button>(list.Adapter.GetView(1, null, list)).Single().PerformClick();
            var choices = app.Shows<ManualFireHandoffChoicesViewModel>(vm => vm.HandoffModes != null);
            RunningApp.Tap(choices.SelectHandoffModeCommand, choices.HandoffModes[0]);
            Assert.Equal("We could not tell the store you are here. Please try again.", RunningApp.Answer().Message);
        }

        [Fact]
        public void J23_CheckInOnArrival()
        {
            var (app, orders) = SignedInWithOrders(Curbside, null, Curbside);
            var home = app.Shows<HomeViewModel>(vm => vm.MenuItems.Any(i => i.Text == "Pending orders"));
            RunningApp.Tap(home.MenuItemSelectedCommand, home.MenuItems.First(i => i.Text == "Pending orders"));
            var pending = app.Shows<RecentOrdersViewModel>(vm => vm.RecentOrders != null);
            Assert.Equal(new[] { orders[2].Id, orders[0].Id }, pending.RecentOrders.Select(o => o.Id));
            RunningApp.Tap(pending.SelectOrderCommand, pending.RecentOrders[1]);
            var details = app.Shows<OrderDetailsViewModel>(vm => vm.Restaurant != null);

            RunningApp.Tap(details.OloCurbisdeArrivedCommand);
            var checkIn = app.Shows<CheckInViewModel>();
            RunningApp.Tap(checkIn.CheckInCommand);
            Assert.Equal("Please tell us where you are parked.", RunningApp.Answer().Message);
            checkIn.ParkingLocation = "Row 3";
            RunningApp.Begin(checkIn.CheckInCommand);
            Assert.Equal("You're checked in", RunningApp.Answer().Title);
            Assert.Equal("Checked in", RunningApp.Answer().Title);
            Assert.Equal(ArrivalStatus.Arrived, details.Order.ArrivalStatus);
            Assert.Equal(ArrivalStatus.Arrived, Mvx.IoCProvider.Resolve<IOloClient>().GetOrderAsync(orders[0].Id).GetAwaiter().GetResult().ArrivalStatus);
        }

        private static void Dispatch(IOloClient client, string basketId)
        {
            client.AddProductBatchAsync(basketId, 102, 3, null, null, null, null).GetAwaiter().GetResult();
            client.SetDispatchAddressAsync(basketId, new DeliveryAddress { StreetAddress = "5 Elm Street", City = "Springfield", ZipCode = "11001" }).GetAwaiter().GetResult();
        }

        [Fact]
        public void J24_TrackADelivery()
        {
            var (app, orders) = SignedInWithOrders(Dispatch);
            var home = app.Shows<HomeViewModel>(vm => vm.MenuItems.Any(i => i.Text == "Track order"));
            RunningApp.Tap(home.MenuItemSelectedCommand, home.MenuItems.First(i => i.Text == "Track order"));
            var summary = app.Shows<DispatchSummaryViewModel>(vm => vm.CurrentDeliveries.Any());
            Assert.Equal(orders[0].Id, summary.Order.Id);
            var list = RunningApp.ViewsOn<ListView>(summary).Single();
            Assert.Equal(new[] { "Preparing", "Mellania Delivery" }, RunningApp.ViewsIn<TextView>(list.Adapter.GetView(0, null, list)).Select(t => t.Text));

            list.PerformItemClick(null, 0, 0);
            var status = app.Shows<DispatchStatusViewModel>(vm => vm.Delivery != null);
            Assert.Equal(new[] { "Preparing", "Sam", "Refresh status" }, RunningApp.ViewsOn<TextView>(status).Select(t => t.Text));

            // A delivery the store cancels stops the updates, and the button then calls the store.
            Mvx.IoCProvider.Resolve<IOloClient>().CancelOrderAsync(orders[0].Id).GetAwaiter().GetResult();
            RunningApp.Tap(status.CallToActionCommand);
            Assert.True(status.IsCanceled);
            var button = RunningApp.ViewsOn<Button>(status).Single();
            Assert.Equal("Call store", button.Text);
            button.PerformClick();
            Assert.Equal("tel:5550101", Android.App.ActivityStack.ExternalIntents.Last().Data.ToString());
        }
    }
}
