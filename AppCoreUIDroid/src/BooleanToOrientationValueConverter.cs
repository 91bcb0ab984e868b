/*
 * Binding converter that turns a boolean into a layout orientation: true gives vertical and false
 * gives horizontal.
 */
using System;
using System.Globalization;
using Android.Widget;
using MvvmCross.Converters;

namespace AppCoreUI.Droid
{
    public class BooleanToOrientationValueConverter : MvxValueConverter<bool, Orientation>
    {
        protected override Orientation Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == false)
                return Orientation.Horizontal;

            return Orientation.Vertical;
        }
    }
}
