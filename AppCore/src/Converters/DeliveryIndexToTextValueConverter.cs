/*
 * Labels a courier by number: the localized "Converter_DispatchStatus_CourierPrefix" text is
 * followed directly by the integer with no separator, so 2 adds just "2".
 */
using System;
using MvvmCross.Converters;
using MvvmCross.Localization;
using System.Globalization;

namespace AppCore.Converters
{
    public class DeliveryIndexToTextValueConverter : LanguageValueConverterBase<int, string>
    {
        public DeliveryIndexToTextValueConverter(IMvxLanguageBinder language) : base(language)
        {

        }

        protected override string Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            return Language.GetText("Converter_DispatchStatus_CourierPrefix") + value.ToString();
        }
    }
}
