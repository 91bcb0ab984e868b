/*
 * Holds the handoff choices made for an order: delivery mode and its label, time mode, wanted
 * time, delivery address and vendor, with ResetDetails returning them to defaults.
 */
using System;
using MibeRex.Entities;

namespace AppCore.Services
{
    public class HandoffDetails
    {
        public DeliveryMode DeliveryMode { get; set; } = DeliveryMode.Empty;

        public string DeliveryModeLabel { get; set; }

        public TimeMode TimeMode { get; set; }

        public DateTime? TimeWanted { get; set; }

        public DeliveryAddress Address { get; set; } = new DeliveryAddress();

        public Restaurant Vendor { get; set; }

        /// <summary>
        /// After a reset the label is an empty string, not the null a new instance starts with, and
        /// TimeMode becomes "asap" instead of its default value.
        /// </summary>
        public void ResetDetails()
        {
            DeliveryMode = DeliveryMode.Empty;
            TimeMode = "asap";
            TimeWanted = null;
            Vendor = null;
            Address = new DeliveryAddress();
            DeliveryModeLabel = string.Empty;
        }
    }
}
