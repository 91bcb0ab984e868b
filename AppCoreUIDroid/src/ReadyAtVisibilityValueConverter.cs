/*
 * Shows the ready-at element for every order state except "pending manual fire", by comparing the
 * state against that text.
 */
using AppCore.Converters;
using MibeRex.Entities;

namespace AppCoreUI.Droid
{
    public class ReadyAtVisibilityValueConverter : VisibilityValueConverter
    {
        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            var state = (MibeRex.Entities.OrderState)value;
            return state != "pending manual fire";
        }
    }
}
