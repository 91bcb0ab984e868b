/*
 * A shared truthiness rule for visibility converters; subclasses call or override IsATrueValue and
 * turn its result into a visibility.
 */
using System;
using System.Collections;
using MvvmCross.Plugin.Visibility;

namespace AppCore.Converters
{
	public abstract class VisibilityValueConverterBase : MvxBaseVisibilityValueConverter
	{
		protected virtual bool IsATrueValue(object value, object parameter, bool defaultValue)
		{
			var strValue = value as string;
			// Strings are tested before IEnumerable because a string is also enumerable. Text that
			// parses as a bool uses that bool, and any other non-blank text counts as true.
			if (null != strValue )
			{
				bool boolValue;
				if (Boolean.TryParse(strValue, out boolValue))
					return boolValue;

				return !string.IsNullOrWhiteSpace(strValue);
			}
			if (value is decimal)
				return (decimal) value > 0;

			if (value is double)
				return (double) value > 0;

			if (value is int)
			{
				if(null == parameter)
					return (int)value > 0;
				
				// For an int, the parameter is a threshold: value 3 with parameter 2 gives true,
				// and with parameter 5 gives false. A non-numeric parameter makes int.Parse throw.
				return (int)value > int.Parse(parameter.ToString());
			}

			if (value is IEnumerable)
				return !IsEmpty((IEnumerable) value);

			if (value is bool)
				return (bool) value;

			if (value == null)
				return false;

			return defaultValue;
		}

		private static bool IsEmpty(IEnumerable collection)
		{
			if (collection == null)
				return true;

			// Returns on the first element, so at most one item is read.
			foreach (var obj in collection)
				return false;

			return true;
		}
	}
}
