/*
 * Values telling a transition whether navigation is initial, forward, reverse or none.
 */
namespace AppCoreUI.Droid
{
    public enum TransitionNavigationHint
    {
        Initial,
        Forward,
        Reverse,
        None
    }
}
