/*
 * Labels tax lines as Estimated followed by the tax labels joined with commas, so State and City
 * give Estimated State, City.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MvvmCross.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
	public class TaxLabelValueConverter : MvxValueConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var taxes = (IList<TaxResult>)value;
			var names = from tax in taxes select tax.Label;

			return "Estimated " + string.Join(", ", names.ToArray());
		}
	}
}
