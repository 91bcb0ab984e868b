/*
 * Builds a multi-line summary of a basket product. The price comes first, then a comma-separated
 * list of the recipient and the choices, then the special instructions flattened to one line;
 * blank lines are dropped.
 */
using System;
using MvvmCross.Converters;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class BasketProductDescriptionValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a BasketProduct, including null, gives null rather than an
            // empty string.
            if(value == null || !(value is BasketProduct))
                return null;
            
            var basketProduct = (BasketProduct)value;
            var description = new List<string>();

            if (!string.IsNullOrWhiteSpace(basketProduct.Recipient))
                description.Add(basketProduct.Recipient);

            // Choices are listed in ascending Metric order. A choice with custom fields adds each
            // field value in place of its name.
            foreach(BasketChoice choice in basketProduct.Choices.OrderBy(c => c.Metric)) {
                if(choice.CustomFields != null)
                    description.AddRange(choice.CustomFields.Select(field => field.Value));
                else
                    description.Add(string.Format("{1}{0}", choice.Name, choice.Quantity > 1 ? choice.Quantity + "x " : string.Empty));
            }


            // The price uses the fixed "$0.00" pattern, so 4.5 gives "$4.50"; the decimal
            // separator follows the current culture.
            var segments = new List<string>
            {
                basketProduct.TotalCost.ToString("$0.00"),
                string.Join(", ", description)
            };

            if (!string.IsNullOrWhiteSpace(basketProduct.SpecialInstructions))
                segments.Add(basketProduct.SpecialInstructions.Replace(Environment.NewLine, " "));

            // Blank segments, such as an empty description, are filtered out before the segments
            // are joined with newlines.
            return string.Join(Environment.NewLine, segments.Where(line => !string.IsNullOrWhiteSpace(line)));
        }
    }
}
