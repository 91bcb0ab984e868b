using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.Vendor;
using AppCoreUI.Droid.Views.Checkout;
using MvvmCross;
using AppCore.Services;
using Xunit;

namespace Tests.Droid
{
    /// <summary>
    /// J1-J8 from the home screen: setting up an order, finding a location, its menu and details,
    /// favourites, the ordering notice and a customised product added to the basket.
    /// </summary>
    [Collection("Mvx")]
    public class OrderingJobsTests
    {
        const string Downtown = "Mellania Downtown", Riverside = "Mellania Riverside", Airport = "Mellania Airport Express";

        /// <summary>J1: delivery later to a typed address; a blank street is refused first.</summary>
        [Fact]
        public void OrderSetupStoresTheHandoffAndFindsWhoDeliversThere()
        {
            var app = RunningApp.Start();
            RunningApp.Tap(app.Home.MenuItemSelectedCommand, app.Home.MenuItems.Single(item => item.Text == "Start new order"));
            var setup = app.Shows<OrderSetupViewModel>();

            RunningApp.Tap(setup.SetDeliveryModeCommand);
            Choose("Delivery");
            RunningApp.Tap(setup.SetTimeWantedCommand);
            Assert.Equal(new[] { "ASAP", "Later" }, Choose("Later").Items);
            var wanted = DateTime.Today.AddDays(1).AddHours(12);
            RunningApp.Answer(text: wanted.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));

            // The form as the user types it: street, building, city, zip, instructions.
            var fields = Views<EditText>(RunningApp.Fragments().OfType<OrderSetupView>().Single().View);
            fields[2].Text = "Springfield";
            fields[3].Text = "11001";
            RunningApp.Tap(setup.ContinueCommand);
            Assert.Equal("Please check the street address.", RunningApp.Answer().Message);

            fields[0].Text = "12 Main Street";
            RunningApp.Tap(setup.ContinueCommand);

            // Only the location that delivers later is listed, found by the address's zip code.
            var find = app.Shows<FindLocationsViewModel>();
            Assert.Equal(new[] { Downtown }, find.FilteredRestaurants.Select(r => r.Name));
            var handoff = Mvx.IoCProvider.Resolve<IStateManager>().CurrentHandoffSelection;
            Assert.Equal(("delivery", "advance", wanted, "12 Main Street"), ((string)handoff.DeliveryMode, (string)handoff.TimeMode, handoff.TimeWanted, handoff.Address.StreetAddress));
        }

        /// <summary>
        /// J1's time rules at a location: a later order needs a time, and the time must be within
        /// the location's hours for the mode.
        /// </summary>
        [Fact]
        public void OrderSetupRefusesAMissingOrClosedTime()
        {
            var app = RunningApp.Start(deviceLocation: "40.7306,-73.9866");
            RunningApp.Until(() => app.Home.ClosestLocation != null);
            RunningApp.Tap(app.Home.ShowClosestLocationCommand);
            var setup = app.Shows<OrderSetupViewModel>();
            Assert.Equal(Riverside, setup.Vendor.Name);

            RunningApp.Tap(setup.SetTimeWantedCommand);
            Choose("Later");
            RunningApp.Answer(Android.Content.DialogButtonType.Negative);
            RunningApp.Tap(setup.ContinueCommand);
            Assert.Equal("Please choose a time for your order.", RunningApp.Answer().Message);

            // Riverside closes at 9 PM.
            RunningApp.Tap(setup.SetTimeWantedCommand);
            Choose("Later");
            RunningApp.Answer(text: DateTime.Today.AddDays(1).AddHours(22).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            RunningApp.Tap(setup.ContinueCommand);
            Assert.Equal("Mellania Riverside does not offer Pickup at the selected time.", RunningApp.Answer().Message);
            Assert.Same(setup, app.Shows<OrderSetupViewModel>());
        }

        /// <summary>J2: locations near the device, the filter, then near a typed address.</summary>
        [Fact]
        public void FindLocationsNearMeFilteredAndNearAnAddress()
        {
            var find = Locations(out var app, "40.7306,-73.9866");
            RunningApp.Until(() => find.FilteredRestaurants?.Count == 3);
            // The list, nearest first, after the two buttons.
            Assert.Equal(new[] { Riverside, "80 River Road", Downtown, "12 Main Street", Airport, "1 Terminal Way" },
                Texts(RunningApp.Fragments().OfType<AppCoreUI.Droid.Views.Vendor.FindLocationsView>().Single().View).Skip(2));

            // Keep only drive-thru locations.
            RunningApp.Tap(find.FilterResultsCommand);
            var filter = app.Shows<LocationFilterViewModel>();
            foreach (var option in filter.FilterOptions.Where(option => option.Name != "Drive-thru").ToList())
                RunningApp.Tap(filter.ToggleOptionCommand, option);
            RunningApp.Tap(filter.ContinueCommand);
            RunningApp.Until(() => find.FilteredRestaurants.Count == 1);
            Assert.Equal(Riverside, find.FilteredRestaurants.Single().Name);
            Assert.True(find.IsFilterActive);

            // The stand-in geocoder places "New York" at Downtown.
            Search(find, "New York");
            Assert.Equal(new[] { Downtown, Riverside, Airport }, find.FilteredRestaurants.Select(r => r.Name));
            Assert.Equal(new[] { 0, 1.6, 12.92 }, find.FilteredRestaurants.Select(r => (double)r.Distance));
        }

        /// <summary>
        /// J2's other searches: an address the device's geocoder doesn't know goes to the server's
        /// search, "vendor:slug" finds one location, and a place with none near shows the message.
        /// </summary>
        [Fact]
        public void FindLocationsByServerSearchBySlugAndNoneFound()
        {
            var find = Locations(out _);

            Search(find, "80 River Road, Springfield");
            Assert.Equal(new[] { Riverside, Downtown, Airport }, find.FilteredRestaurants.Select(r => r.Name));

            Search(find, "vendor:airport");
            Assert.Equal(new[] { Airport }, find.FilteredRestaurants.Select(r => r.Name));

            Search(find, "Chicago");
            Assert.Equal("No locations found.", RunningApp.Answer().Message);
            Assert.Empty(find.FilteredRestaurants);
        }

        /// <summary>J3: Home shows the location closest to the device and starts an order there.</summary>
        [Fact]
        public void HomeOrdersFromTheClosestLocation()
        {
            var app = RunningApp.Start(deviceLocation: "40.7200,-74.0000");
            RunningApp.Until(() => app.Home.ClosestLocation != null);
            Assert.Equal(Downtown, app.Home.ClosestLocation.Name);

            // Downtown is open all day, so pickup now is available.
            RunningApp.Tap(app.Home.ShowClosestLocationCommand);
            var setup = app.Shows<OrderSetupViewModel>();
            Assert.Equal(Downtown, setup.Vendor.Name);
            RunningApp.Tap(setup.ContinueCommand);
            Assert.Equal(Downtown, app.Shows<VendorMenuViewModel>().Restaurant.Name);
        }

        /// <summary>J4: a location picked from the list opens its menu; a category lists its products.</summary>
        [Fact]
        public void MenuByCategory()
        {
            var find = Locations(out var app);
            Search(find, "New York");
            RunningApp.Tap(find.SelectRestaurantCommand, find.FilteredRestaurants.First());

            var menu = app.Shows<VendorMenuViewModel>();
            Assert.Equal(Downtown, menu.Restaurant.Name);
            // The list shows the server's categories.
            Assert.Equal(new[] { "Burgers", "Sides", "Drinks" }, Texts(RunningApp.Fragments().Single(f => f.ViewModel == menu).View).Take(3));
            RunningApp.Tap(menu.SelectCategoryCommand, menu.Categories[1]);
            var category = app.Shows<CategoryViewModel>();
            Assert.Equal(new[] { ("Fries", 2.75m), ("Cookie", 1.5m) }, category.Category.Products.Select(p => (p.Name, p.Cost)));
        }

        /// <summary>J5: a listed location's details with its weekly hours, a call to it and its map.</summary>
        [Fact]
        public void LocationDetailsHoursCallAndMap()
        {
            var find = Locations(out var app);
            Search(find, "vendor:riverside");
            // The row's info icon.
            Views<ImageView>(RunningApp.Fragments().OfType<AppCoreUI.Droid.Views.Vendor.FindLocationsView>().Single().View).Single().PerformClick();

            var info = app.Shows<VendorInfoViewModel>(vm => vm.Restaurant != null);
            Assert.Equal(Riverside, info.Restaurant.Name);
            // The view lists the business hours from Sunday (closed) to Saturday.
            var hours = Texts(RunningApp.Fragments().OfType<AppCoreUI.Droid.Views.Vendor.VendorInfoView>().Single().View.FindViewById(AppCoreUI.DroidResources.Resource.Id.HoursContainer));
            Assert.Equal(new[] { "Sunday", "Closed", "Monday", "8:00 AM - 9:00 PM" }, hours.Take(4));
            Assert.Equal(new[] { "Saturday", "9:00 AM - 9:00 PM" }, hours.Skip(12));

            RunningApp.Tap(info.CallLocationCommand);
            Assert.Equal("tel:5550102", Android.App.ActivityStack.ExternalIntents.Last().Data.ToString());
            RunningApp.Tap(info.ShowLocationCommand);
            app.Shows<VendorLocationViewModel>();
            Assert.Equal(new[] { Riverside, "80 River Road", "Springfield" }, Texts(RunningApp.Fragments().OfType<AppCoreUI.Droid.Views.Vendor.VendorLocationView>().Single().View));
        }

        /// <summary>
        /// J6: signed out, saving a favourite is refused with the default error; signed in, it is
        /// saved, shown as a favourite when the details open again, and removed.
        /// </summary>
        [Fact]
        public async Task SaveAndRemoveAFavouriteLocation()
        {
            var find = Locations(out var app);
            var info = ShowInfo(app, find, "vendor:downtown");
            RunningApp.Tap(info.UpdateFavoriteLocationCommand);
            Assert.Equal("Something went wrong. Please try again.", RunningApp.Answer().Message);
            Assert.False(info.IsFavorite);

            RunningApp.Tap(info.CloseCommand);

            // The brand signs in through an external provider; the account is made with the app's
            // own sign-up call, as its Create Account screen does.
            await Mvx.IoCProvider.Resolve<IUserService>().CreateAccount("Fay", "Vourite", $"fay{Guid.NewGuid():N}@example.com", "secret12");
            info = ShowInfo(app, find, "vendor:downtown");
            Assert.False(info.IsFavorite);
            RunningApp.Tap(info.UpdateFavoriteLocationCommand);
            Assert.True(info.IsFavorite);
            RunningApp.Tap(info.CloseCommand);

            // Saved on the server: the list marks it, and its details open as a favourite.
            info = ShowInfo(app, find, "vendor:downtown");
            Assert.True(find.FilteredRestaurants.Single().IsFavorite);
            Assert.True(info.IsFavorite);
            RunningApp.Tap(info.UpdateFavoriteLocationCommand);
            Assert.False(info.IsFavorite);
            RunningApp.Tap(info.CloseCommand);
            ShowInfo(app, find, "vendor:downtown");
            Assert.False(find.FilteredRestaurants.Single().IsFavorite);
        }

        /// <summary>J7: asking to be told when ordering opens; an invalid e-mail is refused first.</summary>
        [Fact]
        public void AskToBeToldWhenOrderingOpens()
        {
            var menu = Menu(out var app);
            RunningApp.Tap(menu.ShowNotifyOrderingAvailableCommand);
            var notify = app.Shows<NotifyOrderingAvailableViewModel>();

            notify.Email = "someone.example.com";
            RunningApp.Tap(notify.NotifyCommand);
            Assert.Equal("Please enter a valid email address.", RunningApp.Answer().Message);

            notify.Email = "someone@example.com";
            var sent = RunningApp.Begin(notify.NotifyCommand);
            Assert.Equal("We'll email you when online ordering opens here.", RunningApp.Answer().Message);
            RunningApp.Until(() => sent.IsCompleted);
            Assert.Same(menu, app.Shows<VendorMenuViewModel>());
            Assert.Empty(RunningApp.Fragments().Where(f => f.ViewModel is NotifyOrderingAvailableViewModel));
        }

        /// <summary>
        /// J8: a burger with a size, cheese chosen on the nested screen and sauces in quantities,
        /// added to a new basket that first takes the handoff set up for the order.
        /// </summary>
        [Fact]
        public void CustomisedProductIntoANewBasket()
        {
            var wanted = DateTime.Today.AddDays(1).AddHours(12);
            var menu = Menu(out var app, setup =>
            {
                RunningApp.Tap(setup.SetDeliveryModeCommand);
                Choose("Curbside");
                RunningApp.Tap(setup.SetTimeWantedCommand);
                Choose("Later");
                RunningApp.Answer(text: wanted.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            });
            RunningApp.Tap(menu.SelectCategoryCommand, menu.Categories[0]);
            var category = app.Shows<CategoryViewModel>();
            RunningApp.Tap(category.SelectProductCommand, category.Category.Products.Single());
            var product = app.Shows<ProductViewModel>();
            Assert.Equal(new[] { "Size", "Cheese", "Sauces" }, product.OptionGroups.Select(g => g.Description));

            // The size left empty is refused; a double is chosen instead.
            RunningApp.Tap(product.ToggleOptionCommand, Option(product, "Single"));
            RunningApp.Tap(product.ContinueCommand);
            Assert.Equal("Please make a selection for Size.", RunningApp.Answer().Message);
            RunningApp.Tap(product.ToggleOptionCommand, Option(product, "Double"));

            // Cheese opens its own options, where a type must be picked.
            RunningApp.Tap(product.ToggleOptionCommand, Option(product, "Add cheese"));
            var cheese = app.Shows<NestedOptionsViewModel>();
            RunningApp.Tap(cheese.ContinueCommand);
            Assert.Equal("Please make a selection for Cheese type.", RunningApp.Answer().Message);
            RunningApp.Tap(cheese.ToggleOptionCommand, Option(cheese, "Swiss"));
            RunningApp.Tap(cheese.ContinueCommand);
            app.Shows<ProductViewModel>(vm => vm == product);

            // Two sauces, then how many of each.
            RunningApp.Tap(product.ChoiceQuantitiesOptionCommand, product.OptionGroups[2]);
            var sauces = app.Shows<SelectableOptionsViewModel>();
            RunningApp.Tap(sauces.ToggleOptionCommand, Option(sauces, "Ketchup"));
            RunningApp.Tap(sauces.ToggleOptionCommand, Option(sauces, "BBQ"));
            RunningApp.Tap(sauces.ContinueCommand);
            var amounts = app.Shows<QuantifiableOptionsViewModel>();
            var split = amounts.GroupedOptions.SelectMany(g => g).ToList();
            split.Single(o => o.Quantifiable.Name == "Ketchup").Quantifiable.Quantity = 1;
            split.Single(o => o.Quantifiable.Name == "BBQ").Quantifiable.Quantity = 3;
            RunningApp.Tap(amounts.FinishCommand);
            app.Shows<ProductViewModel>(vm => vm == product);

            RunningApp.Tap(product.ContinueCommand);
            Assert.Same(menu, app.Shows<VendorMenuViewModel>());
            var basket = Mvx.IoCProvider.Resolve<IBasketService>().CurrentBasket;
            Assert.Equal(("curbside", wanted), ((string)basket.DeliveryMode, basket.TimeWanted));
            var line = Assert.Single(basket.Products);
            Assert.Equal("Burger", line.Name);
            Assert.Equal(new[] { ("Double", 1), ("Add cheese", 1), ("Swiss", 1), ("Ketchup", 1), ("BBQ", 3) }, line.Choices.Select(c => (c.Name, c.Quantity)));
            // 6.50 + 2.50 + 0.75 + 0.25 + 3 x 0.30, with 8% tax.
            Assert.Equal((10.90m, 0.87m, 11.77m), (basket.SubTotal, basket.SalesTax, basket.Total));
        }

        static global::AppCore.ViewModels.Adapters.IMenuOption Option(global::AppCore.OptionGroupViewModelBase options, string name)
            => options.OptionGroups.SelectMany(group => group.Options).Single(option => option.Name == name);

        static AlertDialog Choose(string item)
        {
            RunningApp.Until(() => AlertDialog.Latest?.IsShowing == true);
            return RunningApp.Answer(item: Array.IndexOf(AlertDialog.Latest.Items, item));
        }

        /// <summary>The menu of the location closest to the device (Downtown, open all day), as J3 opens it.</summary>
        static VendorMenuViewModel Menu(out RunningApp app, Action<OrderSetupViewModel> setUp = null)
        {
            app = RunningApp.Start(deviceLocation: "40.7200,-74.0000");
            var home = app.Home;
            RunningApp.Until(() => home.ClosestLocation != null);
            RunningApp.Tap(home.ShowClosestLocationCommand);
            var setup = app.Shows<OrderSetupViewModel>();
            setUp?.Invoke(setup);
            RunningApp.Tap(setup.ContinueCommand);
            return app.Shows<VendorMenuViewModel>();
        }

        /// <summary>Find Locations, as Start new order opens it for pickup now.</summary>
        static FindLocationsViewModel Locations(out RunningApp app, string deviceLocation = null)
        {
            app = RunningApp.Start(deviceLocation);
            RunningApp.Tap(app.Home.MenuItemSelectedCommand, app.Home.MenuItems.Single(item => item.Text == "Start new order"));
            RunningApp.Tap(app.Shows<OrderSetupViewModel>().ContinueCommand);
            return app.Shows<FindLocationsViewModel>();
        }

        static VendorInfoViewModel ShowInfo(RunningApp app, FindLocationsViewModel find, string search)
        {
            Search(find, search);
            RunningApp.Tap(find.FilteredRestaurants.Single().ShowInfoCommand);
            return app.Shows<VendorInfoViewModel>(info => info.Hours != null);
        }

        static void Search(FindLocationsViewModel find, string address)
        {
            find.Address = address;
            RunningApp.Tap(find.SearchByAddressCommand);
        }

        static List<string> Texts(View view) => Views<TextView>(view).Select(text => text.Text).ToList();

        static List<T> Views<T>(View view) where T : View
        {
            var found = new List<T>();
            if (view is T match)
                found.Add(match);
            else if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    found.AddRange(Views<T>(group.GetChildAt(i)));
            return found;
        }
    }
}
