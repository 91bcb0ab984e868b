/*
 * Turns each ordering operation into one REST call: the method builds an absolute url with Url,
 * usually through Basket or UserPath, and puts its arguments into an anonymous body object or
 * query values. It sends the request with the shared IRestClient and hands the task to Process,
 * sometimes with a function that reshapes the payload. Wrapper payloads are unwrapped with ListOf,
 * so a missing list comes back empty rather than null. Menu, disclaimer and option-group results
 * get their image urls filled from the payload's ImagePath. The two submission builders only
 * receive a function that posts later.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MibeRex.Converters;
using MibeRex.Entities;
using MibeRex.Extensions;
using MibeRex.Network;
using MibeRex.Responses.Payloads;

namespace MibeRex
{
    /// <summary>
    /// The ordering API over JsonRestClient. Every method sends its request before it returns, with
    /// no await in between, so the outermost MibeRex frame seen by the HTTP handler is the
    /// OloClient method itself (the metrics tag calls by it).
    /// </summary>
    public class OloClient : IOloClient
    {
        /// <summary>
        /// Base address with any trailing slash removed; every path appended to it here begins with
        /// "/", so the two never double or lose the separator.
        /// </summary>
        private readonly string _baseUrl;
        /// <summary>
        /// The one client that every operation of this instance sends through.
        /// </summary>
        private readonly IRestClient _rest;

        /// <param name="baseUrl">The API's base address, such as http://127.0.0.1:5000/</param>
        public OloClient(string baseUrl, string applicationName, string version, string deviceId,
            Func<HttpClient> httpClientFactory = null, ICircuitBreaker circuitBreaker = null)
        {
            _baseUrl = baseUrl.TrimEnd('/');
            // The optional factory and circuit breaker are passed on unchanged, null included.
            _rest = new JsonRestClient(applicationName, version, deviceId, httpClientFactory, circuitBreaker);
        }

        /// <summary>
        /// The absolute url of a path, with the query values that are not null, escaped.
        /// </summary>
        private string Url(string path, params (string Name, object Value)[] query)
        {
            // Values that are null are dropped, so an optional argument such as a null basketId
            // leaves its parameter out instead of sending it empty. Only values are escaped, not
            // names. For example ("address", "1 Main St"), ("radius", 5), ("limit", null) gives
            // "address=1%20Main%20St&radius=5".
            var parameters = query.Where(p => p.Value != null)
                .Select(p => p.Name + "=" + Uri.EscapeDataString(Text(p.Value)));
            var queryString = string.Join("&", parameters);
            // With no query values left, no "?" is added.
            return _baseUrl + path + (queryString.Length > 0 ? "?" + queryString : "");
        }

        /// <summary>
        /// Converts a query or path value to text that does not depend on the current culture.
        /// </summary>
        private static string Text(object value)
        {
            switch (value)
            {
                // bool.ToString would give "True" or "False"; the lowercase form is sent.
                case bool flag: return flag ? "true" : "false";
                // This case has to stay ahead of the IFormattable one, because DateTime is itself
                // IFormattable and would otherwise get the default format instead of Time.
                case DateTime time: return Time(time);
                // Numbers use the invariant culture, so a latitude of 51.5 is sent as "51.5" even
                // under a culture that writes "51,5".
                case IFormattable number: return number.ToString(null, CultureInfo.InvariantCulture);
                // Strings and any other value use their own ToString.
                default: return value.ToString();
            }
        }

        /// <summary>Request bodies are serialised without converters, so times go as text.</summary>
        private static string Time(DateTime time) => time.ToString(MellaniaDateTimeConverter.Format, CultureInfo.InvariantCulture);

        /// <summary>
        /// A null value becomes an empty segment. Escaping keeps a value that contains "/" or "?"
        /// inside one segment: "a/b" becomes "a%2Fb".
        /// </summary>
        private static string Segment(object value) => Uri.EscapeDataString(Text(value ?? ""));

        /// <summary>
        /// Only the basket id is escaped; rest is appended as is, so callers pass fixed text and
        /// numeric ids there. Basket("abc", "/tip") gives "/baskets/abc/tip".
        /// </summary>
        private string Basket(string basketId, string rest = "") => "/baskets/" + Segment(basketId) + rest;

        /// <summary>
        /// The auth token itself is the escaped path segment that identifies the user.
        /// </summary>
        private string UserPath(string authToken, string rest = "") => "/users/" + Segment(authToken) + rest;

        /// <summary>
        /// Always returns a new list, so callers get an empty list in place of null.
        /// </summary>
        private static List<T> ListOf<T>(IEnumerable<T> items) => items?.ToList() ?? new List<T>();

        /// <summary>
        /// Builds one product entry for the batch endpoints. Each options entry maps a choice id to
        /// its quantity. Custom fields are attached only to choices whose id is also a key in
        /// customFields; entries for other ids are not sent.
        /// </summary>
        private static object ProductBody(long productId, int quantity, IDictionary<long, int> options, string specialInstructions,
            IDictionary<long, IList<BasketChoiceCustomField>> customFields, string recipientName)
        {
            // With options {10: 1, 11: 2} and customFields {11: [f]}, choices becomes [{choiceid
            // 10, quantity 1, customfields null}, {choiceid 11, quantity 2, customfields [f]}]. A
            // null options map gives an empty choices list.
            var choices = (options ?? new Dictionary<long, int>()).Select(option => new
            {
                choiceid = option.Key,
                quantity = option.Value,
                customfields = customFields != null && customFields.TryGetValue(option.Key, out var fields) ? fields : null
            }).ToList();
            return new { productid = productId, quantity, choices, specialinstructions = specialInstructions, recipient = recipientName };
        }

        /// <summary>
        /// Address fields for a new address. The address Id is not part of the body; the "existing"
        /// variants put it in the path instead. A null address throws.
        /// </summary>
        private static object AddressBody(DeliveryAddress address) => new
        {
            building = address.Building,
            streetaddress = address.StreetAddress,
            city = address.City,
            zipcode = address.ZipCode,
            specialinstructions = address.SpecialInstructions,
            phonenumber = address.PhoneNumber
        };

        /// <summary>
        /// A null payload gives an empty list. Otherwise images are filled in for options at every
        /// depth using the payload's ImagePath.
        /// </summary>
        private static IList<OptionGroup> WithImages(OptionGroupsPayload payload)
        {
            var groups = ListOf(payload?.OptionGroups);
            SetOptionImages(groups, payload?.ImagePath);
            return groups;
        }

        /// <summary>
        /// Recurses through option.Modifiers, so the recursion depth equals the nesting depth of
        /// the option groups. A null group list does nothing.
        /// </summary>
        private static void SetOptionImages(IEnumerable<OptionGroup> groups, string imagePath)
        {
            // Groups whose Options is null are skipped.
            foreach (var option in groups?.Where(g => g.Options != null).SelectMany(g => g.Options) ?? Enumerable.Empty<Option>())
            {
                option.Images.SetImageUrls(imagePath);
                // Menu item labels of each option get the same image path as the option.
                foreach (var label in option.MenuItemLabels ?? new List<MenuItemLabel>())
                    label.Images.SetImageUrls(imagePath);
                SetOptionImages(option.Modifiers, imagePath);
            }
        }

        /// <summary>
        /// Returns the user from an authentication payload, or null when the payload or its user is
        /// missing.
        /// </summary>
        private static User ToUser(AuthenticationPayload payload)
        {
            if (payload?.User == null)
                return null;
            // A token already on the user is kept; otherwise the payload-level Token is copied
            // onto it. This changes the payload's user object, which is the object returned.
            payload.User.AuthToken = payload.User.AuthToken ?? payload.Token;
            return payload.User;
        }

        // Baskets

        public Task<Basket> CreateBasketAsync(long restaurantId, string authToken, OrderMode mode)
        {
            // The mode goes into the body through OrderMode's explicit conversion to string.
            return _rest.PostAsync<Basket>(Url("/baskets/create"), new { vendorid = restaurantId, authtoken = authToken, mode = (string) mode }).Process();
        }

        public Task<Basket> CreateBasketFromOrderAsync(string orderId, string authToken, bool ignoreUnavailableProducts)
        {
            return _rest.PostAsync<Basket>(Url("/baskets/createfromorder"), new { id = orderId, authtoken = authToken, ignoreunavailableproducts = ignoreUnavailableProducts }).Process();
        }

        public Task<Basket> CreateBasketFromFaveAsync(string authToken, long faveId, bool ignoreUnavailableProducts)
        {
            return _rest.PostAsync<Basket>(Url("/baskets/createfromfave"), new { faveid = faveId, authtoken = authToken, ignoreunavailableproducts = ignoreUnavailableProducts }).Process();
        }

        public Task<Basket> EditOrderAsync(string orderId)
        {
            // The edit call has no body; the order id is the escaped path segment.
            return _rest.PostAsync<Basket>(Url("/orders/" + Segment(orderId) + "/edit"), null).Process();
        }

        public Task<BasketProductBatch> AddProductBatchAsync(string basketId, long productId, int quantity, IDictionary<long, int> options, string specialInstructions, IDictionary<long, IList<BasketChoiceCustomField>> customFields, string recipientName)
        {
            // A single product is wrapped in a products array of length one. The result is rebuilt
            // so that Errors is never null, while Basket is null when the payload is.
            return _rest.PostAsync<BasketProductBatch>(Url(Basket(basketId, "/batchproducts")),
                    new { products = new[] { ProductBody(productId, quantity, options, specialInstructions, customFields, recipientName) } })
                .Process(batch => new BasketProductBatch { Basket = batch?.Basket, Errors = batch?.Errors ?? new List<BasketProductBatchError>() });
        }

        public Task<BasketProductBatch> UpdateProductBatchAsync(long basketProductId, string basketId, long productId, int quantity, IDictionary<long, int> options, string specialInstructions, IDictionary<long, IList<BasketChoiceCustomField>> customFields, string recipientName)
        {
            // Same body and result handling as AddProductBatchAsync, but sent with PUT to the
            // basket product's own batch url.
            return _rest.PutAsync<BasketProductBatch>(Url(Basket(basketId, "/batchproducts/" + basketProductId)),
                    new { products = new[] { ProductBody(productId, quantity, options, specialInstructions, customFields, recipientName) } })
                .Process(batch => new BasketProductBatch { Basket = batch?.Basket, Errors = batch?.Errors ?? new List<BasketProductBatchError>() });
        }

        public Task<Basket> RemoveProductAsync(long basketProductId, string basketId)
        {
            // Removal goes to "/products/{id}", not to the batchproducts path used for adding and
            // updating.
            return _rest.DeleteAsync<Basket>(Url(Basket(basketId, "/products/" + basketProductId))).Process();
        }

        public Task<Basket> AddProductByExternalReferenceAsync(string basketId, string code)
        {
            return _rest.PostAsync<Basket>(Url(Basket(basketId, "/productbyextref")), new { extref = code }).Process();
        }

        public Task<Basket> SetTipAsync(string basketId, decimal amount)
        {
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/tip")), new { amount }).Process();
        }

        public Task<Basket> ApplyCouponAsync(string basketId, string couponCode)
        {
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/coupon")), new { couponcode = couponCode }).Process();
        }

        public Task<Basket> RemoveCouponAsync(string basketId)
        {
            return _rest.DeleteAsync<Basket>(Url(Basket(basketId, "/coupon"))).Process();
        }

        public Task<Fave> CreateFaveFromBasketAsync(string authToken, string basketId, string name)
        {
            return _rest.PostAsync<Fave>(Url(UserPath(authToken, "/faves")), new { basketid = basketId, description = name }).Process();
        }

        public IOrderSubmissionBuilder BuildOrderSubmission(string basketId)
        {
            // Nothing is sent here. The builder gets a function that captures basketId and posts
            // the finished submission to this basket's submit url each time the builder invokes
            // it.
            return new OrderSubmissionBuilder(submission => _rest.PostAsync<OrderStatus>(Url(Basket(basketId, "/submit")), submission).Process());
        }

        public Task<IEnumerable<BillingScheme>> GetBillingSchemesAsync(string basketId)
        {
            // Fetches the basket's whole list of billing schemes; a missing list gives an empty
            // one.
            return _rest.GetAsync<BillingSchemesPayload>(Url(Basket(basketId, "/billingschemes")))
                .Process(p => (IEnumerable<BillingScheme>) ListOf(p?.BillingSchemes));
        }

        public Task<BillingScheme> GetBillingSchemeAsync(string basketId, long billingSchemeId)
        {
            // Sends the same request as GetBillingSchemesAsync and picks the scheme on the client.
            // The result is null when no scheme has that id or when the list is missing.
            return _rest.GetAsync<BillingSchemesPayload>(Url(Basket(basketId, "/billingschemes")))
                .Process(p => p?.BillingSchemes?.FirstOrDefault(scheme => scheme.Id == billingSchemeId));
        }

        public Task<BillingBalance> GetCardBalanceAsync(string basketId, long billingSchemeId, string cardNumber, string pin)
        {
            return _rest.PostAsync<BillingBalance>(Url(Basket(basketId, "/billingschemes/" + billingSchemeId + "/balance")), new { number = cardNumber, pin }).Process();
        }

        public Task<BinValidation> CheckCardPinRequiredAsync(long billingSchemeId, string cardNumber)
        {
            // The payload is reshaped: a missing payload or a null PinRequired both give
            // IsPinRequired false.
            return _rest.PostAsync<BillingSchemePinRequired>(Url("/billingschemes/" + billingSchemeId + "/binvalidation"), new { number = cardNumber })
                .Process(p => new BinValidation { IsPinRequired = p?.PinRequired ?? false });
        }

        public Task<Basket> SetWantedTimeAsync(string basketId, DateTime localWantedTime)
        {
            // The wanted time is formatted with Time as given; it is not converted to another time
            // zone here.
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/timewanted")), new { timewanted = Time(localWantedTime) }).Process();
        }

        public Task<Basket> SetWantedAsapAsync(string basketId)
        {
            // As soon as possible is requested by deleting the wanted time.
            return _rest.DeleteAsync<Basket>(Url(Basket(basketId, "/timewanted"))).Process();
        }

        public Task<Basket> SetWantedManualFireAsync(string basketId)
        {
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/manualfire")), null).Process();
        }

        public Task<Basket> SetPickupAsync(string basketId)
        {
            // The four delivery-mode setters send the same request and differ only in the
            // DeliveryMode value put in the body.
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/deliverymode")), new { deliverymode = DeliveryMode.Pickup }).Process();
        }

        public Task<Basket> SetCurbsideAsync(string basketId)
        {
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/deliverymode")), new { deliverymode = DeliveryMode.Curbside }).Process();
        }

        public Task<Basket> SetDriveThruAsync(string basketId)
        {
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/deliverymode")), new { deliverymode = DeliveryMode.DriveThru }).Process();
        }

        public Task<Basket> SetDineInAsync(string basketId)
        {
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/deliverymode")), new { deliverymode = DeliveryMode.DineIn }).Process();
        }

        public Task<Basket> SetExistingDeliveryAddressAsync(string basketId, DeliveryAddress address)
        {
            // Only address.Id is used, in the path; the other address fields are not sent, and a
            // null address throws.
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/deliveryaddress/" + address.Id)), null).Process();
        }

        public Task<Basket> SetDeliveryAddressAsync(string basketId, DeliveryAddress address)
        {
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/deliveryaddress")), AddressBody(address)).Process();
        }

        public Task<Basket> SetExistingDispatchAddressAsync(string basketId, DeliveryAddress address)
        {
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/dispatchaddress/" + address.Id)), null).Process();
        }

        public Task<Basket> SetDispatchAddressAsync(string basketId, DeliveryAddress address)
        {
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/dispatchaddress")), AddressBody(address)).Process();
        }

        public Task<Basket> SetCustomFieldAsync(string basketId, long customFieldId, string value)
        {
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/customfields")), new { id = customFieldId, value }).Process();
        }

        public Task<Basket> RemoveCustomFieldAsync(string basketId, long customFieldId)
        {
            return _rest.DeleteAsync<Basket>(Url(Basket(basketId, "/customfields/" + customFieldId))).Process();
        }

        public Task<BasketValidation> ValidateBasketAsync(string basketId, bool validateWithPos, bool checkUpsell)
        {
            // The booleans go in the query as "true" or "false" through Text.
            return _rest.PostAsync<BasketValidation>(Url(Basket(basketId, "/validate"), ("validatewithpos", validateWithPos), ("checkupsell", checkUpsell)), null).Process();
        }

        public Task<Basket> GetBasketAsync(string basketId)
        {
            return _rest.GetAsync<Basket>(Url(Basket(basketId))).Process();
        }

        public Task<IEnumerable<LoyaltyScheme>> GetLoyaltySchemes(string basketId, string authToken)
        {
            // A null authToken leaves out the authtoken parameter.
            return _rest.GetAsync<LoyaltySchemesPayload>(Url(Basket(basketId, "/loyaltyschemes"), ("authtoken", authToken)))
                .Process(p => (IEnumerable<LoyaltyScheme>) ListOf(p?.Schemes));
        }

        public Task<IEnumerable<LoyaltyScheme>> CreateLoyaltyMembership(string basketId, string membershipNumber, long schemeId, string authToken)
        {
            return _rest.PostAsync<LoyaltySchemesPayload>(Url(Basket(basketId, "/loyaltyschemes")), new { schemeid = schemeId, membershipnumber = membershipNumber, authtoken = authToken })
                .Process(p => (IEnumerable<LoyaltyScheme>) ListOf(p?.Schemes));
        }

        public Task<IEnumerable<LoyaltyReward>> GetQualifyingRewards(string basketId, string authToken, long membershipId)
        {
            return _rest.GetAsync<LoyaltyRewardsPayload>(Url(Basket(basketId, "/loyaltyrewards/qualifying"), ("authtoken", authToken), ("membershipid", membershipId)))
                .Process(p => (IEnumerable<LoyaltyReward>) ListOf(p?.Rewards));
        }

        public Task<IEnumerable<LoyaltyReward>> GetAppliedRewards(string basketId, long membershipId)
        {
            return _rest.GetAsync<LoyaltyRewardsPayload>(Url(Basket(basketId, "/loyaltyrewards"), ("membershipid", membershipId)))
                .Process(p => (IEnumerable<LoyaltyReward>) ListOf(p?.Rewards));
        }

        public Task<Basket> UnApplyReward(string basketId, long rewardId)
        {
            return _rest.DeleteAsync<Basket>(Url(Basket(basketId, "/loyaltyrewards/" + rewardId))).Process();
        }

        public Task<Basket> ApplyRewards(string basketId, long membershipId, List<string> references)
        {
            return _rest.PutAsync<Basket>(Url(Basket(basketId, "/loyaltyrewards/byref")), new { membershipid = membershipId, references }).Process();
        }

        public Task<Basket> AddUpsellItemsAsync(string basketId, List<BasketUpsellItem> items)
        {
            // Only each item's Id and Quantity are sent. A null items list throws from Select
            // before any request is made.
            return _rest.PostAsync<Basket>(Url(Basket(basketId, "/upsell")), new { items = items.Select(item => new { id = item.Id, quantity = item.Quantity }) }).Process();
        }

        public Task<BasketTransferResult> Transfer(string basketId, long toVendorId)
        {
            return _rest.PostAsync<BasketTransferResult>(Url(Basket(basketId, "/transfer")), new { vendorid = toVendorId }).Process();
        }

        // Users and their orders

        public Task<User> AuthenticateUserAsync(string emailAddress, string password, string basketId)
        {
            // Body members are not filtered like query values, so a null basketId is still part of
            // the body object. The result goes through ToUser.
            return _rest.PostAsync<AuthenticationPayload>(Url("/users/authenticate"), new { login = emailAddress, password, basketid = basketId }).Process(ToUser);
        }

        public Task<User> CreateOrGetSSOUserAsync(string firstName, string lastName, string emailAddress, string nativeUserId, string provider, string contactNumber, string basketId)
        {
            // The provider's native user id is sent as providertoken.
            return _rest.PostAsync<AuthenticationPayload>(Url("/users/getorcreate"), new
            {
                provider,
                providertoken = nativeUserId,
                firstname = firstName,
                lastname = lastName,
                emailaddress = emailAddress,
                contactnumber = contactNumber,
                basketid = basketId
            }).Process(ToUser);
        }

        public Task<User> GetUserAsync(string authToken)
        {
            return _rest.GetAsync<User>(Url(UserPath(authToken))).Process();
        }

        public Task<User> ConvertGuestToUserAsync(string orderId, string password)
        {
            return _rest.PostAsync<AuthenticationPayload>(Url("/users/createfromorder"), new { orderid = orderId, password }).Process(ToUser);
        }

        public IFeedbackSubmissionBuilder BuildFeedbackSubmission()
        {
            // Like the order builder: the function posts each submission to the feedback url when
            // the builder invokes it.
            return new FeedbackSubmissionBuilder(submission => _rest.PostAsync<EmptyPayload>(Url("/feedback"), submission).Process());
        }

        public Task RemoveAuthenticationTokenAsync(string authToken)
        {
            // The payload is empty, so callers only get a Task to await.
            return _rest.DeleteAsync<EmptyPayload>(Url(UserPath(authToken, "/authtoken"))).Process();
        }

        public Task<IEnumerable<OrderStatus>> ListRecentOrdersAsync(string authToken)
        {
            return _rest.GetAsync<RecentOrdersPayload>(Url(UserPath(authToken, "/recentorders")))
                .Process(p => (IEnumerable<OrderStatus>) ListOf(p?.Orders));
        }

        public Task<DeliveryStatus> GetDeliveryStatusAsync(string orderId, string authToken)
        {
            return _rest.GetAsync<DeliveryStatus>(Url("/orders/" + Segment(orderId) + "/deliverystatus", ("authtoken", authToken))).Process();
        }

        public Task<OrderStatus> GetOrderAsync(string orderId)
        {
            return _rest.GetAsync<OrderStatus>(Url("/orders/" + Segment(orderId))).Process();
        }

        public Task<ManualFireResult> ManualFireOrderByGuid(string orderId, DeliveryMode deliveryMode, List<ManualFireCustomField> customFields)
        {
            return _rest.PostAsync<ManualFireResult>(Url("/orders/" + Segment(orderId) + "/manualfire"), new { deliverymode = (string) deliveryMode, customfields = customFields }).Process();
        }

        public Task<IEnumerable<Fave>> ListUserFavesAsync(string authToken)
        {
            return _rest.GetAsync<UserFavesPayload>(Url(UserPath(authToken, "/faves"))).Process(p => (IEnumerable<Fave>) ListOf(p?.Faves));
        }

        public Task DeleteFaveAsync(string authToken, long faveId)
        {
            return _rest.DeleteAsync<EmptyPayload>(Url(UserPath(authToken, "/faves/" + faveId))).Process();
        }

        public Task<IEnumerable<FaveLocation>> ListUserFaveLocationsAsync(string authToken)
        {
            return _rest.GetAsync<UserFaveLocationsPayload>(Url(UserPath(authToken, "/favelocations")))
                .Process(p => (IEnumerable<FaveLocation>) ListOf(p?.FaveLocations));
        }

        public Task DeleteFaveLocationAsync(string authToken, long vendorId)
        {
            return _rest.DeleteAsync<EmptyPayload>(Url(UserPath(authToken, "/favelocations/" + vendorId))).Process();
        }

        public Task<FaveLocation> CreateFaveLocationAsync(string authToken, string vendorId)
        {
            // The vendor id arrives here as a string and is escaped as a path segment, while
            // DeleteFaveLocationAsync takes a numeric id.
            return _rest.PostAsync<FaveLocation>(Url(UserPath(authToken, "/favelocations/" + Segment(vendorId))), null).Process();
        }

        public Task DeleteBillingAccountAsync(string authToken, long billingAccountId)
        {
            return _rest.DeleteAsync<EmptyPayload>(Url(UserPath(authToken, "/billingaccounts/" + billingAccountId))).Process();
        }

        public Task<User> CreateUserAsync(string firstName, string lastName, string emailAddress, string password)
        {
            return _rest.PostAsync<AuthenticationPayload>(Url("/users/create"), new { firstname = firstName, lastname = lastName, emailaddress = emailAddress, password }).Process(ToUser);
        }

        public Task StartForgotPasswordAsync(string emailAddress)
        {
            return _rest.PostAsync<EmptyPayload>(Url("/users/forgotpassword"), new { emailaddress = emailAddress }).Process();
        }

        public Task<User> UpdateUserAsync(string authToken, string firstName, string lastName, string emailAddress)
        {
            return _rest.PutAsync<User>(Url(UserPath(authToken)), new { firstname = firstName, lastname = lastName, emailaddress = emailAddress }).Process();
        }

        public Task<string> GetContactDetailsAsync(string authToken)
        {
            // Returns null when the payload is missing.
            return _rest.GetAsync<ContactDetailsPayload>(Url(UserPath(authToken, "/contactdetails"))).Process(p => p?.ContactDetails);
        }

        public Task UpdateContactDetailsAsync(string authToken, string contactDetails)
        {
            // The body is a ContactDetailsPayload instance, not an anonymous object, so its field
            // names come from that type.
            return _rest.PutAsync<EmptyPayload>(Url(UserPath(authToken, "/contactdetails")), new ContactDetailsPayload { ContactDetails = contactDetails }).Process();
        }

        public Task<ContactOptions> GetContactOptionsAsync(string authToken)
        {
            return _rest.GetAsync<ContactOptions>(Url(UserPath(authToken, "/contactoptions"))).Process();
        }

        public Task UpdateContactOptionsAsync(string authToken, bool optIn, bool followUps, bool upsell, bool emailReceipts)
        {
            return _rest.PutAsync<EmptyPayload>(Url(UserPath(authToken, "/contactoptions")), new ContactOptions { OptIn = optIn, FollowUps = followUps, Upsell = upsell, EmailReceipts = emailReceipts }).Process();
        }

        public Task ChangePasswordAsync(string authToken, string currentPassword, string newPassword)
        {
            return _rest.PostAsync<EmptyPayload>(Url(UserPath(authToken, "/password")), new { currentpassword = currentPassword, newpassword = newPassword }).Process();
        }

        public Task<Uri> GetExternalLoginUriAsync(LoginProviderSlug provider, string basketId, string deeplink)
        {
            // A present RedirectUrl must be an absolute url, because new Uri throws
            // UriFormatException on a relative or malformed one. A missing one gives null.
            return _rest.GetAsync<ExternalAuthStartPayload>(Url("/users/auth/" + Segment(provider), ("basketid", basketId), ("deeplink", deeplink)))
                .Process(p => p?.RedirectUrl == null ? null : new Uri(p.RedirectUrl));
        }

        public Task<IEnumerable<DeliveryAddress>> ListDeliveryAddressesAsync(string authToken)
        {
            return _rest.GetAsync<UserDeliveryAddressPayload>(Url(UserPath(authToken, "/deliveryaddresses")))
                .Process(p => (IEnumerable<DeliveryAddress>) ListOf(p?.DeliveryAddresses));
        }

        public Task DeleteDeliveryAddress(string authToken, long deliveryAddressId)
        {
            return _rest.DeleteAsync<EmptyPayload>(Url(UserPath(authToken, "/deliveryaddresses/" + deliveryAddressId))).Process();
        }

        public Task<OrderStatus> CancelOrderAsync(string orderId)
        {
            return _rest.PostAsync<OrderStatus>(Url("/orders/" + Segment(orderId) + "/cancel"), null).Process();
        }

        public Task NotifyOrderingAvailable(long vendorId, string email)
        {
            return _rest.PostAsync<EmptyPayload>(Url("/restaurants/" + vendorId + "/notifyorderingavailable"), new { emailaddress = email }).Process();
        }

        public Task<IList<LoyaltyReward>> GetOffersAsync(long restaurantId, string authToken)
        {
            return _rest.GetAsync<OffersPayload>(Url("/restaurants/" + restaurantId + "/offers", ("authtoken", authToken)))
                .Process(p => p?.Rewards ?? new List<LoyaltyReward>());
        }

        public Task<OrderStatus> NotifyCurbsideArrived(string orderId, string checkInMessage)
        {
            return _rest.PostAsync<OrderStatus>(Url("/orders/" + Segment(orderId) + "/arrival"), new { message = checkInMessage }).Process();
        }

        // Brand, restaurants and menus

        public Task<Brand> GetBrand()
        {
            return _rest.GetAsync<Brand>(Url("/brand")).Process();
        }

        public Task<Restaurant> GetRestaurantAsync(long restaurantId)
        {
            return _rest.GetAsync<Restaurant>(Url("/restaurants/" + restaurantId)).Process();
        }

        public Task<Restaurant> GetRestaurantBySlugAsync(string slug)
        {
            return _rest.GetAsync<Restaurant>(Url("/restaurants/byslug/" + Segment(slug))).Process();
        }

        public Task<IEnumerable<Restaurant>> GetRestaurantsNearAddressAsync(string address, int radius, int limit)
        {
            return _rest.GetAsync<RestaurantListPayload>(Url("/restaurants/near", ("address", address), ("radius", radius), ("limit", limit)))
                .Process(p => (IEnumerable<Restaurant>) ListOf(p?.Restaurants));
        }

        public Task<IEnumerable<Restaurant>> GetRestaurantsNearAsync(double latitude, double longitude, int radius, int limit)
        {
            // Coordinates go through Text in the invariant culture, so -0.12 and 51.5 are sent as
            // "-0.12" and "51.5".
            return _rest.GetAsync<RestaurantListPayload>(Url("/restaurants/near", ("lat", latitude), ("long", longitude), ("radius", radius), ("limit", limit)))
                .Process(p => (IEnumerable<Restaurant>) ListOf(p?.Restaurants));
        }

        public Task<IEnumerable<Category>> GetMenuAsync(long restaurantId, string basketId)
        {
            // Fills image urls for categories, their products and those products' labels. Options
            // are not part of this payload; their images are set by WithImages in the option-group
            // calls.
            return _rest.GetAsync<MenuPayload>(Url("/restaurants/" + restaurantId + "/menu", ("basketid", basketId))).Process(p =>
            {
                var categories = ListOf(p?.Categories);
                // The loop runs only when the payload had categories, so p is not null where its
                // ImagePath is read below.
                foreach (var category in categories)
                {
                    category.Images.SetImageUrls(p.ImagePath);
                    // Categories with a null Products list are skipped.
                    foreach (var product in category.Products ?? new List<Product>())
                    {
                        product.Images.SetImageUrls(p.ImagePath);
                        foreach (var label in product.MenuItemLabels ?? new List<MenuItemLabel>())
                            label.Images.SetImageUrls(p.ImagePath);
                    }
                }
                return (IEnumerable<Category>) categories;
            });
        }

        public Task<IEnumerable<OptionGroup>> GetProductOptionGroupsShallowAsync(long productId, string basketId)
        {
            return _rest.GetAsync<OptionGroupsPayload>(Url("/products/" + productId + "/modifiers", ("basketid", basketId)))
                .Process(p => (IEnumerable<OptionGroup>) WithImages(p));
        }

        public Task<IEnumerable<OptionGroup>> GetProductOptionGroupsDeepAsync(long productId)
        {
            // includeall=true asks for the modifiers without a basket. The shallow variant passes
            // basketId instead, and leaves it out when that is null.
            return _rest.GetAsync<OptionGroupsPayload>(Url("/products/" + productId + "/modifiers", ("includeall", true)))
                .Process(p => (IEnumerable<OptionGroup>) WithImages(p));
        }

        public Task<IEnumerable<OptionGroup>> GetNestedOptionGroupsAsync(long optionId, string basketId)
        {
            return _rest.GetAsync<OptionGroupsPayload>(Url("/options/" + optionId + "/modifiers", ("basketid", basketId)))
                .Process(p => (IEnumerable<OptionGroup>) WithImages(p));
        }

        public Task<OptionGroup> GetOptionGroup(long optionGroupId, string basketId)
        {
            return _rest.GetAsync<OptionGroupsPayload>(Url("/optiongroups/" + optionGroupId, ("basketid", basketId)))
                .Process(p => WithImages(p).FirstOrDefault(group => group.Id == optionGroupId));
        }

        public Task<IEnumerable<MenuItemLabelDisclaimer>> GetMenuItemLabelDisclaimersAsync(long restaurantId)
        {
            return _rest.GetAsync<DisclaimersPayload>(Url("/restaurants/" + restaurantId + "/menu/disclaimers")).Process(p =>
            {
                var disclaimers = ListOf(p?.Disclaimers);
                // As in GetMenuAsync, the loop body is reached only when a payload with
                // disclaimers came back.
                foreach (var disclaimer in disclaimers)
                    disclaimer.Images.SetImageUrls(p.ImagePath);
                return (IEnumerable<MenuItemLabelDisclaimer>) disclaimers;
            });
        }

        public Task<DeliveryAvailability> CheckDeliveryCoverageAsync(long restaurantId, DeliveryAddress address, DeliveryMode mode, TimeMode timeMode, DateTime? time)
        {
            // The address is embedded with AddressBody, so a null address throws. Both modes go
            // through their string conversions, and a missing time is sent as null rather than
            // left out.
            return _rest.PostAsync<DeliveryAvailability>(Url("/restaurants/" + restaurantId + "/checkdeliverycoverage"), new
            {
                address = AddressBody(address),
                handoffmode = (string) mode,
                timewantedmode = (string) timeMode,
                timewanted = time.HasValue ? Time(time.Value) : null
            }).Process();
        }

        public Task<IList<RestaurantCalendar>> GetRestaurantCalendarAsync(long restaurantId, DateTime startDate, DateTime endDate)
        {
            // The dates are sent as eight digits, year then month then day, with no separators.
            // The time of day is dropped.
            return _rest.GetAsync<CalendarPayload>(Url("/restaurants/" + restaurantId + "/calendars",
                    ("from", startDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture)), ("to", endDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture))))
                .Process(p => p?.Calendar ?? new List<RestaurantCalendar>());
        }

        public Task LogMetrics(string source, List<TimedMetric> metrics)
        {
            // The source name becomes an escaped path segment; the metrics list is the body.
            return _rest.PostAsync<EmptyPayload>(Url("/metrics/" + Segment(source)), new { metrics }).Process();
        }
    }
}
