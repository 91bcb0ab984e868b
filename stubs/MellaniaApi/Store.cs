// Replaces the ordering API's server (not available): the in-memory state and rules behind
// Program.cs's endpoints, seeded from data.json. Payment is recorded, never charged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MibeRex.Converters;
using MibeRex.Entities;
using MibeRex.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MellaniaApi
{
    /// <summary>An error answered as 400 with {num, message}.</summary>
    public class Fault : Exception
    {
        public int Number { get; }
        public Fault(int number, string message) : base(message) { Number = number; }
        public static Fault Customer(string message) => new Fault(200, message);
    }

    /// <summary>Writes MibeRex's string-valued types (TimeMode, OrderState, ...) as their text.</summary>
    public class ValueTextConverter : JsonConverter
    {
        public override bool CanConvert(Type type) =>
            type.Assembly == typeof(Basket).Assembly && !type.IsAbstract && type.GetConstructor(new[] { typeof(string) }) != null;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(value?.ToString());

        public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer) =>
            reader.Value is string text ? Activator.CreateInstance(type, text) : null;
    }

    public class Vendor
    {
        public Restaurant Info { get; set; }
        public string Menu { get; set; }
        /// <summary>Opening hours per weekday ("mon"), as "HH:mm-HH:mm"; a missing day is closed.</summary>
        public Dictionary<string, string> Hours { get; set; }
        public List<long> Upsell { get; set; } = new List<long>();
        public List<CustomField> CustomFields { get; set; } = new List<CustomField>();
        public List<CustomFees> Fees { get; set; } = new List<CustomFees>();
    }

    public class Seed
    {
        public decimal TaxRate { get; set; }
        public Brand Brand { get; set; }
        public List<Vendor> Restaurants { get; set; }
        public Dictionary<string, List<Category>> Menus { get; set; }
        public Dictionary<long, List<OptionGroup>> Modifiers { get; set; }
        public List<MenuItemLabelDisclaimer> Disclaimers { get; set; }
        public List<JObject> Coupons { get; set; }
        public LoyaltyScheme Loyalty { get; set; }
        public List<LoyaltyReward> Rewards { get; set; }
        public List<BillingScheme> BillingSchemes { get; set; }
        public List<JObject> GiftCards { get; set; }
    }

    public class Account
    {
        public User User = new User();
        public string Password, Provider, ProviderToken, ContactDetails;
        public ContactOptions ContactOptions = new ContactOptions { EmailReceipts = true };
        public List<string> Orders = new List<string>();
        public List<(Fave Fave, Basket Basket)> Faves = new List<(Fave, Basket)>();
        public List<FaveLocation> FaveLocations = new List<FaveLocation>();
        public List<DeliveryAddress> Addresses = new List<DeliveryAddress>();
        public List<(long SchemeId, BillingAccount Account, string Number)> Billing = new List<(long, BillingAccount, string)>();
        public LoyaltyMembership Membership;
    }

    public class OrderRecord
    {
        public OrderStatus Status;
        public Basket Basket;
        public Account Account;
        public JObject Submission;
    }

    public class Store
    {
        public static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new ValueTextConverter(), new MellaniaDateTimeConverter(), new DayOfWeekConverter() }
        };

        private readonly Seed _seed;
        private readonly Dictionary<string, Basket> _baskets = new Dictionary<string, Basket>();
        private readonly Dictionary<string, Account> _basketOwners = new Dictionary<string, Account>();
        private readonly Dictionary<string, OrderRecord> _orders = new Dictionary<string, OrderRecord>();
        private readonly List<Account> _accounts = new List<Account>();
        private readonly Dictionary<string, Account> _tokens = new Dictionary<string, Account>();
        private long _nextId = 1000;
        public readonly List<JObject> Feedback = new List<JObject>(), Notices = new List<JObject>(), Metrics = new List<JObject>();

        public Store(string json)
        {
            _seed = JsonConvert.DeserializeObject<Seed>(json, Json);
            foreach (var option in AllGroups(_seed.Modifiers.Values.SelectMany(g => g)).SelectMany(g => g.Options))
                option.Children = option.Modifiers?.Any() ?? false;
        }

        private long NextId() => ++_nextId;
        private static DateTime Now => DateTime.Now;
        private static T Copy<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, Json), Json);
        private static decimal Money(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
        private static bool Blank(string text) => string.IsNullOrWhiteSpace(text);

        private static int RemoveWhere<T>(IList<T> list, Func<T, bool> match)
        {
            var found = list.Where(match).ToList();
            found.ForEach(item => list.Remove(item));
            return found.Count;
        }

        private static IEnumerable<OptionGroup> AllGroups(IEnumerable<OptionGroup> groups) =>
            (groups ?? Enumerable.Empty<OptionGroup>()).SelectMany(g => new[] { g }.Concat(AllGroups(g.Options.SelectMany(o => o.Modifiers ?? new List<OptionGroup>()))));

        /// <summary>Groups without the nested groups of their options, which are fetched one level at a time.</summary>
        private static List<OptionGroup> Shallow(IEnumerable<OptionGroup> groups)
        {
            var copy = Copy(groups?.ToList() ?? new List<OptionGroup>());
            foreach (var option in copy.SelectMany(g => g.Options))
                option.Modifiers = null;
            return copy;
        }

        // Restaurants and menus

        public Vendor Vendor(long id) =>
            _seed.Restaurants.FirstOrDefault(v => v.Info.Id == id) ?? throw Fault.Customer("The restaurant could not be found.");

        public Brand Brand() => _seed.Brand;

        public Restaurant Restaurant(long id) => Vendor(id).Info;

        public Restaurant RestaurantBySlug(string slug) =>
            _seed.Restaurants.FirstOrDefault(v => string.Equals(v.Info.Slug, slug, StringComparison.OrdinalIgnoreCase))?.Info
            ?? throw Fault.Customer("The restaurant could not be found.");

        private static double Miles(double lat1, double lng1, double lat2, double lng2)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lng2 - lng1) / 2), 2);
            return 3958.8 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public List<Restaurant> Near(double lat, double lng, double radius, int limit) =>
            _seed.Restaurants.Select(v => { var r = Copy(v.Info); r.Distance = Math.Round(Miles(lat, lng, r.Latitude, r.Longitude), 2); return r; })
                .Where(r => r.Distance <= radius).OrderBy(r => r.Distance).Take(limit).ToList();

        /// <summary>
        /// A plain geocoder: the address is placed at the restaurant whose street, then zip, then city it names.
        /// </summary>
        public List<Restaurant> NearAddress(string address, double radius, int limit)
        {
            bool Names(string part) => !Blank(part) && (address ?? "").IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
            var place = _seed.Restaurants.Select(v => v.Info).FirstOrDefault(r => Names(r.StreetAddress))
                        ?? _seed.Restaurants.Select(v => v.Info).FirstOrDefault(r => Names(r.Zip))
                        ?? _seed.Restaurants.Select(v => v.Info).FirstOrDefault(r => Names(r.City));
            return place == null ? new List<Restaurant>() : Near(place.Latitude, place.Longitude, radius, limit);
        }

        public List<Category> Menu(long vendorId) => _seed.Menus[Vendor(vendorId).Menu];

        private Product MenuProduct(Vendor vendor, long productId) =>
            _seed.Menus[vendor.Menu].SelectMany(c => c.Products).FirstOrDefault(p => p.Id == productId);

        private List<OptionGroup> ProductGroups(long productId) =>
            _seed.Modifiers.TryGetValue(productId, out var groups) ? groups : new List<OptionGroup>();

        public List<OptionGroup> ProductModifiers(long productId, bool deep)
        {
            if (!_seed.Menus.Values.SelectMany(m => m).SelectMany(c => c.Products).Any(p => p.Id == productId))
                throw Fault.Customer("The product could not be found.");
            return deep ? ProductGroups(productId) : Shallow(ProductGroups(productId));
        }

        public List<OptionGroup> OptionModifiers(long optionId) =>
            Shallow(AllGroups(_seed.Modifiers.Values.SelectMany(g => g)).SelectMany(g => g.Options).FirstOrDefault(o => o.Id == optionId)?.Modifiers
                    ?? throw Fault.Customer("The option could not be found."));

        public List<OptionGroup> OptionGroup(long groupId) =>
            Shallow(AllGroups(_seed.Modifiers.Values.SelectMany(g => g)).Where(g => g.Id == groupId).Take(1));

        /// <summary>The disclaimers of the labels on the restaurant's menu: its products' and their options'.</summary>
        public List<MenuItemLabelDisclaimer> Disclaimers(long vendorId)
        {
            var products = Menu(vendorId).SelectMany(c => c.Products).ToList();
            var labels = products.SelectMany(p => p.MenuItemLabels ?? new List<MenuItemLabel>())
                .Concat(AllGroups(products.SelectMany(p => ProductGroups(p.Id))).SelectMany(g => g.Options).SelectMany(o => o.MenuItemLabels ?? new List<MenuItemLabel>()));
            return _seed.Disclaimers.Where(d => labels.Any(l => l.Code == d.Code)).ToList();
        }

        /// <summary>The opening range on a date, or null when closed that day.</summary>
        private static TimeRange Opening(Vendor vendor, DateTime date)
        {
            var day = date.DayOfWeek.ToString().Substring(0, 3).ToLowerInvariant();
            if (vendor.Hours == null || !vendor.Hours.TryGetValue(day, out var hours)) return null;
            var parts = hours.Split('-').Select(p => TimeSpan.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return new TimeRange { Start = date.Date + parts[0], End = date.Date + parts[1], Weekday = date.DayOfWeek };
        }

        private static bool IsOpen(Vendor vendor, DateTime time) =>
            Opening(vendor, time) is TimeRange range && time >= range.Start && time < range.End.AddMinutes(1);

        public List<RestaurantCalendar> Calendars(long vendorId, DateTime from, DateTime to)
        {
            var vendor = Vendor(vendorId);
            var ranges = new List<TimeRange>();
            for (var date = from.Date; date <= to.Date; date = date.AddDays(1))
                if (Opening(vendor, date) is TimeRange range) ranges.Add(range);
            var types = new List<string> { CalendarType.Business };
            if (vendor.Info.CanDeliver) types.Add(CalendarType.Delivery);
            if (vendor.Info.SupportsCurbside) types.Add(CalendarType.CurbsidePickup);
            return types.Select(t => new RestaurantCalendar { CalendarType = t, Ranges = ranges }).ToList();
        }

        public DeliveryAvailability DeliveryCoverage(long vendorId, JObject body)
        {
            var vendor = Vendor(vendorId);
            try
            {
                CheckAddress(vendor, body["address"]?.ToObject<DeliveryAddress>(), body.Value<string>("handoffmode"));
                var time = body.Value<string>("timewanted");
                if (body.Value<string>("timewantedmode") == TimeMode.Advance && time != null && !IsOpen(vendor, ParseTime(time)))
                    throw Fault.Customer("The restaurant does not deliver at that time.");
                return new DeliveryAvailability { CanDeliver = true };
            }
            catch (Fault fault)
            {
                return new DeliveryAvailability { CanDeliver = false, Message = fault.Message };
            }
        }

        private static void CheckAddress(Vendor vendor, DeliveryAddress address, string mode)
        {
            if (mode == DeliveryMode.Delivery && !vendor.Info.CanDeliver || mode == DeliveryMode.Dispatch && !vendor.Info.SupportsDispatch)
                throw Fault.Customer("This restaurant does not offer " + mode + ".");
            if (address == null || Blank(address.StreetAddress) || Blank(address.City) || !Regex.IsMatch(address.ZipCode ?? "", @"^\d{5}$"))
                throw Fault.Customer("The delivery address is not valid.");
            // The delivery area here is any valid-looking address whose city matches the
            // restaurant's city, ignoring case and surrounding spaces, whereas the real ordering
            // server checks the address against the restaurant's actual delivery zone.
            if (!string.Equals(address.City.Trim(), vendor.Info.City, StringComparison.OrdinalIgnoreCase))
                throw Fault.Customer("The address is outside the delivery area.");
        }

        private static DateTime ParseTime(string text) =>
            DateTime.ParseExact(text, MellaniaDateTimeConverter.Format, CultureInfo.InvariantCulture);

        // Users

        public Account User(string token) =>
            token != null && _tokens.TryGetValue(token, out var account) ? account : throw new Fault((int)ErrorCode.SessionExpired, "Your session has expired. Please sign in again.");

        private Account OptionalUser(string token) => Blank(token) ? null : User(token);

        public User UserOf(string token)
        {
            var user = Copy(User(token).User);
            user.AuthToken = token;
            return user;
        }

        private JObject SignIn(Account account, string basketId)
        {
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = account;
            if (basketId != null && _baskets.ContainsKey(basketId)) _basketOwners[basketId] = account;
            return JObject.FromObject(new { token, user = new { authtoken = token, firstname = account.User.FirstName, lastname = account.User.LastName, emailaddress = account.User.EmailAddress } });
        }

        private Account ByEmail(string email) =>
            _accounts.FirstOrDefault(a => string.Equals(a.User.EmailAddress, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        private Account NewAccount(string first, string last, string email, string password)
        {
            if (Blank(email) || !email.Contains("@")) throw Fault.Customer("Please enter a valid email address.");
            if (ByEmail(email) != null) throw Fault.Customer("An account with that email address already exists.");
            var account = new Account { Password = password, User = { FirstName = first, LastName = last, EmailAddress = email.Trim() } };
            _accounts.Add(account);
            return account;
        }

        public JObject CreateUser(JObject b)
        {
            if (Blank(b.Value<string>("password"))) throw Fault.Customer("Please enter a password.");
            return SignIn(NewAccount(b.Value<string>("firstname"), b.Value<string>("lastname"), b.Value<string>("emailaddress"), b.Value<string>("password")), null);
        }

        public JObject Authenticate(JObject b)
        {
            var account = ByEmail(b.Value<string>("login"));
            if (account == null || account.Password == null || account.Password != b.Value<string>("password"))
                throw Fault.Customer("The email address or password is not correct.");
            return SignIn(account, b.Value<string>("basketid"));
        }

        public JObject GetOrCreateSso(JObject b)
        {
            string provider = b.Value<string>("provider"), id = b.Value<string>("providertoken"), email = b.Value<string>("emailaddress");
            var account = _accounts.FirstOrDefault(a => a.Provider == provider && a.ProviderToken == id) ?? (Blank(email) ? null : ByEmail(email));
            if (account == null)
            {
                account = new Account { User = { FirstName = b.Value<string>("firstname"), LastName = b.Value<string>("lastname"), EmailAddress = email } };
                _accounts.Add(account);
            }
            account.Provider = provider;
            account.ProviderToken = id;
            return SignIn(account, b.Value<string>("basketid"));
        }

        /// <summary>The external provider's stand-in: signs a user of that provider in and returns the tokens.</summary>
        public (string Token, string External) ExternalSignIn(string provider)
        {
            var token = GetOrCreateSso(JObject.FromObject(new { provider, providertoken = provider + "-user", emailaddress = provider + "-user@example.com", firstname = "Sam", lastname = "Rivera" })).Value<string>("token");
            return (token, "ext-" + token);
        }

        public JObject ConvertGuest(JObject b)
        {
            var order = Order(b.Value<string>("orderid"));
            if (order.Account != null) throw Fault.Customer("This order already belongs to an account.");
            if (Blank(b.Value<string>("password"))) throw Fault.Customer("Please enter a password.");
            var submission = order.Submission;
            var account = NewAccount(submission.Value<string>("firstname"), submission.Value<string>("lastname"), submission.Value<string>("emailaddress"), b.Value<string>("password"));
            order.Account = account;
            account.Orders.Add(order.Status.Id);
            return SignIn(account, null);
        }

        public void SignOut(string token) { User(token); _tokens.Remove(token); }

        public User UpdateUser(string token, JObject b)
        {
            var account = User(token);
            var email = b.Value<string>("emailaddress");
            if (Blank(email) || !email.Contains("@")) throw Fault.Customer("Please enter a valid email address.");
            if (ByEmail(email) is Account other && other != account) throw Fault.Customer("An account with that email address already exists.");
            account.User.FirstName = b.Value<string>("firstname");
            account.User.LastName = b.Value<string>("lastname");
            account.User.EmailAddress = email.Trim();
            return UserOf(token);
        }

        public void ChangePassword(string token, JObject b)
        {
            var account = User(token);
            if (account.Password != b.Value<string>("currentpassword")) throw Fault.Customer("The current password is not correct.");
            if (Blank(b.Value<string>("newpassword"))) throw Fault.Customer("Please enter a new password.");
            account.Password = b.Value<string>("newpassword");
        }

        /// <summary>
        /// Only records the email address in Notices and sends nothing, whereas the real ordering
        /// server emails the account holder a way to reset the password.
        /// </summary>
        public void ForgotPassword(JObject b) => Notices.Add(JObject.FromObject(new { forgotpassword = b.Value<string>("emailaddress") }));

        public void SetContactOptions(string token, JObject b) => User(token).ContactOptions = b.ToObject<ContactOptions>();

        public void SetContactDetails(string token, JObject b) => User(token).ContactDetails = b.Value<string>("ContactDetails");

        public List<OrderStatus> RecentOrders(string token) => User(token).Orders.Select(id => Order(id).Status).Reverse().ToList();

        public List<Fave> Faves(string token) => User(token).Faves.Select(f => f.Fave).ToList();

        public Fave CreateFave(string token, JObject b)
        {
            var account = User(token);
            var basket = BasketOf(b.Value<string>("basketid"));
            if (Blank(b.Value<string>("description"))) throw Fault.Customer("Please name the favorite.");
            var fave = new Fave { Id = NextId(), Name = b.Value<string>("description"), VendorName = Vendor(basket.VendorId).Info.Name };
            account.Faves.Add((fave, Copy(basket)));
            return fave;
        }

        public void DeleteFave(string token, long id)
        {
            if (User(token).Faves.RemoveAll(f => f.Fave.Id == id) == 0) throw Fault.Customer("The favorite could not be found.");
        }

        public FaveLocation CreateFaveLocation(string token, long vendorId)
        {
            var account = User(token);
            var vendor = Vendor(vendorId);
            var location = account.FaveLocations.FirstOrDefault(f => f.VendorId == vendorId);
            if (location == null)
                account.FaveLocations.Add(location = new FaveLocation { Id = NextId(), VendorId = vendorId, VendorName = vendor.Info.Name });
            return location;
        }

        public void DeleteFaveLocation(string token, long vendorId)
        {
            if (User(token).FaveLocations.RemoveAll(f => f.VendorId == vendorId) == 0) throw Fault.Customer("The favorite location could not be found.");
        }

        public void DeleteAddress(string token, long id)
        {
            if (User(token).Addresses.RemoveAll(a => a.Id == id) == 0) throw Fault.Customer("The delivery address could not be found.");
        }

        public void DeleteBillingAccount(string token, long id)
        {
            if (User(token).Billing.RemoveAll(a => a.Account.AccountId == id) == 0) throw Fault.Customer("The billing account could not be found.");
        }

        public void NotifyOrderingAvailable(long vendorId, JObject b)
        {
            Vendor(vendorId);
            if (!(b.Value<string>("emailaddress") ?? "").Contains("@")) throw Fault.Customer("Please enter a valid email address.");
            Notices.Add(JObject.FromObject(new { vendorid = vendorId, emailaddress = b.Value<string>("emailaddress") }));
        }

        // Baskets

        public Basket BasketOf(string id) =>
            id != null && _baskets.TryGetValue(id, out var basket) ? basket : throw Fault.Customer("The basket could not be found.");

        private Basket NewBasket(Vendor vendor, Account owner, string mode)
        {
            if (!vendor.Info.SupportsOnlineOrdering) throw Fault.Customer("This restaurant does not take online orders.");
            // The lead time is fixed at 15 minutes for every basket, so the earliest ready time
            // from Totals is always the current minute plus 15, whereas the real ordering server
            // estimates lead time from the restaurant and its load.
            var basket = new Basket
            {
                Id = Guid.NewGuid().ToString("N"), VendorId = vendor.Info.Id, Mode = mode ?? OrderMode.OrderAhead,
                Products = new List<BasketProduct>(), DeliveryMode = DeliveryMode.Pickup, TimeMode = TimeMode.ASAP,
                VendorOnline = vendor.Info.IsAvailable, LeadTimeEstimateMinutes = 15, AllowsTip = vendor.Info.SupportsTip,
                SuggestedTipPercentage = vendor.Info.SuggestedTipPercentage, IsUpsellEnabled = vendor.Upsell.Any(),
                CustomFields = Copy(vendor.CustomFields), AppliedRewards = new List<LoyaltyReward>(),
                ValidationMessages = new List<ValidationMessage>(), Fees = Copy(vendor.Fees)
            };
            _baskets[basket.Id] = basket;
            if (owner != null) _basketOwners[basket.Id] = owner;
            return Totals(basket);
        }

        private Basket Totals(Basket basket)
        {
            var vendor = Vendor(basket.VendorId);
            foreach (var p in basket.Products)
                p.TotalCost = Money((p.BaseCost + p.Choices.Sum(c => c.Cost * c.Quantity)) * p.Quantity);
            basket.SubTotal = basket.Products.Sum(p => p.TotalCost);
            var coupon = _seed.Coupons.FirstOrDefault(c => basket.Coupon != null && c.Value<string>("couponcode") == basket.Coupon.CouponCode);
            basket.CouponDiscount = Math.Min(coupon?.Value<decimal>("amount") ?? 0, basket.SubTotal);
            basket.Discount = Math.Min(basket.AppliedRewards.Sum(r => r.Value ?? 0), basket.SubTotal - basket.CouponDiscount);
            basket.CustomerHandoffCharge = basket.DeliveryMode == DeliveryMode.Delivery || basket.DeliveryMode == DeliveryMode.Dispatch ? vendor.Info.DeliveryFee : 0;
            var taxable = basket.SubTotal - basket.CouponDiscount - basket.Discount;
            // One tax rate from the seed applies to the subtotal after coupon and reward
            // discounts, giving a single "Sales Tax" line; for example 20.00 taxable at 0.0825
            // gives 1.65. The real ordering server works out taxes per restaurant and can return
            // several lines.
            basket.SalesTax = Money(taxable * _seed.TaxRate);
            basket.Taxes = new List<TaxResult> { new TaxResult { Label = "Sales Tax", Tax = basket.SalesTax } };
            basket.SuggestedTipAmount = Money(basket.SubTotal * basket.SuggestedTipPercentage / 100);
            basket.Total = taxable + basket.SalesTax + basket.Tip + basket.CustomerHandoffCharge + basket.Fees.Sum(f => f.Amount);
            var now = Now;
            basket.EarliestReadyTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(basket.LeadTimeEstimateMinutes);
            return basket;
        }

        public Basket CreateBasket(JObject b) =>
            NewBasket(Vendor(b.Value<long>("vendorid")), OptionalUser(b.Value<string>("authtoken")), b.Value<string>("mode"));

        /// <summary>A new basket with the products of an earlier one that the restaurant still sells.</summary>
        private Basket Refill(Basket source, Vendor vendor, Account owner, bool ignoreUnavailable, List<string> left)
        {
            var basket = NewBasket(vendor, owner, source.Mode);
            foreach (var product in source.Products)
            {
                if (MenuProduct(vendor, product.ProductId) != null) { var copy = Copy(product); copy.Id = NextId(); basket.Products.Add(copy); }
                else left.Add(product.Name);
            }
            if (left.Any() && !ignoreUnavailable)
                basket.ValidationMessages.Add(new ValidationMessage { Category = ValidationCategory.Warning, Message = "Some items are no longer available: " + string.Join(", ", left) });
            if (source.Coupon != null && vendor.Info.SupportsCoupons) basket.Coupon = source.Coupon;
            return Totals(basket);
        }

        public Basket CreateFromOrder(JObject b)
        {
            var order = Order(b.Value<string>("id"));
            var account = User(b.Value<string>("authtoken"));
            if (order.Account != account) throw Fault.Customer("The order could not be found.");
            return Refill(order.Basket, Vendor(order.Basket.VendorId), account, b.Value<bool>("ignoreunavailableproducts"), new List<string>());
        }

        public Basket CreateFromFave(JObject b)
        {
            var account = User(b.Value<string>("authtoken"));
            var fave = account.Faves.FirstOrDefault(f => f.Fave.Id == b.Value<long>("faveid"));
            if (fave.Basket == null) throw Fault.Customer("The favorite could not be found.");
            return Refill(fave.Basket, Vendor(fave.Basket.VendorId), account, b.Value<bool>("ignoreunavailableproducts"), new List<string>());
        }

        public BasketTransferResult Transfer(string id, JObject b)
        {
            var basket = BasketOf(id);
            var vendor = Vendor(b.Value<long>("vendorid"));
            if (!vendor.Info.SupportsBasketTransfers) throw Fault.Customer("This restaurant does not take transferred baskets.");
            var left = new List<string>();
            _basketOwners.TryGetValue(id, out var owner);
            var moved = Refill(basket, vendor, owner, true, left);
            moved.TimeMode = basket.TimeMode;
            moved.TimeWanted = basket.TimeWanted;
            _baskets.Remove(id);
            return new BasketTransferResult { Basket = Totals(moved), ItemsNotTransferred = left };
        }

        /// <summary>
        /// Checks the chosen options against the groups, collecting the choices (nested ones indented) and
        /// the reasons a selection is refused.
        /// </summary>
        private void Choose(IEnumerable<OptionGroup> groups, IDictionary<long, JObject> chosen, int indent, List<BasketChoice> choices, List<string> errors)
        {
            foreach (var group in groups ?? Enumerable.Empty<OptionGroup>())
            {
                var picked = group.Options.Where(o => chosen.ContainsKey(o.Id)).ToList();
                var quantities = picked.Select(o => group.SupportsChoiceQuantities ? Math.Max(chosen[o.Id].Value<int>("quantity"), 1) : 1).ToList();
                if (group.Mandatory && !picked.Any()) errors.Add("Please choose " + group.Description + ".");
                if (group.MaxSelects is int max && picked.Count > max) errors.Add($"Please choose at most {max} for {group.Description}.");
                if (group.MinSelects is int min && picked.Any() && picked.Count < min) errors.Add($"Please choose at least {min} for {group.Description}.");
                if (group.MaxAggregateQuantity is int maxTotal && quantities.Sum() > maxTotal) errors.Add($"Please choose at most {maxTotal} in total for {group.Description}.");
                if (group.MaxChoiceQuantity is int maxEach && quantities.Any(q => q > maxEach)) errors.Add($"Please choose at most {maxEach} of each for {group.Description}.");
                for (var i = 0; i < picked.Count; i++)
                {
                    var option = picked[i];
                    choices.Add(new BasketChoice
                    {
                        Id = NextId(), OptionId = option.Id, Name = option.Name, Cost = option.Cost, Quantity = quantities[i], Indent = indent,
                        CustomFields = chosen[option.Id]["customfields"]?.ToObject<List<BasketChoiceCustomField>>()
                    });
                    Choose(option.Modifiers, chosen, indent + 1, choices, errors);
                }
            }
        }

        private BasketProductBatch Batch(string id, JObject body, long? replacing)
        {
            var basket = BasketOf(id);
            var vendor = Vendor(basket.VendorId);
            var errors = new List<BasketProductBatchError>();
            var added = new List<BasketProduct>();
            foreach (var line in body["products"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var productId = line.Value<long>("productid");
                var product = MenuProduct(vendor, productId);
                void Refuse(string message) => errors.Add(new BasketProductBatchError { ProductId = productId, Message = message });
                if (product == null) { Refuse("This product is not available at this restaurant."); continue; }
                var quantity = line.Value<int>("quantity");
                if (quantity < 1 || product.MaximumQuantity is int max && quantity > max) Refuse("The quantity of " + product.Name + " is not allowed.");
                var instructions = line.Value<string>("specialinstructions");
                if (!Blank(instructions) && vendor.Info.SpecialInstructionsMaxLength > 0 && instructions.Length > vendor.Info.SpecialInstructionsMaxLength)
                    Refuse("The special instructions are too long.");
                var chosen = (line["choices"]?.Children<JObject>() ?? Enumerable.Empty<JObject>()).ToDictionary(c => c.Value<long>("choiceid"));
                var choices = new List<BasketChoice>();
                var reasons = new List<string>();
                Choose(ProductGroups(productId), chosen, 0, choices, reasons);
                reasons.AddRange(chosen.Keys.Except(choices.Select(c => c.OptionId)).Select(o => $"The option {o} is not available for {product.Name}."));
                reasons.ForEach(Refuse);
                added.Add(new BasketProduct
                {
                    Id = replacing ?? NextId(), ProductId = productId, Name = product.Name, Quantity = quantity, BaseCost = product.Cost,
                    Choices = choices, SpecialInstructions = instructions, Recipient = line.Value<string>("recipient")
                });
            }
            if (errors.Any()) return new BasketProductBatch { Basket = Totals(basket), Errors = errors };
            if (replacing != null)
            {
                var index = basket.Products.IndexOf(basket.Products.FirstOrDefault(p => p.Id == replacing));
                if (index < 0) throw Fault.Customer("The product is no longer in the basket.");
                basket.Products.RemoveAt(index);
                basket.Products.Insert(index, added.Single());
            }
            else foreach (var product in added) basket.Products.Add(product);
            return new BasketProductBatch { Basket = Totals(basket), Errors = errors };
        }

        public BasketProductBatch AddProducts(string id, JObject body) => Batch(id, body, null);

        public BasketProductBatch UpdateProduct(string id, long basketProductId, JObject body) => Batch(id, body, basketProductId);

        public Basket RemoveProduct(string id, long basketProductId)
        {
            var basket = BasketOf(id);
            if (RemoveWhere(basket.Products, p => p.Id == basketProductId) == 0) throw Fault.Customer("The product is no longer in the basket.");
            return Totals(basket);
        }

        public Basket AddByReference(string id, JObject b)
        {
            var basket = BasketOf(id);
            var code = b.Value<string>("extref");
            var product = _seed.Menus[Vendor(basket.VendorId).Menu].SelectMany(c => c.Products)
                .FirstOrDefault(p => p.Metadata?.Any(m => m.Key == "extref" && m.Value == code) ?? false);
            if (product == null) throw Fault.Customer("No product has that code.");
            basket.Products.Add(new BasketProduct { Id = NextId(), ProductId = product.Id, Name = product.Name, Quantity = 1, BaseCost = product.Cost, Choices = new List<BasketChoice>() });
            return Totals(basket);
        }

        public Basket SetTip(string id, JObject b)
        {
            var basket = BasketOf(id);
            var amount = b.Value<decimal>("amount");
            if (!basket.AllowsTip) throw Fault.Customer("This restaurant does not take tips.");
            if (amount < 0) throw Fault.Customer("The tip cannot be negative.");
            basket.Tip = Money(amount);
            return Totals(basket);
        }

        public Basket ApplyCoupon(string id, JObject b)
        {
            var basket = BasketOf(id);
            var code = b.Value<string>("couponcode")?.Trim();
            var coupon = _seed.Coupons.FirstOrDefault(c => string.Equals(c.Value<string>("couponcode"), code, StringComparison.OrdinalIgnoreCase));
            if (!Vendor(basket.VendorId).Info.SupportsCoupons) throw Fault.Customer("This restaurant does not take coupons.");
            if (coupon == null) throw Fault.Customer("The coupon code is not valid.");
            basket.Coupon = new Coupon { CouponCode = coupon.Value<string>("couponcode"), Description = coupon.Value<string>("description") };
            return Totals(basket);
        }

        public Basket RemoveCoupon(string id)
        {
            var basket = BasketOf(id);
            basket.Coupon = null;
            return Totals(basket);
        }

        public Basket SetTimeWanted(string id, JObject b)
        {
            var basket = BasketOf(id);
            var vendor = Vendor(basket.VendorId);
            var time = ParseTime(b.Value<string>("timewanted"));
            if (time < Now || time > Now.Date.AddDays(vendor.Info.AdvanceOrderDays + 1) || !IsOpen(vendor, time))
                throw Fault.Customer("The restaurant is not open at the time you chose.");
            basket.TimeMode = TimeMode.Advance;
            basket.TimeWanted = time;
            return Totals(basket);
        }

        public Basket SetTimeMode(string id, string mode)
        {
            var basket = BasketOf(id);
            basket.TimeMode = mode;
            basket.TimeWanted = null;
            return Totals(basket);
        }

        public Basket SetDeliveryMode(string id, JObject b)
        {
            var basket = BasketOf(id);
            var info = Vendor(basket.VendorId).Info;
            var mode = b.Value<string>("deliverymode");
            var supported = mode == DeliveryMode.Pickup ? info.CanPickup : mode == DeliveryMode.Curbside ? info.SupportsCurbside
                : mode == DeliveryMode.DriveThru ? info.SupportsDriveThru : mode == DeliveryMode.DineIn && info.SupportsDineIn;
            if (!supported) throw Fault.Customer("This restaurant does not offer " + mode + ".");
            basket.DeliveryMode = mode;
            basket.DeliveryAddress = null;
            return Totals(basket);
        }

        /// <summary>Sets a new (body) or saved (addressId) address; a signed-in owner keeps new ones.</summary>
        public Basket SetAddress(string id, string mode, JObject body, long? addressId)
        {
            var basket = BasketOf(id);
            _basketOwners.TryGetValue(id, out var owner);
            var address = addressId == null ? body.ToObject<DeliveryAddress>()
                : owner?.Addresses.FirstOrDefault(a => a.Id == addressId) ?? throw Fault.Customer("The delivery address could not be found.");
            CheckAddress(Vendor(basket.VendorId), address, mode);
            if (addressId == null)
            {
                var saved = owner?.Addresses.FirstOrDefault(a => a.StreetAddress == address.StreetAddress && a.ZipCode == address.ZipCode && a.Building == address.Building);
                address.Id = saved?.Id ?? NextId();
                if (saved == null) owner?.Addresses.Add(address);
            }
            basket.DeliveryMode = mode;
            basket.DeliveryAddress = Copy(address);
            return Totals(basket);
        }

        public Basket SetCustomField(string id, JObject b)
        {
            var basket = BasketOf(id);
            var field = basket.CustomFields.FirstOrDefault(f => f.Id == b.Value<long>("id")) ?? throw Fault.Customer("The field could not be found.");
            var value = b.Value<string>("value");
            if (!Blank(field.ValidationRegex) && !Regex.IsMatch(value ?? "", field.ValidationRegex)) throw Fault.Customer("Please check " + field.Label + ".");
            field.Value = value;
            return Totals(basket);
        }

        public Basket RemoveCustomField(string id, long fieldId)
        {
            var basket = BasketOf(id);
            var field = basket.CustomFields.FirstOrDefault(f => f.Id == fieldId) ?? throw Fault.Customer("The field could not be found.");
            field.Value = null;
            return Totals(basket);
        }

        private static bool Applies(CustomField field, DeliveryMode mode) =>
            field.Scope is null || field.Scope == CustomFieldScope.AllOrders
            || field.Scope == CustomFieldScope.DeliveryOrdersOnly && (mode == DeliveryMode.Delivery || mode == DeliveryMode.Dispatch)
            || field.Scope == CustomFieldScope.CurbsidePickupOrdersOnly && mode == DeliveryMode.Curbside
            || field.Scope == CustomFieldScope.DriveThruOnly && mode == DeliveryMode.DriveThru
            || field.Scope == CustomFieldScope.DineInOrdersOnly && mode == DeliveryMode.DineIn;

        private void Check(Basket basket)
        {
            var vendor = Vendor(basket.VendorId);
            if (!basket.Products.Any()) throw Fault.Customer("The basket is empty.");
            if (basket.TimeMode == TimeMode.Advance && (basket.TimeWanted < Now || !IsOpen(vendor, basket.TimeWanted.Value)))
                throw Fault.Customer("The restaurant is not open at the time you chose.");
            if (basket.TimeMode == TimeMode.ASAP && !IsOpen(vendor, Now))
                throw Fault.Customer("The restaurant is closed now; please choose a later time.");
            var delivered = basket.DeliveryMode == DeliveryMode.Delivery || basket.DeliveryMode == DeliveryMode.Dispatch;
            if (delivered && basket.DeliveryAddress == null) throw Fault.Customer("Please enter a delivery address.");
            if (delivered && basket.SubTotal < vendor.Info.MinimumDeliveryOrder)
                throw Fault.Customer($"The minimum delivery order is {vendor.Info.MinimumDeliveryOrder:C}.");
        }

        public BasketValidation Validate(string id, bool upsell)
        {
            var basket = Totals(BasketOf(id));
            Check(basket);
            var items = Vendor(basket.VendorId).Upsell.Where(p => basket.Products.All(bp => bp.ProductId != p))
                .Select(p => MenuProduct(Vendor(basket.VendorId), p)).Where(p => p != null)
                .Select(p => new UpsellItem { Id = p.Id, Name = p.Name, Cost = p.Cost, ShortDescription = p.Description, MinQuantity = 1, MaxQuantity = 10 }).ToList();
            return new BasketValidation
            {
                BasketId = id, SubTotal = basket.SubTotal, Tax = basket.SalesTax,
                UpsellGroups = upsell && items.Any() ? new List<UpsellGroup> { new UpsellGroup { Title = "Would you like to add", Items = items } } : new List<UpsellGroup>()
            };
        }

        public Basket AddUpsell(string id, JObject b)
        {
            var basket = BasketOf(id);
            var vendor = Vendor(basket.VendorId);
            foreach (var item in b["items"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var product = vendor.Upsell.Contains(item.Value<long>("id")) ? MenuProduct(vendor, item.Value<long>("id")) : null;
                if (product == null || item.Value<int>("quantity") < 1) throw Fault.Customer("The suggested item is not available.");
                basket.Products.Add(new BasketProduct { Id = NextId(), ProductId = product.Id, Name = product.Name, Quantity = item.Value<int>("quantity"), BaseCost = product.Cost, Choices = new List<BasketChoice>() });
            }
            basket.WasUpsold = true;
            return Totals(basket);
        }

        // Loyalty

        private List<LoyaltyReward> Rewards(LoyaltyMembership membership) =>
            _seed.Rewards.Select(r => { var copy = Copy(r); copy.MembershipId = membership.Id; copy.AvailableOnline = true; return copy; }).ToList();

        private List<LoyaltyScheme> Schemes(Vendor vendor, Account account)
        {
            if (!vendor.Info.SupportsLoyalty) return new List<LoyaltyScheme>();
            var scheme = Copy(_seed.Loyalty);
            if (account?.Membership != null)
            {
                var points = account.Orders.Select(Order).Where(o => o.Status.Status != OrderState.Canceled).Sum(o => Math.Floor(o.Status.SubTotal));
                account.Membership.Balance = new LoyaltyBalance { Quantity = points, Unit = "points", Label = $"{points} points" };
                scheme.Membership = Copy(account.Membership);
            }
            return new List<LoyaltyScheme> { scheme };
        }

        public List<LoyaltyScheme> LoyaltySchemes(string id, string token) => Schemes(Vendor(BasketOf(id).VendorId), OptionalUser(token));

        public List<LoyaltyScheme> JoinLoyalty(string id, JObject b)
        {
            var vendor = Vendor(BasketOf(id).VendorId);
            var account = User(b.Value<string>("authtoken"));
            if (!vendor.Info.SupportsLoyalty || b.Value<long>("schemeid") != _seed.Loyalty.Id) throw Fault.Customer("The loyalty program could not be found.");
            if (Blank(b.Value<string>("membershipnumber"))) throw Fault.Customer("Please enter your membership number.");
            account.Membership = account.Membership ?? new LoyaltyMembership { Id = NextId(), Description = _seed.Loyalty.Name };
            account.Membership.MembershipNumber = b.Value<string>("membershipnumber");
            return Schemes(vendor, account);
        }

        private LoyaltyMembership Membership(string token, long membershipId) =>
            User(token).Membership is LoyaltyMembership m && m.Id == membershipId ? m : throw Fault.Customer("The loyalty membership could not be found.");

        public List<LoyaltyReward> QualifyingRewards(string id, string token, long membershipId)
        {
            var basket = BasketOf(id);
            return Rewards(Membership(token, membershipId)).Select(r => { r.RewardId = basket.AppliedRewards.FirstOrDefault(a => a.Reference == r.Reference)?.RewardId; r.Applied = r.RewardId != null; return r; }).ToList();
        }

        public List<LoyaltyReward> AppliedRewards(string id) => BasketOf(id).AppliedRewards.ToList();

        public Basket ApplyRewards(string id, JObject b)
        {
            var basket = BasketOf(id);
            foreach (var reference in b["references"]?.Values<string>() ?? Enumerable.Empty<string>())
            {
                var reward = _seed.Rewards.FirstOrDefault(r => r.Reference == reference) ?? throw Fault.Customer("The reward could not be found.");
                if (basket.AppliedRewards.Any(r => r.Reference == reference)) continue;
                var applied = Copy(reward);
                applied.Applied = true;
                applied.RewardId = NextId();
                applied.MembershipId = b.Value<long>("membershipid");
                basket.AppliedRewards.Add(applied);
            }
            return Totals(basket);
        }

        public Basket UnApplyReward(string id, long rewardId)
        {
            var basket = BasketOf(id);
            if (RemoveWhere(basket.AppliedRewards, r => r.RewardId == rewardId) == 0) throw Fault.Customer("The reward is not applied to the basket.");
            return Totals(basket);
        }

        public IList<LoyaltyReward> Offers(long vendorId, string token)
        {
            var account = User(token);
            return Vendor(vendorId).Info.SupportsLoyalty && account.Membership != null ? Rewards(account.Membership) : new List<LoyaltyReward>();
        }

        // Billing

        private JObject GiftCard(string number) => _seed.GiftCards.FirstOrDefault(c => c.Value<string>("number") == number?.Replace(" ", ""));

        public List<BillingScheme> BillingSchemes(string id)
        {
            BasketOf(id);
            _basketOwners.TryGetValue(id, out var owner);
            return _seed.BillingSchemes.Select(s =>
            {
                var scheme = Copy(s);
                scheme.Accounts = owner?.Billing.Where(a => a.SchemeId == s.Id).Select(a => a.Account).ToList() ?? new List<BillingAccount>();
                return scheme;
            }).ToList();
        }

        public BillingBalance Balance(string id, JObject b)
        {
            BasketOf(id);
            var card = GiftCard(b.Value<string>("number"));
            if (card == null) return new BillingBalance { Success = false, Message = "The card could not be found." };
            if (card.Value<string>("pin") is string pin && pin != b.Value<string>("pin")) return new BillingBalance { Success = false, Message = "The pin is not correct." };
            return new BillingBalance { Success = true, Balance = card.Value<decimal>("balance") };
        }

        public JObject PinRequired(JObject b) => JObject.FromObject(new { pinrequired = GiftCard(b.Value<string>("number"))?.Value<string>("pin") != null });

        private static bool Luhn(string number)
        {
            if (!Regex.IsMatch(number ?? "", @"^\d{12,19}$")) return false;
            var sum = number.Reverse().Select((c, i) => (c - '0') * (i % 2 == 1 ? 2 : 1)).Sum(d => d > 9 ? d - 9 : d);
            return sum % 10 == 0;
        }

        private static string CardType(string number) =>
            number.StartsWith("4") ? "Visa" : number.StartsWith("5") ? "Mastercard" : number.StartsWith("3") ? "Amex" : "Card";

        // Orders

        public OrderRecord Order(string id)
        {
            if (id == null || !_orders.TryGetValue(id, out var order)) throw Fault.Customer("The order could not be found.");
            var status = order.Status;
            // An in-progress order becomes Completed in this stub once its ready time has passed
            // on the clock, whereas the real ordering server takes the order's state from the
            // restaurant.
            if (status.Status == OrderState.InProgress && status.ReadyTime <= Now) status.Status = OrderState.Completed;
            status.IsEditable = status.Status == OrderState.InProgress || status.Status == OrderState.PendingManualFire;
            return order;
        }

        public OrderStatus Submit(string id, JObject submission)
        {
            var basket = Totals(BasketOf(id));
            var vendor = Vendor(basket.VendorId);
            Check(basket);
            // Required fields are asked for after validation (BasketCustomFieldsViewModel), so only the order needs them.
            if (basket.CustomFields.FirstOrDefault(f => f.IsRequired && Blank(f.Value) && Applies(f, basket.DeliveryMode)) is CustomField missing)
                throw Fault.Customer("Please fill in " + missing.Label + ".");
            Account account = null;
            if (submission.Value<string>("usertype") == "user") account = User(submission.Value<string>("authtoken"));
            else if (!vendor.Info.SupportsGuestOrdering) throw Fault.Customer("Please sign in to order from this location.");
            else if (Blank(submission.Value<string>("firstname")) || Blank(submission.Value<string>("lastname")) || !(submission.Value<string>("emailaddress") ?? "").Contains("@"))
                throw Fault.Customer("Please enter your first name, last name and email address.");
            if (vendor.Info.RequiresPhoneNumber && Blank(submission.Value<string>("contactnumber")))
                throw Fault.Customer("Please enter a phone number.");
            var payments = submission["billingaccounts"]?.Children<JObject>().ToList() ?? new List<JObject>();
            if (!payments.Any()) throw Fault.Customer("Please choose a payment method.");
            // Each line's amount includes its tip portion (OrderSubmissionBuilder), so together they pay the total.
            if (payments.Sum(pay => pay.Value<decimal>("amount")) != basket.Total) throw Fault.Customer("The payments do not add up to the order's total.");
            var saves = new List<Action>();
            foreach (var pay in payments)
            {
                var amount = pay.Value<decimal>("amount");
                switch (pay.Value<string>("billingmethod"))
                {
                    case "creditcard":
                        var number = pay.Value<string>("cardnumber")?.Replace(" ", "");
                        if (Blank(number) || Blank(pay.Value<string>("cvv")) || pay.Value<int>("expiryyear") == 0) throw new Fault((int)ErrorCode.CreditCardMissingFields, "Please fill in all of the card's details.");
                        if (!Luhn(number)) throw new Fault((int)ErrorCode.CreditCardValidationFailed, "The card number is not valid.");
                        if (!Regex.IsMatch(pay.Value<string>("cvv"), @"^\d{3,4}$")) throw new Fault((int)ErrorCode.CreditCardInvalidCvv, "The card's security code is not valid.");
                        if (new DateTime(pay.Value<int>("expiryyear"), Math.Clamp(pay.Value<int>("expirymonth"), 1, 12), 1).AddMonths(1) <= Now)
                            throw new Fault((int)ErrorCode.CreditCardValidationFailed, "The card has expired.");
                        if (Blank(pay.Value<string>("zip"))) throw new Fault((int)ErrorCode.CreditCardInvalidZip, "The billing zip code is not valid.");
                        if (pay.Value<bool>("saveonfile") && account != null)
                            saves.Add(() => account.Billing.Add((_seed.BillingSchemes.First(x => x.Type == BillingSchemeType.CreditCard).Id, new BillingAccount
                            {
                                AccountId = NextId(), AccountType = "creditcard", CardType = CardType(number), CardSuffix = number.Substring(number.Length - 4),
                                Description = CardType(number) + " x" + number.Substring(number.Length - 4),
                                Expiration = $"{pay.Value<int>("expirymonth"):00}/{pay.Value<int>("expiryyear")}"
                            }, number)));
                        break;
                    case "billingaccount":
                        var saved = account?.Billing.FirstOrDefault(a => a.Account.AccountId == pay.Value<long>("billingaccountid"));
                        if (saved?.Account == null) throw Fault.Customer("The billing account could not be found.");
                        if (saved.Value.Account.Balance != null)
                        {
                            var savedCard = GiftCard(saved.Value.Number);
                            if (savedCard.Value<decimal>("balance") < amount) throw Fault.Customer("The gift card balance is too low.");
                            saves.Add(() => { savedCard["balance"] = savedCard.Value<decimal>("balance") - amount; saved.Value.Account.Balance.Balance = savedCard.Value<decimal>("balance"); });
                        }
                        break;
                    case "storedvalue":
                        var fields = pay["billingfields"]?.Children<JObject>().ToDictionary(f => f.Value<string>("name"), f => f.Value<string>("value")) ?? new Dictionary<string, string>();
                        fields.TryGetValue("number", out var cardNumber);
                        fields.TryGetValue("pin", out var cardPin);
                        var card = GiftCard(cardNumber);
                        if (card == null || card.Value<string>("pin") is string pin && pin != cardPin) throw Fault.Customer("The gift card or its pin is not correct.");
                        if (card.Value<decimal>("balance") < amount) throw Fault.Customer("The gift card balance is too low.");
                        saves.Add(() => card["balance"] = card.Value<decimal>("balance") - amount);
                        if (pay.Value<bool>("saveonfile") && account != null)
                            saves.Add(() => account.Billing.Add((pay.Value<long>("billingschemeid"), new BillingAccount
                            {
                                AccountId = NextId(), AccountType = "giftcard", CardSuffix = cardNumber.Substring(cardNumber.Length - 4), Description = "Gift card x" + cardNumber.Substring(cardNumber.Length - 4),
                                Balance = new BillingBalance { Success = true, Balance = card.Value<decimal>("balance") }
                            }, cardNumber)));
                        break;
                    case "levelup":
                        if (Blank(pay.Value<string>("leveluptoken"))) throw Fault.Customer("Please sign in to pay with this account.");
                        break;
                    case "cash":
                        break;
                    default:
                        throw Fault.Customer("The payment method is not accepted.");
                }
            }
            saves.ForEach(save => save());
            var ready = basket.TimeWanted ?? basket.EarliestReadyTime;
            var order = new OrderStatus
            {
                Id = Guid.NewGuid().ToString("N"), OloId = NextId().ToString(), OrderReference = submission.Value<string>("orderref"),
                Status = basket.TimeMode == TimeMode.ManualFire ? OrderState.PendingManualFire : OrderState.InProgress,
                SubTotal = basket.SubTotal, Total = basket.Total, TimePlaced = Now, ReadyTime = ready, TimeMode = basket.TimeMode,
                VendorName = vendor.Info.Name, VendorId = vendor.Info.Id, DeliveryMode = basket.DeliveryMode, Mode = basket.Mode,
                DeliveryAddress = basket.DeliveryAddress, CustomFields = basket.CustomFields, Taxes = basket.Taxes, Fees = basket.Fees,
                CustomerHandoffCharge = basket.CustomerHandoffCharge, HasOloPass = vendor.Info.HasOloPass,
                ArrivalStatus = basket.DeliveryMode == DeliveryMode.Curbside ? ArrivalStatus.OrderPlaced : null,
                Products = basket.Products.Select(p => new OrderStatusProduct
                {
                    Name = p.Name, Quantity = p.Quantity, TotalCost = p.TotalCost, SpecialInstructions = p.SpecialInstructions,
                    Choices = p.Choices.Select(c => new OrderStatusProductChoice { Name = c.Name, Quantity = c.Quantity }).ToList()
                }).ToList()
            };
            _orders[order.Id] = new OrderRecord { Status = order, Basket = Copy(basket), Account = account, Submission = submission };
            account?.Orders.Add(order.Id);
            _baskets.Remove(id);
            return Order(order.Id).Status;
        }

        public OrderStatus Cancel(string id)
        {
            var order = Order(id);
            if (!order.Status.IsEditable) throw Fault.Customer("The order can no longer be cancelled.");
            order.Status.Status = OrderState.Canceled;
            return Order(id).Status;
        }

        public Basket EditOrder(string id)
        {
            var order = Order(id);
            if (!order.Status.IsEditable) throw Fault.Customer("The order can no longer be changed.");
            order.Status.Status = OrderState.Canceled;
            var basket = Copy(order.Basket);
            basket.Id = Guid.NewGuid().ToString("N");
            _baskets[basket.Id] = basket;
            if (order.Account != null) _basketOwners[basket.Id] = order.Account;
            return Totals(basket);
        }

        public ManualFireResult ManualFire(string id, JObject b)
        {
            var order = Order(id);
            var status = order.Status;
            if (status.Status != OrderState.PendingManualFire)
                return new ManualFireResult { Success = false, Status = status.Status == OrderState.Canceled ? ManualFireStatus.Cancelled : ManualFireStatus.AlreadyFired, Order = status };
            var mode = b.Value<string>("deliverymode");
            if (!Blank(mode) && status.DeliveryMode != mode && !Vendor(status.VendorId).Info.AllowHandoffChoiceAtManualFire)
                throw Fault.Customer("The handoff mode cannot be changed for this order.");
            if (!Blank(mode)) status.DeliveryMode = mode;
            foreach (var field in b["customfields"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                if (status.CustomFields?.FirstOrDefault(f => f.Id == field.Value<long>("id")) is CustomField custom) custom.Value = field.Value<string>("value");
            status.Status = OrderState.InProgress;
            // A fired order is always set ready 15 minutes from now in this stub, whereas the real
            // ordering server takes the ready time from the restaurant.
            status.ReadyTime = Now.AddMinutes(15);
            return new ManualFireResult { Success = true, Status = ManualFireStatus.Fired, Order = Order(id).Status };
        }

        public OrderStatus Arrived(string id, JObject b)
        {
            var order = Order(id);
            if (order.Status.DeliveryMode != DeliveryMode.Curbside || order.Status.Status == OrderState.Canceled)
                throw Fault.Customer("This order is not waiting for a curbside pickup.");
            order.Status.ArrivalStatus = ArrivalStatus.Arrived;
            Notices.Add(JObject.FromObject(new { arrived = id, message = b.Value<string>("message") }));
            return order.Status;
        }

        public DeliveryStatus Deliveries(string id)
        {
            var status = Order(id).Status;
            if (status.DeliveryMode != DeliveryMode.Delivery && status.DeliveryMode != DeliveryMode.Dispatch)
                return new DeliveryStatus { Deliveries = new List<Delivery>() };
            var state = status.Status == OrderState.Canceled ? DeliveryState.Canceled
                : Now < status.TimePlaced?.AddMinutes(5) ? DeliveryState.Pending : Now < status.ReadyTime ? DeliveryState.DeliveryInProgress : DeliveryState.Delivered;
            // The delivery has a fixed driver name, phone number and service, and its state comes
            // only from the clock: Pending for the first 5 minutes after placing, then in progress
            // until the ready time, then Delivered. The real ordering server reports the delivery
            // service's actual tracking instead.
            return new DeliveryStatus { Deliveries = new List<Delivery> { new Delivery { Id = id + "-1", Status = state, DriverName = "Sam", DriverPhoneNumber = "5550100", DeliveryService = "Mellania Delivery" } } };
        }
    }
}
