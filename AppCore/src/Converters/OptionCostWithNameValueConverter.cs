/*
 * Shows an option's group display name, or its name when that is null, with the cost from the base
 * class on a second line.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using AppCore.ViewModels.Adapters;

namespace AppCore.Converters
{
	public class OptionCostWithNameValueConverter : OptionCostValueConverter
	{
		protected override string Convert(IMenuOption value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return string.Empty;
			}

			string option = value.DisplayGroupName ?? value.Name;
			string cost = base.Convert(value, targetType, parameter, culture);
			// When the base class returns an empty string (hidden cost), only the name is shown.
			if (!string.IsNullOrEmpty(cost))
				option = $"{option}{Environment.NewLine}{cost}";

			return option;
		}
	}
}
