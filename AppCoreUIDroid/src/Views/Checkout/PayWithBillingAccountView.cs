using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Checkout
{
    /// <summary>
    /// Payment with a saved billing account; it differs from other payment options only in its layout.
    /// </summary>
    public class PayWithBillingAccountView : PaymentOptionViewBase
    {
        protected override int LayoutId => Resource.Layout.Checkout_PayWithBillingAccount;
    }
}
