/*
 * Formats a basket product as its quantity, then "x ", then its name, so 3 and "Taco" give "3x
 * Taco". Values that are not a BasketProduct, including null, give null.
 */
using System;
using MvvmCross.Converters;
using System.Globalization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class BasketProductNameValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null || !(value is BasketProduct))
                return null;

            var basketProduct = (BasketProduct)value;
            return string.Format("{0}x {1}",basketProduct.Quantity, basketProduct.Name);
        }
    }
}
