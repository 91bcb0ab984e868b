/*
 * Produces localized text using the converter parameter as the resource key. The bound value is
 * handed to GetText along with that key.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class LanguageFormatValueConverter : LanguageValueConverterBase
    {
        public LanguageFormatValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = parameter as string;
			return Language.GetText(key, value);
        }
    }
}
