/*
 * Picks one of two localization keys by a boolean. The parameter holds the keys separated by a
 * space: the first key is used for true and the last for false.
 */
using System;
using System.Globalization;
using System.Linq;
using AppCore.ViewModels.Adapters;
using MvvmCross.Converters;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class BoolIfElseLanguageValueConverter : MvxValueConverter<bool, string>
    {
        public IMvxLanguageBinder Language { get; }

        public BoolIfElseLanguageValueConverter(IMvxLanguageBinder languageBinder)
        {
            Language = languageBinder;
        }

        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter that is not a string, including null, gives an empty string.
            if (!(parameter is string key))
                return string.Empty;

            // A parameter of "Yes_Key No_Key" makes true look up Yes_Key. A single key with no
            // space serves both cases, because First and Last return the same element.
            var options = key.Split(' ');
            return value
                ? Language.GetText(options.First())
                : Language.GetText(options.Last());
        }
    }
}
