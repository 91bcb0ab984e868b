/*
 * Formats an optional DateTime using the string parameter as the format, falling back to "MMM d,
 * h:mm tt". A null value gives an empty string.
 */
using System;
using MvvmCross.Converters;
using System.Globalization;

namespace AppCore.Converters
{
    public class DateTimeDisplayValueConverter : MvxValueConverter<DateTime?, string>
    {
        const string DefaultFormat = "MMM d, h:mm tt";

        protected override string Convert(DateTime? value, Type targetType, object parameter, CultureInfo culture)
        {
            if(!value.HasValue)
                return string.Empty;

            string format = DefaultFormat;
            if (parameter is string paramFormat)
                format = paramFormat;

            // ToString(format) takes month names and AM/PM from the current culture, not from the
            // culture argument.
            return value.Value.ToString(format);
        }
    }
}
