using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using MibeRex.Entities;
using Xunit;

namespace Tests.Droid
{
    /// <summary>J9-J13: the basket, its handoff and time, coupon, loyalty and transfer.</summary>
    [Collection("Mvx")]
    public class BasketJobsTests
    {
        private RunningApp _app;

        private T Loaded<T>(Func<T, bool> ready = null) where T : ViewModelBase =>
            _app.Shows<T>(vm => !vm.IsLoading && (ready == null || ready(vm)));

        /// <summary>
        /// A basket as J8 makes it: Start new order, pickup ASAP, the Downtown location near me, then each
        /// product from its category, added as it comes; ends on the basket screen. Signs in first if asked.
        /// </summary>
        private BasketViewModel Basket(bool signedIn, params (string Category, string Product)[] products)
        {
            _app = RunningApp.Start(deviceLocation: "40.7128,-74.006");
            if (signedIn)
                SignIn();
            RunningApp.Click(_app.Home, "Start new order");
            RunningApp.Click(Loaded<OrderSetupViewModel>(), "Find a location");
            RunningApp.Click(Loaded<FindLocationsViewModel>(vm => vm.FilteredRestaurants?.Any() == true), "Mellania Downtown");
            foreach (var (categoryName, name) in products)
            {
                RunningApp.Click(Loaded<VendorMenuViewModel>(), categoryName);
                RunningApp.Click(Loaded<CategoryViewModel>(), name);
                RunningApp.Click(Loaded<ProductViewModel>(), "Add to order");
                RunningApp.Until(() => Loaded<VendorMenuViewModel>().CurrentBasket?.Products.Count(p => p.Name == name) == 1);
            }
            RunningApp.ClickMenuItem(AppCoreUI.DroidResources.Resource.Id.ShowCurrentBasket);
            return Loaded<BasketViewModel>();
        }

        /// <summary>Setup: a new account, signed in through the app's user service as its sign-up screen does.</summary>
        private static void SignIn() =>
            Assert.True(MvvmCross.Mvx.IoCProvider.Resolve<IUserService>().CreateAccount("Ann", "Lee", Guid.NewGuid().ToString("N") + "@example.com", "secret1").Wait(TimeSpan.FromSeconds(30)));

        /// <summary>The views of a type on the view model's screens (its view, then its toolbar), in layout order.</summary>
        private static List<TView> Views<TView>(object viewModel) where TView : View
        {
            IEnumerable<TView> Walk(View view) => (view is TView found ? new[] { found } : new TView[0])
                .Concat(view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Walk(group.GetChildAt(i))) : new TView[0]);
            return RunningApp.Fragments().Where(fragment => fragment.ViewModel == viewModel).SelectMany(fragment => Walk(fragment.View)).ToList();
        }

        /// <summary>Types into the text fields of the view model's screen, in layout order (null leaves one as it is).</summary>
        private static void Type(object viewModel, params string[] texts)
        {
            var fields = Views<EditText>(viewModel);
            for (var i = 0; i < texts.Length; i++)
                if (texts[i] != null)
                    fields[i].Text = texts[i];
        }

        /// <summary>Taps a command that ends in a message, and returns the message shown.</summary>
        private static string Message(System.Windows.Input.ICommand command, object parameter = null)
        {
            var tap = RunningApp.Begin(command, parameter);
            var message = RunningApp.Answer().Message;
            Done(tap);
            return message;
        }

        private static void Done(System.Threading.Tasks.Task tap) => Assert.True(tap.Wait(TimeSpan.FromSeconds(30)), "The command did not finish.");

        [Fact]
        public void J9_TheBasketShowsTheServersTotalsAndItsItemsAreEditedAndRemoved()
        {
            var basket = Basket(false, ("Burgers", "Burger"), ("Sides", "Fries"));
            Assert.Equal(new[] { "Burger", "Fries" }, basket.CurrentBasket.Products.Select(p => p.Name));
            Assert.Equal((9.25m, 0.74m, 9.99m), (basket.CurrentBasket.SubTotal, basket.CurrentBasket.SalesTax, basket.TiplessTotal));

            // Edit the burger: two of them, double.
            RunningApp.Tap(basket.EditProductCommand, basket.CurrentBasket.Products[0]);
            var edit = Loaded<EditBasketProductViewModel>();
            Type(edit, "2");
            RunningApp.Tap(edit.ToggleOptionCommand, edit.OptionGroups.SelectMany(g => g.Options).Single(o => o.Name == "Double"));
            RunningApp.Tap(edit.ContinueCommand);
            basket = Loaded<BasketViewModel>(vm => vm.CurrentBasket.SubTotal == 20.75m);
            var burger = basket.CurrentBasket.Products[0];
            Assert.Equal((2, "Double", 18m), (burger.Quantity, burger.Choices.Single().Name, burger.TotalCost));

            // Remove the fries.
            RunningApp.Tap(basket.RemoveProductCommand, basket.CurrentBasket.Products[1]);
            RunningApp.Until(() => basket.CurrentBasket.SubTotal == 18m);
            Assert.Equal(("Burger", 19.44m), (basket.CurrentBasket.Products.Single().Name, basket.TiplessTotal));
        }

        [Fact]
        public void J10_TheBasketGoesToDeliveryToANewAddressAndLater()
        {
            var basket = Basket(true, ("Sides", "Fries"));
            Assert.Equal("This order is not for delivery, so it has no delivery address.", Message(basket.ListAddressesCommand));

            var pick = RunningApp.Begin(basket.OrderTypeCommand);
            RunningApp.Answer(item: basket.SupportedDeliveryModes.IndexOf((DeliveryMode) "delivery"));
            Done(pick);
            var addresses = Loaded<DeliveryAddressesViewModel>();
            Assert.Empty(addresses.DeliveryAddresses);
            Views<Button>(addresses).Single().PerformClick();
            var form = Loaded<AddNewDeliveryAddressViewModel>();
            Type(form, "", "Apt 4", "Springfield", "11001");
            Assert.Equal("Please enter a street address.", Message(form.AddNewDeliveryAddressCommand));
            Type(form, "5 Elm Street", null, null, "110");
            Assert.Equal("Please enter a valid zip code.", Message(form.AddNewDeliveryAddressCommand));
            Type(form, null, null, null, "11001");
            RunningApp.Tap(form.AddNewDeliveryAddressCommand);
            basket = Loaded<BasketViewModel>(vm => vm.CurrentBasket.DeliveryMode == "delivery");

            var later = DateTime.Today.AddDays(1).AddHours(12);
            var time = RunningApp.Begin(basket.TimeWantedCommand);
            RunningApp.Answer(item: basket.Restaurant.SupportedTimeModes.IndexOf((TimeMode) "advance"));
            RunningApp.Answer(text: later.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            Done(time);

            var result = basket.CurrentBasket;
            Assert.Equal(("5 Elm Street", "Apt 4", "11001"), (result.DeliveryAddress.StreetAddress, result.DeliveryAddress.Building, result.DeliveryAddress.ZipCode));
            Assert.Equal(("advance", later), ((string) result.TimeMode, result.TimeWanted));
            // The delivery fee joins the total: 2.75 + 0.22 tax + 2.99.
            Assert.Equal((2.99m, 5.96m), (result.CustomerHandoffCharge, basket.TiplessTotal));
        }

        [Fact]
        public void J11_ACouponIsAppliedAndRemoved()
        {
            var basket = Basket(false, ("Burgers", "Burger"));

            var tap = RunningApp.Begin(basket.ModifyCouponCommand);
            Assert.Equal("Enter a coupon code", RunningApp.Answer(text: "SAVE50").Title);
            Assert.Equal("The coupon code is not valid.", RunningApp.Answer().Message);
            Done(tap);
            Assert.Null(basket.CurrentBasket.Coupon);

            tap = RunningApp.Begin(basket.ModifyCouponCommand);
            RunningApp.Answer(text: "save5");
            Done(tap);
            // 6.50 less 5.00, with 0.12 tax.
            Assert.Equal(("SAVE5", 5m, 1.62m), (basket.CurrentBasket.Coupon.CouponCode, basket.CurrentBasket.CouponDiscount, basket.TiplessTotal));

            tap = RunningApp.Begin(basket.ModifyCouponCommand);
            Assert.Equal("Remove the coupon from your order?", RunningApp.Answer(DialogButtonType.Negative).Title);
            Done(tap);
            Assert.Equal((null, 0m, 7.02m), (basket.CurrentBasket.Coupon, basket.CurrentBasket.CouponDiscount, basket.TiplessTotal));
        }

        [Fact]
        public void J12_ALoyaltyMembershipIsLinkedAndARewardApplied()
        {
            var basket = Basket(true, ("Burgers", "Burger"));

            var tap = RunningApp.Begin(basket.LoyaltyCommand);
            Assert.Equal("Enter your Rewards to earn Mellania Rewards rewards.", RunningApp.Answer(text: "778899").Message);
            Done(tap);
            Assert.Equal("778899", basket.LoyaltyScheme.Membership.MembershipNumber);

            RunningApp.Tap(basket.LoyaltyCommand);
            var rewards = Loaded<LoyaltyRewardsViewModel>();
            Assert.Equal(new[] { "Free cookie", "$3 off" }, rewards.LoyaltyRewards.Select(r => r.Reward.Label));
            RunningApp.Tap(rewards.SelectLoyaltyRewardCommand, rewards.LoyaltyRewards[1]);
            RunningApp.Tap(rewards.ApplyRewardsCommand);
            basket = Loaded<BasketViewModel>(vm => vm.HasAppliedRewards);
            // 6.50 less 3.00, with 0.28 tax.
            Assert.Equal(("THREEOFF", 3m, 3.78m), (basket.CurrentBasket.AppliedRewards.Single().Reference, basket.CurrentBasket.Discount, basket.TiplessTotal));
        }

        [Fact]
        public void J13_TheBasketMovesToAnotherLocationAndTellsWhatStayedBehind()
        {
            var basket = Basket(false, ("Burgers", "Burger"), ("Sides", "Fries"));

            RunningApp.Tap(basket.TransferCommand);
            var picker = Loaded<GetLocationResultViewModel>(vm => vm.FilteredRestaurants?.Any() == true);
            var airport = picker.FilteredRestaurants.ToList().FindIndex(r => r.Name == "Mellania Airport Express");
            Views<MvvmCross.Platforms.Android.Binding.Views.MvxListView>(picker).Single().PerformItemClick(null, airport, airport);
            // The airport's menu has no burgers.
            Assert.Equal("This item is not available at the new location: Burger", RunningApp.Answer().Message);

            basket = Loaded<BasketViewModel>(vm => vm.Restaurant?.Id == 3);
            Assert.Equal(("Fries", 2.75m, 2.97m), (basket.CurrentBasket.Products.Single().Name, basket.CurrentBasket.SubTotal, basket.TiplessTotal));
        }
    }
}
