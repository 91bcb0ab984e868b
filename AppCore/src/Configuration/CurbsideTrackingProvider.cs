/*
 * Lists curbside tracking providers; None has value zero, so it is the default.
 */
namespace AppCore.Configuration
{
    public enum CurbsideTrackingProvider
    {
        None,
        FlyBuy,
        Arrive
    }
}
