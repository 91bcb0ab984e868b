using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Checkout
{
    /// <summary>
    /// Payment at the store; it differs from other payment options only in its layout.
    /// </summary>
    public class PayWithPayInStoreView : PaymentOptionViewBase
    {
        protected override int LayoutId => Resource.Layout.Checkout_PayWithPayInStore;
    }
}
