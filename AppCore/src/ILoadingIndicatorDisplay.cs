/*
 * Shows a loading indicator with a message, and hides it.
 */
namespace AppCore
{
    public interface ILoadingIndicatorDisplay
    {
        void ShowIndicator(string message);

        void HideIndicator();
    }
}
