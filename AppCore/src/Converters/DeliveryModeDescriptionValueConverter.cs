/*
 * Describes a delivery mode using the parameter as a Restaurant when it is one, and otherwise as a
 * BindableRestaurant, which is null for any other parameter.
 */
using System;
using System.Globalization;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using MvvmCross.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class DeliveryModeDescriptionValueConverter : MvxValueConverter<DeliveryMode, string>
    {
        protected override string Convert(DeliveryMode value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is Restaurant restaurant)
                return value.GetFriendlyDescription(restaurant);

            return value.GetFriendlyDescription(parameter as BindableRestaurant);
        }
    }
}
