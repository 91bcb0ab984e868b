/*
 * Lists dispatch progress steps in order: prepare, pickup, delivery.
 */
namespace AppCore.Converters
{
    public enum DispatchProgressStep
    {
        Prepare,
        Pickup,
        Delivery
    }
}
