using System;
using System.Collections.Generic;

namespace MibeRex.Entities
{
    /// <summary>
    /// Basket structure for user orders.
    /// </summary>
    public class Basket
    {
        /// <summary>
        /// The GUID that identifies the basket.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The products that the order contains.
        /// </summary>
        public IList<BasketProduct> Products { get; set; }

        /// <summary>
        /// The date and time when the customer wants to order, null if order should be processed ASAP.
        /// Schedule the order in favor of customer.
        /// </summary>
        /// <remarks>Using this value will generate a scheduled order in MellaniaAndMe - only include if the customer has
        /// chosen to schedule an order in advance of when it's ASAP ready date.</remarks>
        public DateTime? TimeWanted { get; set; }

        /// <summary>
        /// The base cost of the basket (not including taxes, fees, discounts, tip, etc).
        /// </summary>
        public Decimal SubTotal { get; set; }

        /// <summary>
        /// The taxes due on the base cost.
        /// </summary>
        public Decimal SalesTax { get; set; }

        /// <summary>
        /// The total order cost.
        /// </summary>
        public Decimal Total { get; set; }

        /// <summary>
        /// The tip cost for the order.
        /// </summary>
        public Decimal Tip { get; set; }

        /// <summary>
        /// The calculated tip amount based on subtotal.
        /// </summary>
        public Decimal SuggestedTipAmount { get; set; }

        /// <summary>
        /// The calculated tip amount based on subtotal.
        /// </summary>
        public Decimal SuggestedTipPercentage { get; set; }

        /// <summary>
        /// The deal discount for the transaction
        /// </summary>
        public Decimal CouponDiscount { get; set; }

        /// <summary>
        /// The discount for the transaction
        /// </summary>
        public Decimal Discount { get; set; }

        /// <summary>
        /// Whether the restaurant is open for ordering.
        /// </summary>
        public bool VendorOnline { get; set; }

        /// <summary>
        /// The ID of the restaurant the order will be ordered from.
        /// </summary>
        public long VendorId { get; set; }

        /// <summary>
        /// The fulfillment method for this order, either "PickUp" or "Delivery".
        /// </summary>
        public DeliveryMode DeliveryMode { get; set; }

        /// <summary>
        /// The earliest time the restaurant can deliver the order. If 1 hour from now, it contains a DateTime that's now plus 1 hour.
        /// </summary>
        public DateTime EarliestReadyTime { get; set; }

        /// <summary>
        /// The estimated time of delivery by restaurant from the moment of order submission in minutes.
        /// </summary>
        public int LeadTimeEstimateMinutes { get; set; }

        /// <summary>
        /// The type of order the basket represents.
        /// </summary>
        public OrderMode Mode { get; set; }

        /// <summary>
        /// The type of order time. Either ASAP for a normal order, or Scheduled for an advance order.
        /// </summary>
        public TimeMode TimeMode { get; set; }

        /// <summary>
        /// The delivery address for the order. Will be null unless the order is a delivery.
        /// </summary>
        public DeliveryAddress DeliveryAddress { get; set; }

        /// <summary>
        /// The rewards applied to the order, if any. If it's a
        /// coupon, the Code will be returned; if it's a loyalty reward the redemption ID will be returned.
        /// </summary>
        public IList<LoyaltyReward> AppliedRewards { get; set; }

        /// <summary>
        /// Contact number for the order. Can be supplied during order validation or in the basket parameters.
        /// </summary>
        public string ContactNumber { get; set; }

        /// <summary>
        /// Store tax information.
        /// </summary>
        public IList<TaxResult> Taxes { get; set; }

        /// <summary>
        /// Order custom fields
        /// </summary>
        public IList<CustomField> CustomFields { get; set; }

        /// <summary>
        /// Collection of all the objects specifying the fees for the basket.
        /// </summary>
        public IList<CustomFees> Fees { get; set; }

        /// <summary>
        /// Stores whether the basket had an upsell group generated
        /// </summary>
        public bool IsUpsellEnabled { get; set; }

        /// <summary>
        /// Stores whether the basket has been put through the Upsell workflow and has been upsold
        /// </summary>
        public bool WasUpsold { get; set; }

        /// <summary>
        /// Warning messages, such as pieces of an order that were removed because the vendor had since made them unavailable.
        /// </summary>
        public IList<ValidationMessage> ValidationMessages { get; set; }

        /// <summary>
        /// The cost for NCR vendors to pass on to the customer, NCR restaurants have a base of 10 cent minimum of their assigned EMS Handoff Charge to the RVC level value set in NCR Menu Builder.
        /// </summary>
        public decimal CustomerHandoffCharge { get; set; }

        /// <summary>
        /// Whether a tip can be specified for the basket.
        /// </summary>
        public bool AllowsTip { get; set; }

        /// <summary>
        /// The coupon redeemed.
        /// </summary>
        public Coupon Coupon { get; set; }
    }
}
