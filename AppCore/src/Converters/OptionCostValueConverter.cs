/*
 * Formats an option's cost, or an empty string for a null option or a hidden cost.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using AppCore.ViewModels.Adapters;

namespace AppCore.Converters
{
	public class OptionCostValueConverter : MvxValueConverter<IMenuOption, string>
	{
		protected override string Convert(IMenuOption value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || value.HideCost)
			{
				return string.Empty;
			}
			// Options that adjust the parent's price get a "+ " prefix. For example, 1.5 becomes
			// "+ $1.50", with a literal "$" and the culture's decimal separator.
			string cost = value.AdjustsParentPrice ? "+ " : string.Empty;
			cost = cost + value.Cost.ToString("$0.00");
			return cost;
		}
	}
}
