/*
 * Fills the localized welcome title with the user's FirstName, or with the localized guest name
 * when the user or FirstName is null. An empty FirstName is used as it is.
 */
using System;
using System.Globalization;
using AppCore.Data.Entities;
using MvvmCross.Localization;

namespace AppCore.Converters
{
	public class WelcomeTextValueConverter : LanguageValueConverterBase<User, string>
    {
       public WelcomeTextValueConverter(IMvxLanguageBinder languageBinder)
			: base (languageBinder)
		{ }

        protected override string Convert(User value, Type targetType, object parameter, CultureInfo culture)
        {
			var name = value?.FirstName ?? Language.GetText ("Converter_WelcomeText_GuestUser");

			return string.Format(Language.GetText ("Converter_WelcomeText_Title"), name);
        }
    }
}
