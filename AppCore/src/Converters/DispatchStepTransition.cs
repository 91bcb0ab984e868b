/*
 * Names the transitions between consecutive dispatch progress steps.
 */
using AppCore.Adapters;

namespace AppCore.Converters
{
    public enum DispatchStepTransition
    {
        PrepareToPickup,
        PickupToDelivery
    }
}
