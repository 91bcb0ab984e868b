/*
 * Visible only when the value is a Basket whose coupon has a non-empty description; anything else
 * hides it.
 */
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class CouponDescriptionVisibilityValueConverter : VisibilityValueConverter
    {
        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            return value != null && !string.IsNullOrEmpty((value as Basket)?.Coupon?.Description);
        }
    }
}
