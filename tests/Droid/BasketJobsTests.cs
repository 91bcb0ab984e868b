/*
 * Drives the running Android app through the basket screens as a person would and checks the texts
 * those screens show against what the test server returns. Every test begins with Basket, which
 * starts a fresh app, keeps it in _app and ends on the basket screen, so Basket must run before
 * Loaded or _app are used. Loaded waits for a finished view model of a type, Part and Totals find
 * views on its screen by id, and Reads waits until a view shows exactly the expected texts. A
 * dialog opened by a click is handled through RunningApp.Answer.
 */
using System;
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
using AppCoreUI.DroidResources;
using Xunit;

namespace Tests.Droid
{
    /// <summary>The basket, its handoff and time, coupon, loyalty and transfer.</summary>
    [Collection("Mvx")]
    public class BasketJobsTests
    {
        /// <summary>
        /// Set only by Basket; xUnit makes a new instance for each test, so no app carries over
        /// from one test to the next.
        /// </summary>
        private RunningApp _app;

        /// <summary>
        /// Waits until the shown view model of type T is done loading and, if given, passes ready;
        /// callers use ready to wait for data or for a new instance instead of the screen that was
        /// already up.
        /// </summary>
        private T Loaded<T>(Func<T, bool> ready = null) where T : ViewModelBase =>
            _app.Shows<T>(vm => !vm.IsLoading && (ready == null || ready(vm)));

        /// <summary>
        /// A basket as a person builds it: Start new order, pickup ASAP, the Downtown location near me, then each
        /// product from its category, added as it comes; ends on the basket screen. Signs in first if asked.
        /// </summary>
        private BasketViewModel Basket(bool signedIn, params (string Category, string Product)[] products)
        {
            // The device location gives the location search a position to list nearby restaurants
            // from.
            _app = RunningApp.Start(deviceLocation: "40.7128,-74.006");
            // Signing in before the order makes the basket a signed-in user's, which the delivery
            // address and loyalty tests need.
            if (signedIn)
                SignIn();
            RunningApp.Click(_app.Home, "Start new order");
            RunningApp.Click(Loaded<OrderSetupViewModel>(), "Find a location");
            RunningApp.Click(Loaded<FindLocationsViewModel>(vm => vm.FilteredRestaurants?.Any() == true), "Mellania Downtown");
            // added counts from 1 so the wait below can compare it with the basket's size; for
            // ("Burgers","Burger"),("Sides","Fries") the second pass taps Sides and Fries, then
            // waits for Count == 2. With no products the loop is skipped and the basket opens
            // empty.
            for (var added = 1; added <= products.Length; added++)
            {
                RunningApp.Click(Loaded<VendorMenuViewModel>(), products[added - 1].Category);
                RunningApp.Click(Loaded<CategoryViewModel>(), products[added - 1].Product);
                RunningApp.Click(Loaded<ProductViewModel>(), "Add to order");
                // Waiting for the basket to hold this many items keeps the next category tap from
                // running before the add has reached the basket.
                RunningApp.Until(() => Loaded<VendorMenuViewModel>().CurrentBasket?.Products.Count == added);
            }
            RunningApp.ClickMenuItem(AppCoreUI.DroidResources.Resource.Id.ShowCurrentBasket);
            return Loaded<BasketViewModel>();
        }

        /// <summary>Setup: a new account, signed in through the app's user service as its sign-up screen does.</summary>
        private static void SignIn() =>
            Assert.True(MvvmCross.Mvx.IoCProvider.Resolve<IUserService>().CreateAccount("Ann", "Lee", Guid.NewGuid().ToString("N") + "@example.com", "secret1").Wait(TimeSpan.FromSeconds(30)));

        /// <summary>The view with the id on the view model's screen.</summary>
        private static View Part(object viewModel, int id) => RunningApp.ViewsOn<View>(viewModel).Single(view => view.Id == id);

        /// <summary>The basket's totals as shown: each row's label and amount.</summary>
        private static View Totals(BasketViewModel basket) => (View) Part(basket, Resource.Id.SubtotalRow).Parent;

        /// <summary>Waits until the view shows just these texts, in this order.</summary>
        private static void Reads(View view, params string[] texts)
        {
            try
            {
                // With no texts given, this waits for a view that shows none, as for an empty
                // address list.
                RunningApp.Until(() => RunningApp.Texts(view).SequenceEqual(texts));
            }
            catch (Xunit.Sdk.XunitException)
            {
                // Reached when the wait times out: the assert fails with both lists in its
                // message; if the texts matched meanwhile, it passes and the timeout is thrown
                // instead.
                Assert.Equal(texts, RunningApp.Texts(view));
                throw;
            }
        }

        /// <summary>Taps the labelled view, and returns the message of the dialog that answers.</summary>
        private static string Message(object viewModel, string label)
        {
            RunningApp.Click(viewModel, label);
            // Answer dismisses the dialog that the tap opened and returns it, so the next step
            // sees the screen again.
            return RunningApp.Answer().Message;
        }

        [Fact]
        public void TheBasketShowsTheServersTotalsAndItsItemsAreEditedAndRemoved()
        {
            var basket = Basket(false, ("Burgers", "Burger"), ("Sides", "Fries"));
            // Each item's price and modifier are one text joined by a newline.
            Reads(Part(basket, Resource.Id.LinearLayoutItems), "1x Burger", "$6.50" + Environment.NewLine + "Single", "1x Fries", "$2.75");
            // 6.50 + 2.75 = 9.25; tax at 8% is 0.74; total 9.99.
            Reads(Totals(basket), "Subtotal", "$9.25", "Estimated Sales Tax", "$0.74", "Total", "$9.99");

            // Edit the burger: two of them, double.
            RunningApp.Click(basket, "1x Burger");
            var edit = Loaded<EditBasketProductViewModel>();
            RunningApp.Type(edit, "Quantity", "2");
            RunningApp.Click(edit, "Double");
            RunningApp.Click(edit, "Save changes");
            // Read again after the editor closes, so the checks below look at the basket screen
            // that is showing now.
            basket = Loaded<BasketViewModel>();
            // Two doubles at 9.00 each make 18.00; 18.00 + 2.75 = 20.75, tax 1.66, total 22.41.
            Reads(Part(basket, Resource.Id.LinearLayoutItems), "2x Burger", "$18.00" + Environment.NewLine + "Double", "1x Fries", "$2.75");
            Reads(Totals(basket), "Subtotal", "$20.75", "Estimated Sales Tax", "$1.66", "Total", "$22.41");

            // Remove the fries in edit mode.
            RunningApp.Click(basket, "Edit");
            RunningApp.Click(basket, "1x Fries");
            Reads(Part(basket, Resource.Id.LinearLayoutItems), "2x Burger", "$18.00" + Environment.NewLine + "Double");
            // Only the burgers remain: 18.00, tax 1.44, total 19.44.
            Reads(Totals(basket), "Subtotal", "$18.00", "Estimated Sales Tax", "$1.44", "Total", "$19.44");
        }

        [Fact]
        public void TheBasketGoesToDeliveryToANewAddressAndLaterAndTheSavedAddressIsDeleted()
        {
            var basket = Basket(true, ("Sides", "Fries"));

            RunningApp.ClickForDialog(() => RunningApp.Labelled(basket, "Pickup"));
            // Item 1 chooses Delivery, which opens the delivery addresses.
            Assert.Equal(new[] { "Pickup", "Delivery", "Curbside", "Courier delivery", "Dine-in" }, RunningApp.Answer(item: 1).Items);
            var addresses = Loaded<DeliveryAddressesViewModel>();
            // A new account has no saved addresses.
            Reads(Part(addresses, Resource.Id.ListView));
            RunningApp.Click(addresses, "Add a new address");
            var form = Loaded<AddNewDeliveryAddressViewModel>();
            RunningApp.Type(form, "Apartment, suite or building", "Apt 4");
            RunningApp.Type(form, "City", "Springfield");
            RunningApp.Type(form, "Zip code", "11001");
            // The missing street is reported first, while the city and zip are already filled.
            Assert.Equal("Please enter a street address.", Message(form, "Submit"));
            RunningApp.Type(form, "Street address", "5 Elm Street");
            RunningApp.Type(form, "Zip code", "110");
            Assert.Equal("Please enter a valid zip code.", Message(form, "Submit"));
            RunningApp.Type(form, "Zip code", "11001");
            RunningApp.Click(form, "Submit");
            basket = Loaded<BasketViewModel>();
            Reads(Part(basket, Resource.Id.DeliveryModeContainer), "Delivery");
            Reads(Part(basket, Resource.Id.DeliveryAddressContainer), "5 Elm Street");

            // Tomorrow at noon.
            var later = DateTime.Today.AddDays(1).AddHours(12);
            RunningApp.ClickForDialog(() => Part(basket, Resource.Id.WantedTimeContainer));
            Assert.Equal(new[] { "ASAP", "Later", "Check in" }, RunningApp.Answer(item: 1).Items);
            // The time is entered in an invariant format and shown below in the current culture's
            // month and 12-hour form.
            RunningApp.Answer(text: later.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            Reads(Part(basket, Resource.Id.WantedTimeContainer), later.ToString("MMM d @ h:mm tt"));
            // The delivery fee has its row and joins the total: 2.75 + 0.22 tax + 2.99.
            Reads(Totals(basket), "Subtotal", "$2.75", "Delivery", "$2.99", "Estimated Sales Tax", "$0.22", "Total", "$5.96");
            // The info icons are for courier delivery and for check-in alone.
            Assert.False(RunningApp.IsShown(Part(basket, Resource.Id.dispatch_deliverychargedescription)) || RunningApp.IsShown(Part(basket, Resource.Id.checkin_tutorial)));
            RunningApp.ClickForDialog(() => Part(basket, Resource.Id.DeliveryModeContainer));
            // Item 3 is Courier delivery; the saved address is then chosen again.
            RunningApp.Answer(item: 3);
            RunningApp.Click(Loaded<DeliveryAddressesViewModel>(), "5 Elm Street");
            basket = Loaded<BasketViewModel>();
            RunningApp.Until(() => RunningApp.IsShown(Part(basket, Resource.Id.dispatch_deliverychargedescription)));
            RunningApp.ClickForDialog(() => Part(basket, Resource.Id.WantedTimeContainer));
            // Item 2 is Check in, which brings up its info icon.
            RunningApp.Answer(item: 2);
            RunningApp.Until(() => RunningApp.IsShown(Part(basket, Resource.Id.checkin_tutorial)));

            // The address was saved: it is listed, and deleted in edit mode.
            RunningApp.Click(basket, "5 Elm Street");
            addresses = Loaded<DeliveryAddressesViewModel>();
            Reads(Part(addresses, Resource.Id.ListView), "5 Elm Street", "Springfield");
            RunningApp.Click(addresses, "Edit");
            RunningApp.Click(addresses, "5 Elm Street");
            // The negative button removes the address here, after which the list is empty.
            Assert.Equal("Remove address", RunningApp.Answer(DialogButtonType.Negative).Message);
            Reads(Part(addresses, Resource.Id.ListView));
        }

        [Fact]
        public void ACouponIsAppliedAndRemoved()
        {
            var basket = Basket(false, ("Sides", "Fries"));

            RunningApp.ClickForDialog(() => RunningApp.Labelled(basket, "Redeem"));
            // SAVE50 is refused; Answer returns the prompt it filled, whose title is checked, and
            // the next Answer takes the error.
            Assert.Equal("Enter a coupon code", RunningApp.Answer(text: "SAVE50").Title);
            Assert.Equal("The coupon code is not valid.", RunningApp.Answer().Message);

            RunningApp.ClickForDialog(() => RunningApp.Labelled(basket, "Redeem"));
            RunningApp.Answer(text: "save5");
            // The accepted coupon shows its description and a remove link.
            Reads(Part(basket, Resource.Id.CouponInfo), "$5 off your order", "Remove coupon");
            // The coupon covers all 2.75: no tax and nothing to pay.
            Reads(Totals(basket), "Subtotal", "$2.75", "Coupon", "-$2.75", "Estimated Sales Tax", "$0.00", "Total", "$0.00");

            RunningApp.ClickForDialog(() => RunningApp.Labelled(basket, "Remove coupon"));
            // The negative button confirms the removal.
            Assert.Equal("Remove the coupon from your order?", RunningApp.Answer(DialogButtonType.Negative).Title);
            // The coupon area goes back to its Redeem link next to an empty text.
            Reads(Part(basket, Resource.Id.CouponInfo), "Redeem", "");
            // Without the coupon: 2.75, tax 0.22, total 2.97.
            Reads(Totals(basket), "Subtotal", "$2.75", "Estimated Sales Tax", "$0.22", "Total", "$2.97");
        }

        [Fact]
        public void ALoyaltyMembershipIsLinkedAndARewardApplied()
        {
            var basket = Basket(true, ("Burgers", "Burger"));

            RunningApp.Click(basket, "Link rewards");
            // The member number is typed into the prompt; Answer returns its message.
            Assert.Equal("Enter your Rewards to earn Mellania Rewards rewards.", RunningApp.Answer(text: "778899").Message);

            // The label shows the points balance, which is 0 for the new member.
            RunningApp.Click(basket, "Apply rewards (0 points)");
            var rewards = Loaded<LoyaltyRewardsViewModel>();
            Reads(RunningApp.ViewOf(rewards), "Free cookie", "$3 off", "Apply rewards");
            RunningApp.Click(rewards, "$3 off");
            RunningApp.Click(rewards, "Apply rewards");
            basket = Loaded<BasketViewModel>();
            Reads(Part(basket, Resource.Id.RewardsContainer), "$3 off", "Change rewards (0 points)");
            // 6.50 less 3.00, with 0.28 tax.
            Reads(Totals(basket), "Subtotal", "$6.50", "Discount", "-$3.00", "Estimated Sales Tax", "$0.28", "Total", "$3.78");

            // Free cookie in its place: 6.50 less 1.50, with 0.40 tax.
            RunningApp.Click(basket, "Change rewards (0 points)");
            // vm != rewards waits for the new rewards screen instead of the one used before.
            rewards = Loaded<LoyaltyRewardsViewModel>(vm => vm != rewards);
            RunningApp.Click(rewards, "Free cookie");
            RunningApp.Click(rewards, "Apply rewards");
            Reads(Part(basket, Resource.Id.RewardsContainer), "Free cookie", "Change rewards (0 points)");
            Reads(Totals(basket), "Subtotal", "$6.50", "Discount", "-$1.50", "Estimated Sales Tax", "$0.40", "Total", "$5.40");
        }

        [Fact]
        public void TheBasketMovesToAnotherLocationAndTellsWhatStayedBehind()
        {
            // Two burgers and fries, so two items cannot move to the airport.
            var basket = Basket(false, ("Burgers", "Burger"), ("Burgers", "Burger"), ("Sides", "Fries"));

            RunningApp.Click(basket, "Change location");
            var picker = Loaded<GetLocationResultViewModel>();
            RunningApp.Click(picker, "Mellania Airport Express");
            // The airport's menu has no burgers.
            Assert.Equal("These items are not available at the new location: Burger and Burger", RunningApp.Answer().Message);

            // The moved basket is a new view model; waiting for one other than the old basket
            // avoids reading the stale screen.
            var moved = Loaded<BasketViewModel>(vm => vm != basket);
            Reads(Part(moved, Resource.Id.LinearLayoutItems), "1x Fries", "$2.75");
            // Only the fries are left: 2.75, tax 0.22, total 2.97.
            Reads(Totals(moved), "Subtotal", "$2.75", "Estimated Sales Tax", "$0.22", "Total", "$2.97");
            // The basket names its new location, whose details a tap opens.
            RunningApp.Click(moved, "Mellania Airport Express");
            // Uses _app.Shows directly and waits for the location's street address to show.
            RunningApp.Until(() => RunningApp.Texts(RunningApp.ViewOf(_app.Shows<VendorInfoViewModel>())).Contains("1 Terminal Way"));
        }
    }
}
