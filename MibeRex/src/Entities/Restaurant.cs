/*
 * Data contract describing one restaurant: location, contact, ordering rules, capability flags and
 * menu-related settings. With [DataContract] only [DataMember] properties serialize, each under
 * its property name except ExternalReference, carried as "extref". Absent value-type members keep
 * their defaults, so a missing flag reads as false and a missing number as 0.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    [DataContract]
    public class Restaurant
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string StoreName { get; set; }

        [DataMember]
        public string Telephone { get; set; }

        [DataMember]
        public string StreetAddress { get; set; }

        [DataMember]
        public string CrossStreet { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string Zip { get; set; }

        /// <summary>
        /// Coordinates are double, while the money fields below use decimal.
        /// </summary>
        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string MobileUrl { get; set; }

        /// <summary>
        /// Distance is a plain double with no unit recorded here.
        /// </summary>
        [DataMember]
        public double Distance { get; set; }

        [DataMember(Name = "extref")]
        public string ExternalReference { get; set; }

        [DataMember]
        public int AdvanceOrderDays { get; set; }

        [DataMember]
        public bool SupportsCoupons { get; set; }

        /// <summary>
        /// Card types are held as one string rather than a list.
        /// </summary>
        [DataMember]
        public string SupportedCardTypes { get; set; }

        [DataMember]
        public bool HasOloPass { get; set; }

        [DataMember]
        public bool CanDeliver { get; set; }

        [DataMember]
        public bool CanPickup { get; set; }

        [DataMember]
        public string DeliveryArea { get; set; }

        /// <summary>
        /// Money amounts use decimal to keep cents exact.
        /// </summary>
        [DataMember]
        public decimal MinimumDeliveryOrder { get; set; }

        [DataMember]
        public decimal DeliveryFee { get; set; }

        [DataMember]
        public bool SupportsTip { get; set; }

        /// <summary>
        /// A percentage held as decimal; no range is enforced here.
        /// </summary>
        [DataMember]
        public decimal SuggestedTipPercentage { get; set; }

        [DataMember]
        public bool SupportsLoyalty { get; set; }

        [DataMember]
        public bool SupportsGuestOrdering { get; set; }

        [DataMember]
        public bool SupportsSpecialInstructions { get; set; }

        [DataMember]
        public bool SupportsOnlineOrdering { get; set; }

        [DataMember]
        public bool SupportsFeedback { get; set; }

        [DataMember]
        public bool SupportsSplitPayments { get; set; }

        [DataMember]
        public string Slug { get; set; }

        /// <summary>
        /// IsAvailable and AvailabilityMessage are separate members; nothing here ties one to the
        /// other.
        /// </summary>
        [DataMember]
        public bool IsAvailable { get; set; }

        [DataMember]
        public bool SupportsProductRecipientNames { get; set; }

        [DataMember]
        public string ProductRecipientNameLabel { get; set; }

        [DataMember]
        public string CustomerFacingMessage { get; set; }

        [DataMember]
        public string AvailabilityMessage { get; set; }

        /// <summary>
        /// Entries are TimeMode wrappers, so each is lowercased and compares with TimeMode.ASAP,
        /// Advance or ManualFire.
        /// </summary>
        [DataMember]
        public IList<TimeMode> SupportedTimeModes { get; set; }

        [DataMember]
        public bool SupportsCurbside { get; set; }

        [DataMember]
        public bool SupportsDispatch { get; set; }

        [DataMember]
        public bool SupportsNationalMenu { get; set; }

        /// <summary>
        /// Attributes is a free list of strings with no format checked here.
        /// </summary>
        [DataMember]
        public IList<string> Attributes { get; set; }

        [DataMember]
        public bool AllowHandoffChoiceAtManualFire { get; set; }

        /// <summary>
        /// Labels holds key/value pairs as RestaurantCustomLabel.
        /// </summary>
        [DataMember]
        public IList<RestaurantCustomLabel> Labels { get; set; }

        [DataMember]
        public IList<MetadataItem> Metadata { get; set; }

        [DataMember]
        public bool RequiresPhoneNumber { get; set; }

        [DataMember]
        public bool SupportsBasketTransfers { get; set; }

        /// <summary>
        /// An int with no default beyond 0, so a restaurant that omits it reports a maximum length
        /// of 0.
        /// </summary>
        [DataMember]
        public int SpecialInstructionsMaxLength { get; set; }

        [DataMember]
        public bool SupportsDriveThru { get; set; }

        [DataMember]
        public bool SupportsDineIn { get; set; }

        /// <summary>
        /// SupportedCountries is a list while Country is a single string.
        /// </summary>
        [DataMember]
        public IList<string> SupportedCountries { get; set; }

        [DataMember]
        public string Country { get; set; }

        [DataMember]
        public bool ShowCalories { get; set; }

        /// <summary>
        /// Handoff modes are DeliveryMode values, the same type OrderStatus uses for its
        /// DeliveryMode.
        /// </summary>
        [DataMember]
        public IList<DeliveryMode> SupportedArrivalMessageHandoffModes { get; set; }
    }
}
