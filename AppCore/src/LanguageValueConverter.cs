/*
 * A binding converter that looks up localized text. It uses the binding parameter as the text id
 * when that is a non-empty string, and the bound value otherwise.
 */
using System;
using System.Globalization;
using AppCore.Converters;
using MvvmCross.Localization;
     
namespace AppCore
{
    public class LanguageValueConverter : LanguageValueConverterBase<string, string>
    {
        public LanguageValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            var paramTextId = parameter as string;

            //optional param, fallback to the value
            var textId = !string.IsNullOrEmpty(paramTextId) ? paramTextId : value;

            // For the value Title with no parameter, the lookup key is Title. With neither a
            // parameter nor a value, the result is an empty string.
            return textId != null
                ? Language.GetText(textId) 
                : string.Empty;
        }
    }
}
