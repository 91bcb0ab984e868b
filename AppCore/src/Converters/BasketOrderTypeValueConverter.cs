/*
 * Turns a basket into the friendly description of its delivery mode, and returns an empty string
 * when no basket is bound.
 */
using System;
using System.Globalization;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using MvvmCross.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class BasketOrderTypeValueConverter : MvxValueConverter<Basket, string>
    {
        protected override string Convert(Basket value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
                return string.Empty;

            // A parameter that is not a Restaurant is passed on as null.
            return value.DeliveryMode.GetFriendlyDescription(parameter as Restaurant);
        }
    }
}
