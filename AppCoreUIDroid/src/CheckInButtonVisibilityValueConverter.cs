/*
 * Shows the check-in button only for an order whose status is "pending manual fire" and whose
 * delivery mode isn't "drivethru".
 */
using AppCore.Converters;
using MibeRex.Entities;

namespace AppCoreUI.Droid
{
    public class CheckInButtonVisibilityValueConverter : VisibilityValueConverter
    {
        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            var order = (OrderStatus)value;
            return order.Status == "pending manual fire" && order.DeliveryMode != "drivethru";
        }
    }
}
