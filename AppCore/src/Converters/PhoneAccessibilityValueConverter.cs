/*
 * Builds an accessibility label for a phone number: the localized Accessibility_PhoneAction text,
 * a space, then the number as bound.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.Localization;

namespace AppCore.Converters
{
	public class PhoneAccessibilityValueConverter : MvxValueConverter<string, string>
	{
		private IMvxLanguageBinder _langage;

		public PhoneAccessibilityValueConverter(IMvxLanguageBinder langage)
		{
			_langage = langage;
		}

		protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
		{
			return _langage.GetText("Accessibility_PhoneAction") + " " + value;
		}
	}
}
