/*
 * Shows and hides a loading indicator per caller, with optional messages.
 */
namespace AppCore.Presentation
{
    public interface ILoadingIndicator
    {
        void ShowIndicator(object caller, string message = "");
        void HideIndicator(object caller, string message = "");
    }
}
