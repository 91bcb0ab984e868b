/*
 * Chooses the submit button text for product options: the enabled text when every option group is
 * satisfied, and otherwise a localized message that says how many groups are still invalid.
 */
using System;
using System.Collections.Generic;
using AppCore.ViewModels.Adapters;
using Humanizer;
using MvvmCross.Localization;

namespace AppCore.Converters
{
	public class ProductOptionsButtonTextValueConverter : LanguageValueConverterBase
	    {
		    public ProductOptionsButtonTextValueConverter (IMvxLanguageBinder languageBinder, string enabledTextKey) : base(languageBinder)
		    {
			    // Looked up once here, so the text stays fixed for the lifetime of this converter
			    // instance.
			    ValidText = languageBinder.GetText(enabledTextKey);
		    }

		    protected string ValidText { get; private set; }
		
		    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		    {
			    var count = value as int?;
			    var sections = parameter as IList<IMenuOptionGroup>;

			    // The value is the count of valid groups and the parameter is the group list. A
			    // missing count, a missing or empty list, or a count equal to the group total all
			    // give the enabled text.
			    if(!count.HasValue || sections == null || sections.Count == 0 || count == sections.Count)
				    return ValidText;

			    // For example, 5 groups with a count of 3 give 2, so the noun is pluralized; a
			    // count above the total gives a negative number, which stays singular.
			    var invalidCount = sections.Count - count;
			    var template = Language.GetText("ProductOptions_InvalidSections_SubmitButtonText_Parameter");

			    if(invalidCount > 1)
				    template = template.Pluralize(true);

			    return string.Format(Language.GetText("ProductOptions_InvalidSections_SubmitButtonText"), invalidCount, template);
		    }
	    }
    }
