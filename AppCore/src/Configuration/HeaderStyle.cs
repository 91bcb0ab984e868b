/*
 * Lists two header styles, with Normal as the zero default.
 */
namespace AppCore.Configuration
{
    public enum HeaderStyle
    {
        Normal,
        Highlighted
    }
}
