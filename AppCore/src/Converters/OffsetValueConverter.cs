/*
 * Subtracts the parameter from the value, and ConvertBack adds it back. For example, 5 with
 * parameter 2 gives 3. Unboxing needs the value to be a boxed int and the parameter a boxed long.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace AppCore.Converters
{
    public class OffsetValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value - (long)parameter;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value + (long)parameter;
        }
    }
}
