using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Checkout
{
    /// <summary>
    /// Payment with a new gift card; it differs from other payment options only in its layout.
    /// </summary>
    public class PayWithNewGiftCardView : PaymentOptionViewBase
    {
        protected override int LayoutId => Resource.Layout.Checkout_PayWithNewGiftCard;
    }
}
