/*
 * Sign-up screen whose code only names its layout resource and casts the base view model to the
 * sign-up view model type.
 */
using AppCore.Annotations;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.User
{
    /// <summary>
    /// Sign-up form.
    /// </summary>
    [HideBasket]
    public class CreateAccountView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.User_CreateAccount;

        private CreateAccountViewModel ViewModel => (CreateAccountViewModel) base.ViewModel;
    }
}
