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
		public abstract object InactiveColor { get; }
		public abstract object ActiveColor { get; }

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
				case MibeRex.Entities.OrderStatus.CANCELED:
				case MibeRex.Entities.OrderStatus.PENDING:
					return InactiveColor;
				case MibeRex.Entities.OrderStatus.INPROGRESS_PICKUP:
				case MibeRex.Entities.OrderStatus.INPROGRESS_DELIVERY:
				case MibeRex.Entities.OrderStatus.DELIVERED:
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
				case MibeRex.Entities.OrderStatus.CANCELED:
				case MibeRex.Entities.OrderStatus.PENDING:
				case MibeRex.Entities.OrderStatus.INPROGRESS_PICKUP:
					return InactiveColor;
				case MibeRex.Entities.OrderStatus.INPROGRESS_DELIVERY:
				case MibeRex.Entities.OrderStatus.DELIVERED:
					return ActiveColor;
			}
			return InactiveColor;
		}

		protected override object GetValidationErrorValue()
		{
			return InactiveColor;
		}
	}
}
