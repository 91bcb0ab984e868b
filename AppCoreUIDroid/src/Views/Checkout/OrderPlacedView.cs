using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Checkout
{
    /// <summary>
    /// The order just placed, shown with the order display layout.
    /// </summary>
    public class OrderPlacedView : OrderDisplayViewBase
    {
        protected override int LayoutId => Resource.Layout.Checkout_OrderPlaced;
    }
}
