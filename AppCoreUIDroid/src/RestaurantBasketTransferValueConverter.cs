/*
 * Visibility converter that is true only for a restaurant that supports basket transfers; any
 * other value, null included, gives false.
 */
using AppCore.Converters;

namespace AppCoreUI.Droid
{
    public class RestaurantBasketTransferValueConverter : VisibilityValueConverter
    {
        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            return value is MibeRex.Entities.Restaurant convertedValue && convertedValue.SupportsBasketTransfers;
        }
    }
}
