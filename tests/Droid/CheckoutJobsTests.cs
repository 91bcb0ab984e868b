using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using MvvmCross;
using AppCore.ViewModels.Adapters.Checkout;
using AppCore.Services;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.Vendor;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Droid
{
    [Collection("Mvx")]
    public class CheckoutJobsTests
    {
        /// <summary>
        /// A basket built as a person builds it: Start new order, the order setup (handoff mode and
        /// time chosen in its dialogs), the location near the device, its menu, a category, a
        /// product added; then the basket.
        /// </summary>
        private static BasketViewModel Basket(RunningApp app, string restaurant, string category, string product, int? handoff = null, DateTime? later = null)
        {
            RunningApp.Tap(app.Home.MenuItemSelectedCommand, app.Home.MenuItems.First(item => item.Text == "Start new order"));
            var setup = app.Shows<OrderSetupViewModel>(vm => !vm.IsLoading);
            if (handoff != null)
            {
                RunningApp.Begin(setup.SetDeliveryModeCommand);
                RunningApp.Answer(item: handoff);
            }
            if (later != null)
            {
                RunningApp.Begin(setup.SetTimeWantedCommand);
                RunningApp.Answer(item: 1);
                RunningApp.Answer(text: later.Value.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            }
            RunningApp.Tap(setup.ContinueCommand);
            var locations = app.Shows<FindLocationsViewModel>(vm => vm.FilteredRestaurants?.Any(r => r.Name == restaurant) == true);
            RunningApp.Tap(locations.SelectRestaurantCommand, locations.FilteredRestaurants.First(r => r.Name == restaurant));
            var menu = app.Shows<VendorMenuViewModel>(vm => vm.Categories != null);
            RunningApp.Tap(menu.SelectCategoryCommand, menu.Categories.First(c => c.Name == category));
            var list = app.Shows<CategoryViewModel>(vm => vm.Category != null);
            RunningApp.Tap(list.SelectProductCommand, list.Category.Products.First(p => p.Name == product));
            var item = app.Shows<ProductViewModel>(vm => !vm.IsLoading);
            RunningApp.Tap(item.ContinueCommand);
            menu = app.Shows<VendorMenuViewModel>(vm => vm.CurrentBasket?.Products.Any() == true);
            RunningApp.Tap(menu.ViewCurrentBasketCommand);
            return app.Shows<BasketViewModel>(vm => !vm.IsLoading);
        }

        private static string Message() => RunningApp.Answer().Message;

        [Fact]
        public void GuestChecksOutPaysByCardWithATipAndSeesTheOrderPlaced()
        {
            var app = RunningApp.Start("40.7128,-74.006");
            var basket = Basket(app, "Mellania Downtown", "Sides", "Fries", handoff: 1);

            // J14: the upsell offers the cookie (at most 10), then the curbside field, then guest details.
            RunningApp.Tap(basket.CheckoutCommand);
            var upsell = app.Shows<UpsellViewModel>(vm => vm.UpsellGroups != null);
            Type(Fields(upsell), "11");
            RunningApp.Tap(upsell.ContinueCheckoutCommand);
            Assert.Equal("Choose at most 10 of Cookie.", Message());
            Type(Fields(upsell), "1");
            RunningApp.Tap(upsell.ContinueCheckoutCommand);
            var custom = app.Shows<BasketCustomFieldsViewModel>(vm => vm.CustomFields != null);
            RunningApp.Tap(custom.ContinueCommand);
            Assert.Equal("Please enter Color.", Message());
            Type(Fields(custom), "Red");
            RunningApp.Tap(custom.ContinueCommand);
            var guest = app.Shows<GuestUserInfoViewModel>();
            RunningApp.Tap(guest.ContinueGuestCheckoutCommand);
            Assert.Equal("Please enter your first name", Message());
            guest.FirstName = "Ann";
            guest.LastName = "Lee";
            guest.Email = "ann@example.com";
            RunningApp.Tap(guest.ContinueGuestCheckoutCommand);

            // J15: nothing chosen yet, then a new card (Luhn, zip, month and expiry checked) takes the whole balance.
            var options = app.Shows<PaymentOptionsViewModel>(vm => vm.PaymentOptions != null);
            RunningApp.Tap(options.ContinueCommand);
            Assert.Equal($"{4.59m:C} remains to be paid. Please add another payment method.", Message());
            RunningApp.Tap(options.SelectPaymentOptionCommand, options.PaymentOptions.OfType<PayWithNewCreditCardOption>().Single());
            var card = app.Shows<PayWithNewCreditCardViewModel>(vm => !vm.IsLoading);
            // Typed into the view's fields: number, month, year, security code, zip.
            var fields = Fields(card);
            Type(fields, "4111 1111 1111 1112", "13", "2020", "12a", "");
            RunningApp.Tap(card.AddPaymentCommand);
            Assert.Equal("Please enter a valid card number.", Message());
            Type(fields, "4111 1111 1111 1111");
            RunningApp.Tap(card.AddPaymentCommand);
            Assert.Equal("Please enter a billing zip code.", Message());
            Type(fields, null, null, null, null, "11001");
            RunningApp.Tap(card.AddPaymentCommand);
            Assert.Equal("Please enter a valid expiration month.", Message());
            Type(fields, null, "12");
            RunningApp.Tap(card.AddPaymentCommand);
            Assert.Equal("The expiration date is in the past.", Message());
            Type(fields, null, null, (DateTime.Now.Year + 2).ToString());
            RunningApp.Tap(card.AddPaymentCommand);

            // The server refuses the security code the app let through: back to the payment options.
            RunningApp.Tap(app.Shows<PlaceOrderViewModel>(vm => !vm.IsLoading).PlaceOrderCommand);
            Assert.Equal("The card's security code is not valid.", Message());
            options = app.Shows<PaymentOptionsViewModel>();
            RunningApp.Tap(options.SelectPaymentOptionCommand, options.PaymentOptions.OfType<PayWithNewCreditCardAccountOption>().Single());
            card = app.Shows<PayWithNewCreditCardViewModel>(vm => !vm.IsLoading && vm.CardNumber != null);
            Type(Fields(card), null, null, null, "123");
            RunningApp.Tap(card.AddPaymentCommand);

            // The suggested tip (15% of 4.25) comes on at once; a tap takes it off, the next opens the tip screen.
            var place = app.Shows<PlaceOrderViewModel>(vm => !vm.IsLoading);
            Assert.Equal(0.64m, place.Tip);
            RunningApp.Tap(place.SetTipCommand);
            RunningApp.Tap(place.SetTipCommand);
            var tip = app.Shows<CheckoutTipViewModel>(vm => !vm.IsLoading);
            tip.Tip = -1;
            RunningApp.Tap(tip.ContinueCommand);
            Assert.Equal("The tip cannot be negative.", Message());
            tip.Tip = 2;
            RunningApp.Tap(tip.ContinueCommand);
            RunningApp.Tap(app.Shows<PlaceOrderViewModel>(vm => vm.Tip == 2).PlaceOrderCommand);

            // The order the server made from the basket: 4.25 and tax 0.34, with the tip, curbside, as soon as ready.
            var placed = app.Shows<OrderPlacedViewModel>(vm => vm.Order != null);
            var order = RunningApp.ApiStore.Order(placed.Order.Id);
            Assert.Equal(new[] { "Fries", "Cookie" }, order.Basket.Products.Select(p => p.Name));
            Assert.Equal(6.59m, placed.Order.Total);
            Assert.Equal(("curbside", "Curbside", "Red"), ((string) placed.Order.DeliveryMode, placed.HandoffDescription, placed.VehicleColor));
            Assert.Equal(order.Basket.EarliestReadyTime, placed.Order.ReadyTime);
            // The card was charged the total once, the tip being part of it.
            var payment = (JObject) order.Submission["billingaccounts"].Single();
            Assert.Equal((6.59m, 2m), (payment.Value<decimal>("amount"), payment.Value<decimal>("tipportion")));
            Assert.Contains(Texts(placed), text => text == "6.59");
        }

        [Fact]
        public void SignedInUserPaysByGiftCardThenWithItSavedAndInStore()
        {
            var app = RunningApp.Start("40.7128,-74.006");
            Task.Run(() => Mvx.IoCProvider.Resolve<IUserService>().CreateAccount("Bo", "Ray", Guid.NewGuid().ToString("N") + "@example.com", "secret1")).Wait();

            // J14 signed in (no guest details) and J15 at a place that asks for a phone number, for
            // tomorrow noon (Monday's when tomorrow it is closed).
            var later = DateTime.Today.AddDays(DateTime.Today.DayOfWeek == DayOfWeek.Saturday ? 2 : 1).AddHours(12);
            var basket = Basket(app, "Mellania Riverside", "Sides", "Fries", later: later);
            RunningApp.Tap(basket.CheckoutCommand);
            RunningApp.Tap(app.Shows<UpsellViewModel>(vm => vm.UpsellGroups != null).ContinueCheckoutCommand);
            var options = app.Shows<PaymentOptionsViewModel>(vm => vm.PaymentOptions != null);
            RunningApp.Tap(options.ContinueCommand);
            Assert.Equal("Please choose a payment method.", Message());

            // A new gift card: the server says it needs its PIN, then gives its balance (25.00).
            RunningApp.Tap(options.SelectPaymentOptionCommand, options.PaymentOptions.OfType<PayWithNewGiftCardOption>().Single());
            var giftCard = app.Shows<PayWithNewGiftCardViewModel>(vm => !vm.IsLoading);
            var fields = Fields(giftCard);
            Type(fields, "6006491234567890");
            RunningApp.Tap(giftCard.AddPaymentCommand);
            Assert.True(giftCard.PinIsMandatory);
            Type(fields, null, "12");
            RunningApp.Tap(giftCard.AddPaymentCommand);
            Assert.Equal("The PIN must be 4 digits.", Message());
            Type(fields, null, "1234");
            RunningApp.Tap(giftCard.AddPaymentCommand);

            var phone = app.Shows<CollectPhoneNumberViewModel>(vm => !vm.IsLoading);
            phone.ContactNumber = "555 01";
            RunningApp.Tap(phone.CollectNumberCommand);
            Assert.Equal("Please enter a valid phone number.", Message());
            phone.ContactNumber = "555 010 0123";
            RunningApp.Tap(phone.CollectNumberCommand);
            RunningApp.Tap(app.Shows<PlaceOrderViewModel>(vm => !vm.IsLoading).PlaceOrderCommand);
            var placed = app.Shows<OrderPlacedViewModel>(vm => vm.Order != null);
            Assert.Equal((2.97m, later), (placed.Order.Total, placed.Order.ReadyTime));
            Assert.Equal("555 010 0123", RunningApp.ApiStore.Order(placed.Order.Id).Submission.Value<string>("contactnumber"));

            // Next order, where payments split: the gift card, saved with what is left on it, pays 2.00
            // and the tip, the store the rest.
            basket = Basket(app, "Mellania Downtown", "Sides", "Fries");
            RunningApp.Tap(basket.CheckoutCommand);
            RunningApp.Tap(app.Shows<UpsellViewModel>(vm => vm.UpsellGroups != null).ContinueCheckoutCommand);
            options = app.Shows<PaymentOptionsViewModel>(vm => vm.PaymentOptions != null);
            var account = options.PaymentOptions.OfType<PayWithBillingAccountOption>().Single();
            Assert.Equal(25m - 2.97m, account.Account.Balance.Balance);
            RunningApp.Tap(options.SelectPaymentOptionCommand, account);
            var saved = app.Shows<PayWithBillingAccountViewModel>(vm => !vm.IsLoading);
            Type(Fields(saved), "-1");
            RunningApp.Tap(saved.AddPaymentCommand);
            Assert.Equal("A payment amount cannot be negative.", Message());
            Type(Fields(saved), "3");
            RunningApp.Tap(saved.AddPaymentCommand);
            Assert.Equal($"The payment can be at most {2.97m:c}.", Message());
            Type(Fields(saved), "2.00");
            RunningApp.Tap(saved.AddPaymentCommand);
            RunningApp.Tap(options.SelectPaymentOptionCommand, options.PaymentOptions.OfType<PayInStoreOption>().Single());
            RunningApp.Tap(app.Shows<PayWithPayInStoreViewModel>(vm => !vm.IsLoading).AddPaymentCommand);
            var place = app.Shows<PlaceOrderViewModel>(vm => !vm.IsLoading);
            Assert.Equal(0.41m, place.Tip);
            RunningApp.Tap(place.PlaceOrderCommand);

            placed = app.Shows<OrderPlacedViewModel>(vm => vm.Order != null && vm.Order.Total == 3.38m);
            var payments = RunningApp.ApiStore.Order(placed.Order.Id).Submission["billingaccounts"];
            Assert.Equal(new[] { ("billingaccount", 2.41m, 0.41m), ("cash", 0.97m, 0m) },
                payments.Select(p => (p.Value<string>("billingmethod"), p.Value<decimal>("amount"), p.Value<decimal>("tipportion"))));
        }

        /// <summary>The views of the view model's screen, in layout order.</summary>
        private static IEnumerable<View> Views(object viewModel)
        {
            IEnumerable<View> Walk(View view) => new[] { view }.Concat(view is ViewGroup group
                ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Walk(group.GetChildAt(i))) : Enumerable.Empty<View>());
            return Walk(RunningApp.Fragments().Last(f => f.ViewModel == viewModel).View);
        }

        private static List<EditText> Fields(object viewModel) => Views(viewModel).OfType<EditText>().ToList();

        private static IEnumerable<string> Texts(object viewModel) => Views(viewModel).OfType<TextView>().Select(view => view.Text);

        private static void Type(List<EditText> fields, params string[] texts)
        {
            for (var i = 0; i < texts.Length; i++)
                if (texts[i] != null)
                    fields[i].Text = texts[i];
        }
    }
}
