/*
 * Visibility converter that is false for a product with no description, no calorie values and a
 * cost of zero, and true for any other product; values that are not products use the base rule.
 */
using AppCore.Converters;
using MibeRex.Entities;

namespace AppCoreUI.Droid.Converter
{
    public class ProductHeroImageBottomSpaceVisibilityValueConverter : VisibilityValueConverter
    {
        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            if (value is Product product)
            {
                // All four must be empty for false; a product whose only data is a cost of 1.50
                // still gives true.
                if (string.IsNullOrWhiteSpace(product.Description)
                    && product.BaseCalories == null
                    && product.MaxCalories == null
                    && product.Cost == 0.0M)
                {
                    return false;
                }
                return true;
            }

            return base.IsATrueValue(value, parameter, defaultValue);
        }
    }
}
