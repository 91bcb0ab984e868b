/*
 * A binding converter that builds a content description by inserting the bound option name into a
 * localized format text, fetched with a fixed text key.
 */
using System;
using System.Globalization;
using AppCore.Converters;
using MvvmCross.Localization;
     
namespace AppCore
{
    public class EditOptionButtonContentDescriptionValueConverter : LanguageValueConverterBase<string, string>
    {
        public EditOptionButtonContentDescriptionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(string optionName, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(Language.GetText("ADA_SubOptions_NoSelections"), optionName);
        }
    }
}
