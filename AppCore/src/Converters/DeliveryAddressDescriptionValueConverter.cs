/*
 * Formats a delivery address, given directly or wrapped in a SelectableObject. Street and building
 * go on one line and city and ZIP on the next; other values give an empty string.
 */
using System;
using System.Globalization;
using AppCore.Data.Entities;
using MvvmCross.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class DeliveryAddressDescriptionValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DeliveryAddress address;
            if (value is SelectableObject<DeliveryAddress> selectableAddress)
                address = selectableAddress.Object;
            else if (value is DeliveryAddress deliveryAddress)
                address = deliveryAddress;
            else
                return string.Empty;

            // Null parts join as empty text, leaving only the spaces and the comma between them.
            return address.StreetAddress + " " + address.Building + Environment.NewLine
                   + address.City + ", " + address.ZipCode;
        }
    }
}
