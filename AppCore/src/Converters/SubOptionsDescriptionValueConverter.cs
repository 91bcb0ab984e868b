/*
 * Describes an option's chosen sub-options as one name per line. When nothing valid is selected
 * but the option has children, it shows a localized customize tag instead; otherwise it gives an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using MvvmCross.Localization;

namespace AppCore.Converters
{
	public class SubOptionsDescriptionValueConverter : LanguageValueConverterBase<IMenuOption, string>
    {
		public SubOptionsDescriptionValueConverter(IMvxLanguageBinder languageBinder)
			: base(languageBinder)
			{ }

        protected override string Convert(IMenuOption option, Type targetType, object parameter, CultureInfo culture)
        {
	        var result = String.Empty;
	        
	        if(null == option)
		        return result;

	        // Only entries with a non-negative Id count; the ?. operator leaves this null when
	        // SelectedSubOptions is null.
	        IEnumerable<OptionSelectionItem> selectedSubOptions = option.SelectedSubOptions?.Where (selected => selected.Id >= 0);
	        // Names are listed only when the option itself is selected. A selected option with no
	        // valid sub-options falls through to the Children check.
	        if(!selectedSubOptions.IsNullOrEmpty() && option.IsSelected)
	        {
		        var names = selectedSubOptions.Select(subOption => subOption.Name.Trim()).ToList();

		        // For example, five names give the first three on separate lines, plus a fourth
		        // line of + followed by the Suboptions_MoreThanThree_Label text formatted with 2.
		        if(names.Count > 3)
		        {
			        result = String.Join(Environment.NewLine, names.Take(3));
					result += $"{Environment.NewLine}+{string.Format(Language.GetText("Suboptions_MoreThanThree_Label"), names.Count - 3)}";
		        }
		        else
		        {
					result = String.Join(Environment.NewLine, names);
				}
	        }
	        else if(option.Children)
	        {
		        result = Language.GetText("SubOptions_CustomizeTag");
	        }
	        return result;
        }
	    }
    }
