/*
 * Fragment for the loyalty rewards screen that sets its localized title once the view exists and
 * turns every back key press into the view model's cancel command.
 */
using AppCore.Annotations;
using Android.OS;
using Android.Views;
using AppCore.ViewModels.Checkout;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Checkout
{
    [HideBasket]
    public class LoyaltyRewardsView : FragmentBase, IBackButtonHandler
    {
        private LoyaltyRewardsViewModel ViewModel => (LoyaltyRewardsViewModel)base.ViewModel;

        protected override int LayoutId => Resource.Layout.Checkout_LoyaltyRewards;


        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            Title = GetLanguage("LoyaltyRewards_Title");
        }

        /// <summary>
        /// Always runs CancelCommand and returns true for every back press.
        /// </summary>
        public bool HandleBackKey()
        {
            ViewModel.CancelCommand.Execute();
            return true;
        }
    }
}
