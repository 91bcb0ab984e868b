/*
 * Appends localized text to a string binding: a non-empty string parameter is looked up as a
 * language key and added after the value with one space.
 */
using System;
using System.Globalization;

using MvvmCross.Localization;

using AppCore.ViewModels.Adapters;

namespace AppCore.Converters
{
    public class AppendLanguageValueConverter : LanguageValueConverterBase<string, string>
    {
        public AppendLanguageValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            var languageParameter = parameter as string;

            // A parameter that is null, empty or not a string adds nothing, so the value passes
            // through as is; a null value interpolates as an empty string.
            var parameterText = !string.IsNullOrEmpty(languageParameter) ? $" {Language.GetText(languageParameter)}" : string.Empty;
            return $"{value}{parameterText}";
        }
    }
}
