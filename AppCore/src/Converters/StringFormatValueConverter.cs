/*
 * Uses the parameter as a .NET format specifier, so N2 turns 1234.5 into 1,234.50 under en-US. A
 * null value gives null, and a null parameter returns the value unchanged.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace AppCore.Converters
{
	public class StringFormatValueConverter : MvxValueConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if(value == null)
				return null;

			if(parameter == null)
				return value;

			return string.Format("{0:" + parameter.ToString() + "}", value);
		}
	}
}
