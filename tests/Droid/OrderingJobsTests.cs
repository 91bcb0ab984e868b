using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AppCore.Services;
using AppCore.ViewModels;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.Vendor;
using AppCoreUI.Droid.Controls;
using AppCoreUI.DroidResources;
using MibeRex;
using MibeRex.Entities;
using MvvmCross;
using Xunit;

namespace Tests.Droid
{
    /// <summary>
    /// Ordering from the home screen, through the views: setting up an order, finding a location, its
    /// menu and details, favourites, the ordering notice and a customised product added to the basket.
    /// </summary>
    [Collection("Mvx")]
    public class OrderingJobsTests
    {
        const string Downtown = "Mellania Downtown", Riverside = "Mellania Riverside", Airport = "Mellania Airport Express";

        /// <summary>
        /// Delivery later to a typed address, left at the door; a blank street is refused first,
        /// then only the location that delivers there is listed.
        /// </summary>
        [Fact]
        public void OrderSetupStoresTheHandoffAndFindsWhoDeliversThere()
        {
            var app = RunningApp.Start();
            RunningApp.Click(app.Home, "Start new order");
            var setup = app.Shows<OrderSetupViewModel>();
            RunningApp.Click(setup, "Pickup");
            Choose("Delivery");
            RunningApp.Click(setup, "ASAP");
            Assert.Equal(new[] { "ASAP", "Later" }, Choose("Later").Items);
            var wanted = DateTime.Today.AddDays(1).AddHours(12);
            RunningApp.Answer(text: wanted.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));

            RunningApp.Type(setup, "City", "Springfield");
            RunningApp.Type(setup, "Zip code", "11001");
            RunningApp.Click(setup, "Find a location");
            var refused = RunningApp.Answer();
            Assert.Equal(("Invalid address", "Please check the street address."), (refused.Title, refused.Message));

            RunningApp.Type(setup, "Street address", "12 Main Street");
            RunningApp.Click(setup, "Contactless delivery: leave at the door.");
            RunningApp.Click(setup, "Find a location");

            // Only the location that delivers later is listed, found by the address's zip code.
            var find = app.Shows<FindLocationsViewModel>();
            RunningApp.Until(() => Listed(find).SequenceEqual(new[] { Downtown, "12 Main Street" }));
            var handoff = Mvx.IoCProvider.Resolve<IStateManager>().CurrentHandoffSelection;
            Assert.Equal(("delivery", "advance", wanted, "12 Main Street", " Contactless delivery: leave at the door."),
                ((string)handoff.DeliveryMode, (string)handoff.TimeMode, handoff.TimeWanted, handoff.Address.StreetAddress, handoff.Address.SpecialInstructions));
        }

        /// <summary>
        /// The order setup's time rules at a location: a later order needs a time, and the time must be within
        /// the location's hours for the mode.
        /// </summary>
        [Fact]
        public void OrderSetupRefusesAMissingOrClosedTime()
        {
            var app = RunningApp.Start(deviceLocation: "40.7306,-73.9866");
            RunningApp.Click(app.Home, Riverside);
            var setup = app.Shows<OrderSetupViewModel>();

            RunningApp.Click(setup, "ASAP");
            Choose("Later");
            RunningApp.Answer(Android.Content.DialogButtonType.Negative);
            RunningApp.Click(setup, "Begin order");
            var missing = RunningApp.Answer();
            Assert.Equal(("When would you like your order?", "Please choose a time for your order."), (missing.Title, missing.Message));

            // Riverside closes at 9 PM.
            RunningApp.Click(setup, "Please choose a time for your order.");
            Choose("Later");
            RunningApp.Answer(text: DateTime.Today.AddDays(1).AddHours(22).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            RunningApp.Click(setup, "Begin order");
            Assert.Equal("Mellania Riverside does not offer Pickup at the selected time.", RunningApp.Answer().Message);
            Assert.Same(setup, app.Shows<OrderSetupViewModel>());
        }

        /// <summary>
        /// Order setup signed in: the saved addresses are listed for delivery; one is removed (after a No, then
        /// a Yes), the form for a new address can be opened and left, and the one picked is used.
        /// </summary>
        [Fact]
        public async Task OrderSetupUsesAndRemovesSavedAddresses()
        {
            var email = $"sam{Guid.NewGuid():N}@example.com";
            var client = new OloClient(RunningApp.ApiUrl, "tests", "1.0", "device-1");
            var user = await client.CreateUserAsync("Sam", "Saved", email, "secret-12");
            var basket = await client.CreateBasketAsync(1, user.AuthToken, OrderMode.OrderAhead);
            foreach (var (street, zip) in new[] { ("12 Main Street", "11001"), ("80 River Road", "11002") })
                await client.SetDeliveryAddressAsync(basket.Id, new DeliveryAddress { StreetAddress = street, City = "Springfield", ZipCode = zip });

            var app = RunningApp.Start();
            await Mvx.IoCProvider.Resolve<IUserService>().Login(email, "secret-12");
            RunningApp.Click(app.Home, "Start new order");
            var setup = app.Shows<OrderSetupViewModel>();
            RunningApp.Click(setup, "Pickup");
            Choose("Delivery");
            RunningApp.Until(() => Listed(setup).SequenceEqual(new[] { "12 Main Street", "Springfield", "Remove address", "80 River Road", "Springfield", "Remove address" }));

            RunningApp.Click(setup, "Edit");
            foreach (var (button, left) in new[] { (Android.Content.DialogButtonType.Negative, 2), (Android.Content.DialogButtonType.Positive, 1) })
            {
                RunningApp.Click(Row(RunningApp.Labelled(setup, "80 River Road")).Single(view => view is Button));
                Assert.Equal("Delete this address?", RunningApp.Answer(button).Title);
                RunningApp.Until(() => Listed(setup).Count(text => text == "Remove address") == left);
            }
            RunningApp.Click(setup, "Done");
            Assert.Equal(new[] { "12 Main Street" }, (await client.ListDeliveryAddressesAsync(user.AuthToken)).Select(address => address.StreetAddress));

            RunningApp.Click(setup, "New address");
            Assert.True(RunningApp.IsShown(Field(setup, "Street address")));
            RunningApp.Click(setup, "Saved addresses");
            Assert.False(RunningApp.IsShown(Field(setup, "Street address")));
            RunningApp.Click(setup, "12 Main Street");
            RunningApp.Click(setup, "Find a location");
            var find = app.Shows<FindLocationsViewModel>();
            RunningApp.Until(() => Listed(find).SequenceEqual(new[] { Downtown, "12 Main Street" }));
            Assert.Equal("12 Main Street", Mvx.IoCProvider.Resolve<IStateManager>().CurrentHandoffSelection.Address.StreetAddress);
        }

        /// <summary>
        /// Locations near the device, filtered to drive-thru, then near an address typed into the
        /// toolbar's search box, which is back after the filter screen closes.
        /// </summary>
        [Fact]
        public void FindLocationsNearMeFilteredAndNearAnAddress()
        {
            var find = Locations(out var app, "40.7306,-73.9866");
            RunningApp.Until(() => Listed(find).SequenceEqual(new[] { Riverside, "80 River Road", Downtown, "12 Main Street", Airport, "1 Terminal Way" }));

            RunningApp.Click(find, "Filter");
            var filter = app.Shows<LocationFilterViewModel>();
            RunningApp.Labelled(filter, "Drive-thru");
            foreach (var option in Listed(filter).Where(option => option != "Drive-thru"))
                RunningApp.Click(filter, option);
            RunningApp.Click(filter, "Continue");
            Assert.Same(find, app.Shows<FindLocationsViewModel>());
            RunningApp.Until(() => Listed(find).SequenceEqual(new[] { Riverside, "80 River Road" }));

            // The stand-in geocoder places "New York" at Downtown.
            Search(find, "New York");
            RunningApp.Until(() => Listed(find).SequenceEqual(new[] { Downtown, "12 Main Street", Riverside, "80 River Road", Airport, "1 Terminal Way" }));

            // The Map tab shows the locations on a map in the list's place; the List tab brings the list back.
            RunningApp.Click(find, "Map");
            var map = RunningApp.ViewsOn<OloMap>(find).Single();
            RunningApp.Until(() => RunningApp.IsShown(map) && !Listed(find).Any());
            Assert.Equal(new[] { Downtown, Riverside, Airport }, map.Restaurants.Select(restaurant => restaurant.Name));
            RunningApp.Click(find, "List");
            RunningApp.Until(() => !RunningApp.IsShown(map) && Listed(find).Count == 6);
        }

        /// <summary>
        /// The other location searches: an address the device's geocoder doesn't know goes to the server's
        /// search, "vendor:slug" finds one location, and a place with none near shows the message.
        /// </summary>
        [Fact]
        public void FindLocationsByServerSearchBySlugAndNoneFound()
        {
            var find = Locations(out _);

            Search(find, "80 River Road, Springfield");
            RunningApp.Until(() => Listed(find).SequenceEqual(new[] { Riverside, "80 River Road", Downtown, "12 Main Street", Airport, "1 Terminal Way" }));

            Search(find, "vendor:airport");
            RunningApp.Until(() => Listed(find).SequenceEqual(new[] { Airport, "1 Terminal Way" }));

            Search(find, "Chicago");
            Assert.Equal("No locations found.", RunningApp.Answer().Message);
            Assert.Empty(Listed(find));
        }

        /// <summary>
        /// Finding a location for delivery: a location that can't deliver to the address says so and offers the
        /// other locations, and a search that finds only locations without delivery names the mode.
        /// </summary>
        [Fact]
        public void FindLocationsForDeliveryRefusesWhatCannotDeliver()
        {
            var app = RunningApp.Start();
            RunningApp.Click(app.Home, "Start new order");
            var setup = app.Shows<OrderSetupViewModel>();
            RunningApp.Click(setup, "Pickup");
            Choose("Delivery");
            RunningApp.Type(setup, "Street address", "1 Terminal Way");
            RunningApp.Type(setup, "City", "Shelbyville");
            RunningApp.Type(setup, "Zip code", "11430");
            RunningApp.Click(setup, "Find a location");
            var find = app.Shows<FindLocationsViewModel>();
            RunningApp.Until(() => Listed(find).SequenceEqual(new[] { Downtown, "12 Main Street" }));

            RunningApp.Click(find, Downtown);
            var refused = RunningApp.Answer();
            Assert.Equal(("Delivery is not available at this address", "The address is outside the delivery area. Change the address or choose another location."),
                (refused.Title, refused.Message));
            Assert.Same(find, app.Shows<FindLocationsViewModel>());

            Search(find, "vendor:airport");
            Assert.Equal("No locations found for Delivery.", RunningApp.Answer().Message);
        }

        /// <summary>Home shows the location closest to the device and starts an order there.</summary>
        [Fact]
        public void HomeOrdersFromTheClosestLocation()
        {
            var app = RunningApp.Start(deviceLocation: "40.7200,-74.0000");
            RunningApp.Click(app.Home, Downtown);

            // Downtown is open all day, so pickup now is available.
            RunningApp.Click(app.Shows<OrderSetupViewModel>(), "Begin order");
            app.Shows<VendorMenuViewModel>();
            RunningApp.Until(() => ToolbarTitles().Contains(Downtown));
        }

        /// <summary>
        /// A location picked from the list, or its details' View menu, opens its menu; a category
        /// lists its products, with the disclaimers of the labels on that location's menu only.
        /// </summary>
        [Fact]
        public void MenuByCategory()
        {
            var find = Locations(out var app);
            Search(find, "New York");
            RunningApp.Click(find, Downtown);

            var menu = app.Shows<VendorMenuViewModel>();
            RunningApp.Until(() => Listed(menu).SequenceEqual(new[] { "Burgers", "Sides", "Drinks" }));
            RunningApp.Click(menu, "Burgers");
            var category = app.Shows<CategoryViewModel>();
            RunningApp.Until(() => RunningApp.Texts(RunningApp.ViewOf(category)).SequenceEqual(new[] { "Burger", "High sodium", "Disclaimers", "This item is high in sodium." }));

            // The airport's menu, opened from its details, has no label, so its drinks show no disclaimer.
            RunningApp.Back();
            RunningApp.Back();
            Assert.Same(find, app.Shows<FindLocationsViewModel>());
            RunningApp.Click(Row(RunningApp.Labelled(find, Airport)).OfType<ImageView>().Single());
            RunningApp.Click(app.Shows<VendorInfoViewModel>(), "View menu");
            menu = app.Shows<VendorMenuViewModel>(vm => vm != menu);
            RunningApp.Until(() => Listed(menu).SequenceEqual(new[] { "Sides", "Drinks" }) && ToolbarTitles().Contains(Airport));
            RunningApp.Click(menu, "Drinks");
            category = app.Shows<CategoryViewModel>(vm => vm != category);
            RunningApp.Until(() => RunningApp.Texts(RunningApp.ViewOf(category)).SequenceEqual(new[] { "Soda" }));
        }

        /// <summary>
        /// A listed location's details with its weekly hours, a call to it and its map.
        /// </summary>
        [Fact]
        public void LocationDetailsHoursCallAndMap()
        {
            var find = Locations(out var app);
            Search(find, "vendor:riverside");
            RunningApp.Until(() => Listed(find).SequenceEqual(new[] { Riverside, "80 River Road" }));
            // The row's info icon.
            RunningApp.Click(RunningApp.ViewsIn<ImageView>(RunningApp.ViewsOn<ListView>(find).Single()).Single());

            // The business hours from Sunday (closed) to Saturday, drawn once the view model has loaded them.
            var info = app.Shows<VendorInfoViewModel>();
            RunningApp.Until(() => Hours(info).SequenceEqual(new[]
            {
                "Sunday", "Closed", "Monday", "8:00 AM - 9:00 PM", "Tuesday", "8:00 AM - 9:00 PM", "Wednesday", "8:00 AM - 9:00 PM",
                "Thursday", "8:00 AM - 9:00 PM", "Friday", "8:00 AM - 9:00 PM", "Saturday", "9:00 AM - 9:00 PM"
            }));
            Assert.Equal(new[] { Riverside, "80 River Road", "Springfield", "555-0102", "View menu", "Store hours" }, RunningApp.Texts(RunningApp.ViewOf(info)).Take(6));

            var seen = Android.App.ActivityStack.ExternalIntents.Count;
            RunningApp.Click(info, "555-0102");
            Assert.Equal("tel:5550102", RunningApp.ExternalIntent(seen));
            RunningApp.Click(info, "80 River Road");
            var map = app.Shows<VendorLocationViewModel>();
            RunningApp.Until(() => RunningApp.Texts(RunningApp.ViewOf(map)).SequenceEqual(new[] { Riverside, "80 River Road", "Springfield" })
                && RunningApp.ViewsOn<OloMap>(map).Single().Restaurants.Select(restaurant => restaurant.Name).SequenceEqual(new[] { Riverside }));

            // The popup's close item leaves the locations listed.
            RunningApp.ClickMenuItem(Resource.Id.CloseModal);
            RunningApp.Until(() => !RunningApp.Fragments().Any(f => f.ViewModel is VendorInfoViewModel || f.ViewModel is VendorLocationViewModel));
            Assert.Equal(new[] { Riverside, "80 River Road" }, Listed(app.Shows<FindLocationsViewModel>()));
        }

        /// <summary>
        /// A favourite location, from the order setup's location info: signed out, saving a favourite is refused with the
        /// default error; signed in, it is saved, shown as a favourite when the details open again,
        /// and removed.
        /// </summary>
        [Fact]
        public async Task SaveAndRemoveAFavouriteLocation()
        {
            var app = RunningApp.Start(deviceLocation: "40.7200,-74.0000");
            RunningApp.Click(app.Home, Downtown);
            var setup = app.Shows<OrderSetupViewModel>();

            var icon = FavoriteIcon(app, setup);
            RunningApp.Click(icon);
            Assert.Equal("Something went wrong. Please try again.", RunningApp.Answer().Message);
            Assert.False(icon.Selected);
            CloseInfo(app);

            // The brand signs in through an external provider; the account is made with the app's
            // own sign-up call, as its Create Account screen does.
            await Mvx.IoCProvider.Resolve<IUserService>().CreateAccount("Fay", "Vourite", $"fay{Guid.NewGuid():N}@example.com", "secret12");
            icon = FavoriteIcon(app, setup);
            Assert.False(icon.Selected);
            RunningApp.Click(icon);
            RunningApp.Until(() => icon.Selected);
            CloseInfo(app);

            // Saved on the server: the details open as a favourite.
            icon = FavoriteIcon(app, setup);
            Assert.True(icon.Selected);
            RunningApp.Click(icon);
            RunningApp.Until(() => !icon.Selected);
            CloseInfo(app);
            Assert.False(FavoriteIcon(app, setup).Selected);
        }

        /// <summary>Asking to be told when ordering opens; an invalid e-mail is refused first.</summary>
        [Fact]
        public void AskToBeToldWhenOrderingOpens()
        {
            var menu = Menu(out var app);
            RunningApp.Click(menu, "Notify Me");
            var notify = app.Shows<NotifyOrderingAvailableViewModel>();

            RunningApp.Type(notify, Resource.Id.EmailAddress, "someone.example.com");
            RunningApp.Click(notify, "Submit");
            Assert.Equal("Please enter a valid email address.", RunningApp.Answer().Message);

            RunningApp.Type(notify, Resource.Id.EmailAddress, "someone@example.com");
            RunningApp.Click(notify, "Submit");
            Assert.Equal("We'll email you when online ordering opens here.", RunningApp.Answer().Message);
            RunningApp.Until(() => !RunningApp.Fragments().Any(f => f.ViewModel is NotifyOrderingAvailableViewModel));
            Assert.Same(menu, app.Shows<VendorMenuViewModel>());
        }

        /// <summary>
        /// A burger with a size, cheese chosen on the nested screen and sauces in amounts set with
        /// the sliders, added to a new basket that first takes the handoff set up for the order.
        /// </summary>
        [Fact]
        public void CustomisedProductIntoANewBasket()
        {
            var wanted = DateTime.Today.AddDays(1).AddHours(12);
            var menu = Menu(out var app, setup =>
            {
                RunningApp.Click(setup, "Pickup");
                Choose("Curbside");
                RunningApp.Click(setup, "ASAP");
                Choose("Later");
                RunningApp.Answer(text: wanted.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            });
            RunningApp.Click(menu, "Burgers");
            RunningApp.Click(app.Shows<CategoryViewModel>(), "Burger");
            var product = app.Shows<ProductViewModel>();
            RunningApp.Until(() => RunningApp.ViewsOn<TextView>(product).Where(text => text.Id == Resource.Id.SectionHeader).Select(text => text.Text)
                .SequenceEqual(new[] { "Size", "Cheese", "Sauces" }));

            // The size left empty is refused; a double is chosen instead.
            RunningApp.Click(product, "Single");
            RunningApp.Click(product, "Add to order");
            Assert.Equal("Please make a selection for Size.", RunningApp.Answer().Message);
            RunningApp.Click(product, "Double");

            // Cheese opens its own options, where a type must be picked.
            RunningApp.Click(product, "Add cheese");
            var cheese = app.Shows<NestedOptionsViewModel>();
            RunningApp.Click(cheese, "Continue");
            Assert.Equal("Please make a selection for Cheese type.", RunningApp.Answer().Message);
            RunningApp.Click(cheese, "Swiss");
            RunningApp.Click(cheese, "Continue");
            app.Shows<ProductViewModel>(vm => vm == product);

            // Two sauces, then how many of each: the amounts start shared out, two and two.
            RunningApp.Click(product, "Customize");
            var sauces = app.Shows<SelectableOptionsViewModel>();
            RunningApp.Click(sauces, "Ketchup");
            RunningApp.Click(sauces, "BBQ");
            RunningApp.Click(sauces, "Continue");
            var amounts = app.Shows<QuantifiableOptionsViewModel>();
            RunningApp.Until(() => (Slider(amounts, "BBQ").Max, Slider(amounts, "Ketchup").Progress, Slider(amounts, "BBQ").Progress) == (2, 1, 1));
            // Four in all: BBQ dragged to three while Ketchup keeps two is pulled back to two.
            RunningApp.Drag(Slider(amounts, "BBQ"), 2);
            Assert.Equal(1, Slider(amounts, "BBQ").Progress);
            RunningApp.Drag(Slider(amounts, "Ketchup"), 0);
            RunningApp.Drag(Slider(amounts, "BBQ"), 2);
            RunningApp.Click(amounts, "Continue");
            // The sauces' row sums up what was chosen.
            RunningApp.Labelled(app.Shows<ProductViewModel>(vm => vm == product), "Ketchup, 3x BBQ");

            RunningApp.Type(product, "Quantity", "2");
            RunningApp.Click(product, "Add to order");
            Assert.Same(menu, app.Shows<VendorMenuViewModel>());
            var basket = Mvx.IoCProvider.Resolve<IBasketService>().CurrentBasket;
            Assert.Equal(("curbside", wanted), ((string)basket.DeliveryMode, basket.TimeWanted));
            var line = Assert.Single(basket.Products);
            Assert.Equal(("Burger", 2), (line.Name, line.Quantity));
            Assert.Equal(new[] { ("Double", 1), ("Add cheese", 1), ("Swiss", 1), ("Ketchup", 1), ("BBQ", 3) }, line.Choices.Select(c => (c.Name, c.Quantity)));
            // Two of 6.50 + 2.50 + 0.75 + 0.25 + 3 x 0.30, with 8% tax.
            Assert.Equal((21.80m, 1.74m, 23.54m), (basket.SubTotal, basket.SalesTax, basket.Total));
        }

        static AlertDialog Choose(string item)
        {
            RunningApp.Until(() => AlertDialog.Latest?.IsShowing == true);
            return RunningApp.Answer(item: Array.IndexOf(AlertDialog.Latest.Items, item));
        }

        /// <summary>The menu of the location closest to the device (Downtown, open all day), as Home opens it.</summary>
        static VendorMenuViewModel Menu(out RunningApp app, Action<OrderSetupViewModel> setUp = null)
        {
            app = RunningApp.Start(deviceLocation: "40.7200,-74.0000");
            RunningApp.Click(app.Home, Downtown);
            var setup = app.Shows<OrderSetupViewModel>();
            setUp?.Invoke(setup);
            RunningApp.Click(setup, "Begin order");
            return app.Shows<VendorMenuViewModel>();
        }

        /// <summary>Find Locations, as Start new order opens it for pickup now.</summary>
        static FindLocationsViewModel Locations(out RunningApp app, string deviceLocation = null)
        {
            app = RunningApp.Start(deviceLocation);
            RunningApp.Click(app.Home, "Start new order");
            RunningApp.Click(app.Shows<OrderSetupViewModel>(), "Find a location");
            return app.Shows<FindLocationsViewModel>();
        }

        /// <summary>Types the address into the toolbar's search box and presses the keyboard's search key.</summary>
        static void Search(FindLocationsViewModel find, string address)
        {
            SearchView search = null;
            RunningApp.Until(() => (search = RunningApp.ViewsOn<SearchView>(find).SingleOrDefault()) != null);
            var field = RunningApp.ViewsIn<EditText>(search).Single();
            Assert.True(RunningApp.IsShown(field), "The search box is not shown.");
            field.Text = address;
            field.OnEditorAction(ImeAction.Search);
            Looper.MainLooper.RunQueued();
        }

        /// <summary>The shown texts of the list on the view model's screen (a check box's empty one left out).</summary>
        static List<string> Listed(object viewModel) => RunningApp.Texts(RunningApp.ViewsOn<ListView>(viewModel).Single()).Where(text => text != "").ToList();

        /// <summary>The shown field with the hint on the view model's screen.</summary>
        static EditText Field(object viewModel, string hint) => RunningApp.ViewsOn<EditText>(viewModel).Single(field => field.Hint == hint);

        /// <summary>The views of the list row that holds the view.</summary>
        static List<View> Row(View view)
        {
            while (!(view.Parent is AdapterView))
                view = (View)view.Parent;
            return RunningApp.ViewsIn<View>(view);
        }

        static List<string> Hours(VendorInfoViewModel info) => RunningApp.Texts(RunningApp.ViewOf(info).FindViewById(Resource.Id.HoursContainer));

        /// <summary>The favourite icon of the details that the order setup's Location Info opens, once they have loaded.</summary>
        static ImageView FavoriteIcon(RunningApp app, OrderSetupViewModel setup)
        {
            RunningApp.Click(setup, "Location Info");
            var info = app.Shows<VendorInfoViewModel>();
            RunningApp.Until(() => Hours(info).Any());
            return RunningApp.ViewOf(info).FindViewById<ImageView>(Resource.Id.FavoriteIcon);
        }

        static void CloseInfo(RunningApp app)
        {
            RunningApp.Back();
            RunningApp.Until(() => !RunningApp.Fragments().Any(f => f.ViewModel is VendorInfoViewModel));
        }

        static SeekBar Slider(QuantifiableOptionsViewModel amounts, string option) =>
            ((View)RunningApp.Labelled(amounts, option).Parent).FindViewById<SeekBar>(Resource.Id.OptionSlider);

        /// <summary>The titles of the toolbars on screen (the app's, and a popup's).</summary>
        static List<string> ToolbarTitles() =>
            RunningApp.ViewsIn<Android.Support.V7.Widget.Toolbar>(Android.App.ActivityStack.Top.FindViewById(Resource.Id.AppRoot)).Where(RunningApp.IsShown).Select(toolbar => toolbar.Title).ToList();
    }
}
