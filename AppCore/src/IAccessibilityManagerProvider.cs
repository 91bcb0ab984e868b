/*
 * Exposes one accessibility manager through a read-only property.
 */
namespace AppCore
{
    public interface IAccessibilityManagerProvider
    {
        IAccessibilityManager AccessibilityManager { get; }
    }
}
