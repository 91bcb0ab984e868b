/*
 * Declares input and login provider kinds, and a presenter that shows view model requests and
 * exposes the current view model.
 */
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace AppCore
{
    public enum InputType
    {
        Text, Number, Password
    }

    public enum LoginProviderType
    {
        None, Olo, NativeAuth, ExternalAuth
    }

    public interface IPresenter
    {
        IMvxViewModel CurrentViewModel { get; }

        Task<bool> Show(MvxViewModelRequest request);
    }
}
