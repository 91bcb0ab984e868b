/*
 * Makes the header visible only when the value is an IList<RestaurantHoursSummary> with more than
 * one entry. Null, other types, and lists with zero or one entry collapse it.
 */
using System;
using System.Collections.Generic;
using AppCore.Data.Entities;
using MvvmCross.Converters;
using MvvmCross.UI;
using System.Globalization;

namespace AppCore.Converters
{
    public class CalendarHeaderVisibilityValueConverter : VisibilityValueConverterBase
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            if (!(value is IList<RestaurantHoursSummary>))
                return MvxVisibility.Collapsed;

            return ((IList<RestaurantHoursSummary>)value).Count > 1 
                ? MvxVisibility.Visible 
                : MvxVisibility.Collapsed;
        }
    }
}
