/*
 * A binding converter that returns the logical negation of a boolean value.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
     
namespace AppCore
{
    public class InvertedBooleanValueConverter : MvxValueConverter<Boolean, Boolean>
    {
        protected override Boolean Convert(Boolean value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
