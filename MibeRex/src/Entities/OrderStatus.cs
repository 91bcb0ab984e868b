/*
 * Data contract for an order's status record; only [DataMember] properties take part in
 * serialization, each under its property name except OrderReference, carried as "orderref".
 * Status, TimeMode and Mode use the string-backed wrapper types, so their values are lowercased
 * when built.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    [DataContract]
    public class OrderStatus
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string OloId { get; set; }

        [DataMember]
        public OrderState Status { get; set; }

        /// <summary>
        /// SubTotal and Total are decimal and default to 0 when absent from the input.
        /// </summary>
        [DataMember]
        public decimal SubTotal { get; set; }

        [DataMember]
        public decimal Total { get; set; }

        [DataMember(Name = "orderref")]
        public string OrderReference { get; set; }

        /// <summary>
        /// Nullable, so a missing time stays null instead of DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? TimePlaced { get; set; }

        [DataMember]
        public DateTime? ReadyTime { get; set; }

        [DataMember]
        public TimeMode TimeMode { get; set; }

        [DataMember]
        public string VendorName { get; set; }

        [DataMember]
        public long VendorId { get; set; }

        [DataMember]
        public string ApiReference { get; set; }

        [DataMember]
        public DeliveryMode DeliveryMode { get; set; }

        /// <summary>
        /// The list properties stay null when the source omits them; nothing here initializes them.
        /// </summary>
        [DataMember]
        public IList<OrderStatusProduct> Products { get; set; }

        [DataMember]
        public bool HasOloPass { get; set; }

        [DataMember]
        public ArrivalStatus ArrivalStatus { get; set; }

        [DataMember]
        public OrderMode Mode { get; set; }

        [DataMember]
        public DeliveryAddress DeliveryAddress { get; set; }

        [DataMember]
        public IList<CustomField> CustomFields { get; set; }

        [DataMember]
        public IList<TaxResult> Taxes { get; set; }

        [DataMember]
        public IList<CustomFees> Fees { get; set; }

        [DataMember]
        public bool IsEditable { get; set; }

        [DataMember]
        public decimal CustomerHandoffCharge { get; set; }
    }
}
