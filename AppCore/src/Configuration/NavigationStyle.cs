/*
 * Lists two navigation styles, with Normal as the zero default.
 */
namespace AppCore.Configuration
{
    public enum NavigationStyle
    {
        Normal,
        Inline
    }
}
