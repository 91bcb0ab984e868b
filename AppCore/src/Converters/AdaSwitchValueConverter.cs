/*
 * Maps a bool binding to localized text through the base converter's language binder: true reads
 * the "ADA_Switch_On" entry and false reads the "ADA_Switch_Off" entry.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Adapters;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class AdaSwitchValueConverter : LanguageValueConverterBase<bool, string>
    {
        public AdaSwitchValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
            
        }

        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ? Language.GetText("ADA_Switch_On") : Language.GetText("ADA_Switch_Off");
        }
    }
}
