/*
 * Rewrites the calorie text produced by CalorieItemValueConverter so that range separators become
 * localized words taken from the ADA_FDA keys.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using MibeRex;

namespace AppCore.Converters
{
    public class CalorieItemAdaValueConverter : CalorieItemValueConverter
    {
        private const string ForwardSlash = "/";
        private const string Dash = "-";

        public CalorieItemAdaValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {

        }

        protected override string Convert(ICalorieItem item, Type targetType, object parameter, CultureInfo culture)
        {
            var text = base.Convert(item, targetType, parameter, culture);

            // The slash takes precedence: dashes are replaced only when no "/" is present. Each
            // separator has its own localized replacement, and every occurrence of the chosen
            // separator is replaced.
            if (text.Contains(ForwardSlash))
                text = text.Replace(ForwardSlash, Language.GetText("ADA_FDA_Calorie_Range_SlashSeparator_Replacement"));
            else if (text.Contains(Dash))
                text = text.Replace(Dash, Language.GetText("ADA_FDA_Calorie_Range_DashSeparator_Replacement"));

            return text;
        }
    }
}
