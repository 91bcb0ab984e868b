using System;
using System.Globalization;
using System.Text.RegularExpressions;
using AppCore.Extensions;
using MvvmCross.Converters;

namespace AppCore.Converters
{
	/// <summary>
	/// Converter for <see cref="MvxValueConverter"/> to get formatted phone numbers for display
    /// and convert it back to a strip numerical string representation
	/// </summary>
	/// <seealso cref="MvvmCross.Converters.MvxValueConverter" />
	public class PhoneNumberValueConverter : MvxValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null passes through so an empty binding stays empty instead of becoming text.
            if (value == null)
                return null;

            return value.ToString().FormatPhoneNumber();
        }

        /// <summary>
        /// Converts the back
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // Strips every non-digit, e.g. "(555) 123-4567" becomes "5551234567", so the source
            // keeps only digits.
            return Regex.Replace(value.ToString(), @"\D", "");
        }
    }
}
