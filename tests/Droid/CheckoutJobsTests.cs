using System;
using System.Globalization;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using AppCoreUI.DroidResources;
using MibeRex;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Droid
{
    /// <summary>Checkout (upsell, custom fields, guest details or sign-in), payment and the order placed.</summary>
    [Collection("Mvx")]
    public class CheckoutJobsTests
    {
        private const string Downtown = "Mellania Downtown", Riverside = "Mellania Riverside", NearDowntown = "40.7128,-74.006";

        private static T Loaded<T>(RunningApp app, Func<T, bool> ready = null) where T : ViewModelBase =>
            app.Shows<T>(vm => !vm.IsLoading && (ready == null || ready(vm)));

        /// <summary>
        /// A basket of fries as a person builds it on the shared path: Start new order, the order
        /// setup (the handoff mode or a later time chosen in its dialogs), the location by name,
        /// Sides, Fries, Add to order, then the toolbar's basket.
        /// </summary>
        private static BasketViewModel Basket(RunningApp app, string restaurant, int? handoff = null, DateTime? later = null)
        {
            RunningApp.Click(app.Home, "Start new order");
            var setup = Loaded<OrderSetupViewModel>(app);
            if (handoff != null)
            {
                RunningApp.Click(setup, "Pickup");
                RunningApp.Answer(item: handoff);
            }
            if (later != null)
            {
                RunningApp.Click(setup, "ASAP");
                RunningApp.Answer(item: 1);
                RunningApp.Answer(text: later.Value.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            }
            RunningApp.Click(setup, "Find a location");
            RunningApp.Click(Loaded<FindLocationsViewModel>(app, vm => vm.FilteredRestaurants?.Any() == true), restaurant);
            RunningApp.Click(Loaded<VendorMenuViewModel>(app), "Sides");
            RunningApp.Click(Loaded<CategoryViewModel>(app), "Fries");
            RunningApp.Click(Loaded<ProductViewModel>(app), "Add to order");
            RunningApp.Until(() => Loaded<VendorMenuViewModel>(app).CurrentBasket?.Products.Any() == true);
            RunningApp.ClickMenuItem(Resource.Id.ShowCurrentBasket);
            return Loaded<BasketViewModel>(app);
        }

        /// <summary>Taps the basket's checkout button.</summary>
        private static void Checkout(BasketViewModel basket) => RunningApp.Click(basket, "Checkout");

        private static string Message() => RunningApp.Answer().Message;

        private static void Type(EditText field, string text)
        {
            field.Text = text;
            Looper.MainLooper.RunQueued();
        }

        /// <summary>The text field in the row that the label heads (an upsell item's quantity, a custom field's value).</summary>
        private static EditText FieldOf(object viewModel, string label) =>
            RunningApp.ViewsIn<EditText>((View)RunningApp.Labelled(viewModel, label).Parent).Single();

        /// <summary>Whether the view with the id on the view model's screen is shown.</summary>
        private static bool IsShown(object viewModel, int id) => RunningApp.IsShown(RunningApp.ViewsOn<View>(viewModel).Single(view => view.Id == id));

        /// <summary>Waits until the view model's screen shows the text.</summary>
        private static void Shows(object viewModel, string text) =>
            RunningApp.Until(() => RunningApp.Texts(RunningApp.ViewOf(viewModel)).Contains(text));

        /// <summary>Waits until the view model's screen shows just these buttons, in this order.</summary>
        private static void Buttons(object viewModel, params string[] labels) =>
            RunningApp.Until(() => RunningApp.ViewsOn<Button>(viewModel).Where(RunningApp.IsShown).Select(button => button.Text).SequenceEqual(labels),
                failure: "Other buttons are shown.");

        [Fact]
        public void GuestChecksOutPaysByCardWithATipAndSeesTheOrderPlaced()
        {
            var app = RunningApp.Start(NearDowntown);
            Checkout(Basket(app, Downtown, handoff: 1));

            // Checkout: the upsell offers the cookie (at most 10), then the curbside field, then guest details.
            var upsell = Loaded<UpsellViewModel>(app);
            Type(FieldOf(upsell, "Cookie"), "11");
            RunningApp.Click(upsell, "Continue");
            Assert.Equal("Choose at most 10 of Cookie.", Message());
            Type(FieldOf(upsell, "Cookie"), "1");
            RunningApp.Click(upsell, "Continue");
            var custom = Loaded<BasketCustomFieldsViewModel>(app);
            RunningApp.Click(custom, "Continue");
            Assert.Equal("Please enter Color.", Message());
            Type(FieldOf(custom, "Color"), "Red");
            RunningApp.Click(custom, "Continue");

            // The guest may sign in instead; back from the sign-in, they go on as a guest.
            var guest = app.Shows<GuestUserInfoViewModel>();
            RunningApp.Click(guest, "Sign In");
            app.Shows<LoginViewModel>();
            RunningApp.Back();
            Assert.Same(guest, app.Shows<GuestUserInfoViewModel>());
            RunningApp.Click(guest, "Continue as guest");
            Assert.Equal("Please enter your first name", Message());
            RunningApp.Type(guest, Resource.Id.FirstName, "Ann");
            RunningApp.Type(guest, Resource.Id.LastName, "Lee");
            RunningApp.Type(guest, Resource.Id.Email, "ann@example.com");
            RunningApp.Click(guest, "Continue as guest");

            // Payment: nothing chosen yet, then a new card, billed in Canada (Luhn, zip, month and expiry checked), takes the whole balance.
            var options = Loaded<PaymentOptionsViewModel>(app);
            RunningApp.Click(options, "Continue");
            Assert.Equal("$4.59 remains to be paid. Please add another payment method.", Message());
            RunningApp.Click(options, "Add a credit card");
            var card = Loaded<PayWithNewCreditCardViewModel>(app);
            RunningApp.Click(card, "United States");
            RunningApp.Answer(item: 1);
            RunningApp.Labelled(card, "Canada");
            RunningApp.Type(card, "Card number", "4111 1111 1111 1112");
            RunningApp.Type(card, "Expiration month", "13");
            RunningApp.Type(card, "Expiration year", "2020");
            RunningApp.Type(card, "Security code", "12a");
            string Add()
            {
                RunningApp.Click(card, "Add payment");
                return Message();
            }
            Assert.Equal("Please enter a valid card number.", Add());
            RunningApp.Type(card, "Card number", "4111 1111 1111 1111");
            Assert.Equal("Please enter a billing zip code.", Add());
            RunningApp.Type(card, "Billing zip code", "K1A 0B1");
            Assert.Equal("Please enter a valid expiration month.", Add());
            RunningApp.Type(card, "Expiration month", "12");
            Assert.Equal("The expiration date is in the past.", Add());
            RunningApp.Type(card, "Expiration year", (DateTime.Now.Year + 2).ToString());
            RunningApp.Click(card, "Add payment");

            // The server refuses the security code the app let through: back to the payment options.
            RunningApp.Click(Loaded<PlaceOrderViewModel>(app), "Place Order");
            Assert.Equal("The card's security code is not valid.", Message());
            options = Loaded<PaymentOptionsViewModel>(app);
            RunningApp.Click(options, "Visa ending in 1111");
            card = Loaded<PayWithNewCreditCardViewModel>(app);
            RunningApp.Type(card, "Security code", "123");
            RunningApp.Click(card, "Add payment");

            // The suggested tip (15% of 4.25) comes on at once; a tap takes it off, the next opens the tip screen.
            var place = Loaded<PlaceOrderViewModel>(app);
            Assert.False(IsShown(place, Resource.Id.dispatch_deliverychargedescription) || IsShown(place, Resource.Id.checkin_tutorial));
            Shows(place, "$0.64");
            Shows(place, "$5.23");
            RunningApp.Click(place, "Tip");
            Shows(place, "$4.59");
            RunningApp.Until(() => !RunningApp.Texts(RunningApp.ViewOf(place)).Contains("$0.64"));
            RunningApp.Click(place, "Tip");
            var tip = Loaded<CheckoutTipViewModel>(app);
            Type(RunningApp.ViewsOn<EditText>(tip).Single(), "-1");
            RunningApp.Click(tip, "Continue");
            Assert.Equal("The tip cannot be negative.", Message());
            Type(RunningApp.ViewsOn<EditText>(tip).Single(), "2");
            RunningApp.Click(tip, "Continue");
            place = Loaded<PlaceOrderViewModel>(app);
            Shows(place, "$6.59");
            RunningApp.Click(place, "Place Order");

            // The order the server made from the basket: 4.25 and tax 0.34, with the tip, curbside, as soon as ready.
            var placed = app.Shows<OrderPlacedViewModel>();
            Shows(placed, "$6.59");
            // A guest's order: its place, the curbside check-in, an account made from it, feedback.
            Buttons(placed, "Mellania Downtown", "Check In", "Create account", "Feedback");
            var order = RunningApp.ApiStore.Order(placed.Order.Id);
            Assert.Equal(new[] { "Fries", "Cookie" }, order.Basket.Products.Select(p => p.Name));
            var texts = RunningApp.Texts(RunningApp.ViewOf(placed));
            Assert.Contains("Curbside", texts);
            Assert.Contains("Red", texts);
            Assert.Contains(order.Basket.EarliestReadyTime.ToString("MMM d, h:mm tt"), texts);
            // The card was charged the total once, the tip being part of it, billed in Canada.
            var payment = (JObject) order.Submission["billingaccounts"].Single();
            Assert.Equal((6.59m, 2m, "CA"), (payment.Value<decimal>("amount"), payment.Value<decimal>("tipportion"), payment.Value<string>("country")));
        }

        [Fact]
        public void SignedInUserPaysByGiftCardThenWithItSavedAndInStore()
        {
            var email = Guid.NewGuid().ToString("N") + "@example.com";
            new OloClient(RunningApp.ApiUrl, "tests", "1.0", "device-1").CreateUserAsync("Bo", "Ray", email, "secret1").GetAwaiter().GetResult();
            var app = RunningApp.Start(NearDowntown);

            // Checkout where guests can't order: checkout asks a guest to sign in, then goes on to payment;
            // Payment at a place that asks for a phone number, for tomorrow noon (Monday's when tomorrow it is closed).
            var later = DateTime.Today.AddDays(DateTime.Today.DayOfWeek == DayOfWeek.Saturday ? 2 : 1).AddHours(12);
            var basket = Basket(app, Riverside, later: later);
            Shows(basket, "Service fee");
            Checkout(basket);
            RunningApp.Click(Loaded<UpsellViewModel>(app), "Continue");
            var login = app.Shows<LoginViewModel>();
            RunningApp.Type(login, Resource.Id.Email, email);
            RunningApp.Type(login, Resource.Id.Password, "secret1");
            RunningApp.Click(login, "Sign In");
            var options = Loaded<PaymentOptionsViewModel>(app);
            RunningApp.Click(options, "Continue");
            Assert.Equal("Please choose a payment method.", Message());

            // A new gift card: the server says it needs its PIN, then gives its balance (25.00).
            RunningApp.Click(options, "New Gift Card");
            var giftCard = Loaded<PayWithNewGiftCardViewModel>(app);
            RunningApp.Type(giftCard, "Gift card number", "6006491234567890");
            RunningApp.Click(giftCard, "Add payment");
            // The PIN is asked for once the server has answered.
            RunningApp.Type(giftCard, "PIN", "12");
            RunningApp.Click(giftCard, "Add payment");
            Assert.Equal("The PIN must be 4 digits.", Message());
            RunningApp.Type(giftCard, "PIN", "1234");
            RunningApp.Click(giftCard, "Add payment");

            var phone = Loaded<CollectPhoneNumberViewModel>(app);
            void Done(string number)
            {
                RunningApp.Type(phone, Resource.Id.phoneinput, number);
                RunningApp.ViewsOn<EditText>(phone).Single().OnEditorAction(ImeAction.Done);
            }
            Done("555 01");
            Assert.Equal("Please enter a valid phone number.", Message());
            Done("555 010 0123");
            // Riverside takes no tip; its fee tells what it is for.
            var place = Loaded<PlaceOrderViewModel>(app);
            Assert.DoesNotContain("Tip", RunningApp.Texts(RunningApp.ViewOf(place)));
            RunningApp.Click(place, "Service fee");
            Assert.Equal("Riverside adds a service fee to each order.", Message());
            RunningApp.Click(place, "Place Order");
            var placed = app.Shows<OrderPlacedViewModel>();
            Shows(placed, "$3.47");
            // A user's order for later can be changed, canceled and saved as a favourite; Riverside takes no feedback.
            Buttons(placed, "Mellania Riverside", "Change order", "Cancel order", "Save as favorite");
            Assert.Contains(later.ToString("MMM d, h:mm tt"), RunningApp.Texts(RunningApp.ViewOf(placed)));
            Assert.Equal("555 010 0123", RunningApp.ApiStore.Order(placed.Order.Id).Submission.Value<string>("contactnumber"));

            // Next order, signed in, where payments split: the gift card, saved with what is left on
            // it, pays 2.00 and the tip, the store the rest; the order waits for a check-in.
            app = RunningApp.Start(NearDowntown, keepData: true);
            basket = Basket(app, Downtown);
            RunningApp.Click(RunningApp.ViewsOn<View>(basket).Single(view => view.Id == Resource.Id.WantedTimeContainer));
            RunningApp.Answer(item: 2);
            RunningApp.Until(() => IsShown(basket, Resource.Id.checkin_tutorial));
            Checkout(basket);
            RunningApp.Click(Loaded<UpsellViewModel>(app), "Continue");
            options = Loaded<PaymentOptionsViewModel>(app);
            Shows(options, $"{2.97m:C}");
            RunningApp.Click(options, "Gift card x7890");
            var saved = Loaded<PayWithBillingAccountViewModel>(app);
            RunningApp.Type(saved, "Amount", "-1");
            RunningApp.Click(saved, "Add payment");
            Assert.Equal("A payment amount cannot be negative.", Message());
            RunningApp.Type(saved, "Amount", "3");
            RunningApp.Click(saved, "Add payment");
            Assert.Equal("The payment can be at most $2.97.", Message());
            RunningApp.Type(saved, "Amount", "2.00");
            RunningApp.Click(saved, "Add payment");
            Shows(options, $"{0.97m:C}");
            RunningApp.Click(options, "Pay In Store");
            RunningApp.Click(Loaded<PayWithPayInStoreViewModel>(app), "Add payment");
            place = Loaded<PlaceOrderViewModel>(app);
            Assert.True(IsShown(place, Resource.Id.checkin_tutorial));
            Shows(place, "$0.41");
            RunningApp.Click(place, "Place Order");

            placed = app.Shows<OrderPlacedViewModel>();
            Shows(placed, "$3.38");
            var payments = RunningApp.ApiStore.Order(placed.Order.Id).Submission["billingaccounts"];
            Assert.Equal(new[] { ("billingaccount", 2.41m, 0.41m), ("cash", 0.97m, 0m) },
                payments.Select(p => (p.Value<string>("billingmethod"), p.Value<decimal>("amount"), p.Value<decimal>("tipportion"))));
        }
    }
}
