/*
 * Decides whether the dispatch subtitle label is shown by reusing the subtitle converter's text
 * logic. Prepare is always Visible. Pickup and delivery are Visible only when the inherited
 * subtitle is non-empty. An invalid binding parameter gives Collapsed instead of the base class's
 * null.
 */
using AppCore.Extensions;
using AppCore.ViewModels.User;
using MvvmCross.UI;

namespace AppCore.Converters
{
	public class DispatchStateSubtitleVisibilityValueConverter : DispatchStateSubtitleValueConverter
	{
		protected override object ConvertForPrepareStep(DispatchStatusViewModel viewModel)
		{
			return MvxVisibility.Visible;
		}

		protected override object ConvertForPickupStep(DispatchStatusViewModel viewModel)
		{
			var subtitle = base.ConvertForPickupStep(viewModel) as string;
			return string.IsNullOrEmpty(subtitle) ? MvxVisibility.Collapsed : MvxVisibility.Visible;
		}

		protected override object ConvertForDeliveryStep(DispatchStatusViewModel viewModel)
		{
			var subtitle = base.ConvertForDeliveryStep(viewModel) as string;
			return string.IsNullOrEmpty(subtitle) ? MvxVisibility.Collapsed : MvxVisibility.Visible;
		}

		protected override object GetValidationErrorValue()
		{
			return MvxVisibility.Collapsed;
		}
	}
}
