using AppCore.ViewModels.Base;

namespace AppCoreUI.Droid.Views.Checkout
{
    /// <summary>
    /// Base of the screens that show one order (OrderDetailsView, OrderPlacedView); their layouts
    /// bind to OrderDisplayViewModelBase, and each subclass names its layout and title.
    /// </summary>
    public abstract class OrderDisplayViewBase : FragmentBase<OrderDisplayViewModelBase>
    {
    }
}
