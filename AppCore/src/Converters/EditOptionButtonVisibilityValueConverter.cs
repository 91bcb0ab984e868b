/*
 * Counts an option as true only when it is an IMenuOption that is selected and has Children set.
 * Any other value gives false.
 */
using AppCore.ViewModels.Adapters;

namespace AppCore.Converters
{
    public class EditOptionButtonVisibilityValueConverter : VisibilityValueConverter
    {
        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            IMenuOption menuOption = value as IMenuOption;
            return (menuOption != null) ? (menuOption.IsSelected && menuOption.Children) : false;
        }
    }
}
