/*
 * Defines one contract: a back-key handler that reports a bool result.
 */
namespace AppCoreUI.Droid.Views
{
    public interface IBackButtonHandler
    {

        bool HandleBackKey();
    }
}
