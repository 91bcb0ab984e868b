/*
 * Yields true when the calendar type equals the binding parameter's text in lower case, marking
 * the matching toggle as checked.
 */
using System;
using System.Globalization;
using MibeRex.Entities;
using MvvmCross.Converters;

namespace AppCoreUI.Droid
{
    public class CalendarToggleValueConverter : MvxValueConverter<CalendarType, bool>
	{
		protected override bool Convert(CalendarType value, Type targetType, object parameter, CultureInfo culture)
		{
			return value == (parameter?.ToString()?.ToLower());
		}
	}
}
