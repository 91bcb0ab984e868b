/*
 * Visibility rule for sub-option rows: visible when the option is selected and has selected
 * sub-options, or when it has children. Values that are not options collapse.
 */
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;

namespace AppCore.Converters
{
	public class SubOptionsVisibilityValueConverter : VisibilityValueConverter
	    {
		    protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
		    {
			    var menuOption = value as IMenuOption;
			    if(null != menuOption)
			    {
				    // && binds tighter than ||, so Children on its own makes the row visible.
				    return !menuOption.SelectedSubOptions.IsNullOrEmpty() && menuOption.IsSelected || menuOption.Children;
			    }
			    return false;
		    }
	    }
    }
