/*
 * Returns a boxed bool that is true when the bound value is not null.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace AppCore.Converters
{
	public class NotNullValueConverter : MvxValueConverter
	{
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
	}
}
