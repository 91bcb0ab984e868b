/*
 * Returns true when the bound inline selection equals the selection named by the string parameter.
 * That string is parsed by ToEnum, which is given InlineOptionSelection.First as its second
 * argument.
 */
using System;
using System.Globalization;
using AppCore.Configuration;
using AppCore.Extensions;
using MvvmCross.Converters;

namespace AppCore.Converters
{
	public class InlineIsSelectedValueConverter : MvxValueConverter<InlineOptionSelection, bool>
	{
		protected override bool Convert(InlineOptionSelection value, Type targetType, object parameter, CultureInfo culture)
		{
			string selectionValue = parameter as string;
			InlineOptionSelection enumParameter = selectionValue.ToEnum(InlineOptionSelection.First);
			return value == enumParameter;
		}
	}
}
