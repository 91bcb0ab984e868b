/*
 * Inserts a slider's string value as argument 0 of the localized QuantifiableOptions_Slider_Label
 * template to build an accessibility label.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;

namespace AppCore.Converters
{
	public class QuantifiableOptionSliderAccessibilityLabelValueConverter : LanguageValueConverterBase<string, string>
	    {
		    public QuantifiableOptionSliderAccessibilityLabelValueConverter(IMvxLanguageBinder languageBinder)
			    : base (languageBinder)
			    { }

		    protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
			    => string.Format(Language.GetText("QuantifiableOptions_Slider_Label"), value);
	    }
    }
