/*
 * Picks one of two subclass-supplied colors for each dispatch step from the view model's delivery
 * status string. The three step overrides share the same status checks, so a status lights every
 * step up to the one it has reached, and a validation error falls back to the inactive color.
 */
using MvvmCross.Converters;
using AppCore.ViewModels.User;

namespace AppCore.Converters
{
	/// <summary>
	/// Colors a step's text by progress. Prepare is always active, Pickup becomes active from
	/// INPROGRESS_PICKUP on, and Delivery from INPROGRESS_DELIVERY on.
	/// </summary>
	public abstract class DispatchStateTextColorValueConverterBase : DispatchStateValueConverterBase
	{
		/// <summary>
		/// Typed as object so each subclass decides what color value the view binding receives.
		/// </summary>
		public abstract object InactiveColor { get; }
		public abstract object ActiveColor { get; }

		/// <summary>
		/// The view model is not read here, so even a canceled order or a missing delivery leaves
		/// Prepare active.
		/// </summary>
		protected override object ConvertForPrepareStep(DispatchStatusViewModel viewModel)
		{
			return ActiveColor;
		}

		protected override object ConvertForPickupStep(DispatchStatusViewModel viewModel)
		{
			// No delivery yet means only Prepare has started.
			if(viewModel.Delivery == null)
				return InactiveColor;

			string loStatus = viewModel.Delivery.Status;

			switch (loStatus)
			{
				case MibeRex.Entities.DeliveryState.Canceled:
				case MibeRex.Entities.DeliveryState.Pending:
					return InactiveColor;
				case MibeRex.Entities.DeliveryState.PickupInProgress:
				case MibeRex.Entities.DeliveryState.DeliveryInProgress:
				case MibeRex.Entities.DeliveryState.Delivered:
					return ActiveColor;
			}
			// Unrecognized statuses render inactive.
			return InactiveColor;
		}
		protected override object ConvertForDeliveryStep(DispatchStatusViewModel viewModel)
		{
			if(viewModel.Delivery == null)
				return InactiveColor;

			string loStatus = viewModel.Delivery.Status;

			switch (loStatus)
			{
				// A canceled delivery leaves both Pickup and Delivery inactive.
				case MibeRex.Entities.DeliveryState.Canceled:
				case MibeRex.Entities.DeliveryState.Pending:
				case MibeRex.Entities.DeliveryState.PickupInProgress:
					return InactiveColor;
				case MibeRex.Entities.DeliveryState.DeliveryInProgress:
				case MibeRex.Entities.DeliveryState.Delivered:
					return ActiveColor;
			}
			// Unrecognized statuses render inactive, as on the Pickup step.
			return InactiveColor;
		}

		protected override object GetValidationErrorValue()
		{
			return InactiveColor;
		}
	}
}
