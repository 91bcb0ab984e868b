/*
 * Summarizes the chosen options as a comma-separated list and puts the quantity in front only when
 * it is above one, so Cheese at 2 and Bacon at 1 give 2x Cheese, Bacon.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AppCore.ViewModels.Adapters;
using MvvmCross.Converters;

namespace AppCore.Converters
{
	public class SelectableOptionGroupDescriptionValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			if(null == value || !(value is IEnumerable<IMenuOption>))
				return null;

			var options = (IEnumerable<IMenuOption>)value;

			// An empty list shows the fixed Customize prompt; a null value, or one that is not an
			// option list, gives null.
			if(!options.Any ())
				return "Customize";

			return string.Join(", ", from o in options select $"{(o.Quantity > 1 ? (o.Quantity + "x ") : string.Empty)}{o.Name}");
        }
    }
}
