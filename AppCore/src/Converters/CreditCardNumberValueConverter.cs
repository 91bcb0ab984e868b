/*
 * Formats card numbers for display by stripping non-digits and inserting spaces. ConvertBack
 * strips the spaces again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MvvmCross.Converters;

namespace AppCore.Converters
{
    public class CreditCardNumberValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sanitizedValue = Regex.Replace(value?.ToString() ?? string.Empty, @"\D", "").Trim();
            // Numbers starting with 34 or 37 are split after the 4th and 10th digits; all others
            // are split after every 4 digits.
            var indexList = !string.IsNullOrEmpty(sanitizedValue) && (sanitizedValue.StartsWith("37") || sanitizedValue.StartsWith("34"))
                ? new List<int> { 4, 10 }
                : new List<int> { 4, 8, 12 };

            var sb = new System.Text.StringBuilder(sanitizedValue);
            // Inserting from the highest index down keeps the earlier positions valid, and indexes
            // at or past the current length are skipped. So "3412345678" becomes "3412 345678",
            // and a 15-digit number becomes "3412 345678 12345".
            foreach (var index in indexList.AsEnumerable().Reverse().Where(index => index < sb.Length))
            {
                sb.Insert(index, " ");
            }
            return sb.ToString().Trim();
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Removing every non-digit clears the display spaces, so the bound value holds digits
            // only.
            return Regex.Replace(value.ToString(), @"\D", "");
        }
    }
}
