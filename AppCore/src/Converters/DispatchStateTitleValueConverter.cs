/*
 * Builds the localized title for each dispatch progress step from the delivery status and
 * IsCanceled. The base class routes the (view model, step) tuple to the matching override. Unlike
 * subtitles, each step always gets a title, even with no delivery or before the step starts. The
 * error title replaces the step title only when the step is active and IsCanceled is set, or when
 * the prepare step sees a Canceled status.
 */
using MvvmCross.Converters;
using MvvmCross.Localization;
using MibeRex.Entities;
using AppCore.ViewModels.User;

namespace AppCore.Converters
{
	public class DispatchStateTitleValueConverter : DispatchStateValueConverterBase
	{
		internal const string ERROR_KEY = "DispatchStep_Error_Title";
		internal const string PREPARE_KEY = "DispatchStep_Prepare_Title";
		internal const string PICKUP_KEY = "DispatchStep_Pickup_Title";
		internal const string DELIVERY_IN_PROGRESS_KEY = "DispatchStep_DeliveryInProgress_Title";
		internal const string DELIVERY_FINISHED_KEY = "DispatchStep_DeliveryFinished_Title";

		/// <summary>
		/// With no delivery, the plain prepare title is used and IsCanceled is not consulted. Later
		/// or unrecognized statuses also end at the prepare title.
		/// </summary>
		protected override object ConvertForPrepareStep(DispatchStatusViewModel viewModel)
		{
			if(viewModel.Delivery == null)
				return viewModel.Language.GetText(PREPARE_KEY);

			string loStatus = viewModel.Delivery.Status;

			switch (loStatus)
			{
				case DeliveryState.PickupInProgress:
				case DeliveryState.DeliveryInProgress:
				case DeliveryState.Delivered:
					break;
				case DeliveryState.Canceled:
					return viewModel.Language.GetText(ERROR_KEY);
				case DeliveryState.Pending:
					return viewModel.Language.GetText(viewModel.IsCanceled ? ERROR_KEY : PREPARE_KEY);
				default:
					break;
			}
			return viewModel.Language.GetText(PREPARE_KEY);
		}
		/// <summary>
		/// A Canceled status keeps the plain pickup title here, since that error is shown on the
		/// prepare step.
		/// </summary>
		protected override object ConvertForPickupStep(DispatchStatusViewModel viewModel)
		{
			if(viewModel.Delivery == null)
				return viewModel.Language.GetText(PICKUP_KEY);

			string loStatus = viewModel.Delivery.Status;
			switch (loStatus)
			{
				case DeliveryState.DeliveryInProgress:
				case DeliveryState.Delivered:
					break;
				case DeliveryState.Canceled:
				case DeliveryState.Pending:
					return viewModel.Language.GetText(PICKUP_KEY);
				case DeliveryState.PickupInProgress:
					return viewModel.Language.GetText(viewModel.IsCanceled ? ERROR_KEY : PICKUP_KEY);
				default:
					break;
			}
			return viewModel.Language.GetText(PICKUP_KEY);
		}
		/// <summary>
		/// Delivered gives the finished title regardless of IsCanceled. Any status outside the
		/// switch falls back to the in-progress title.
		/// </summary>
		protected override object ConvertForDeliveryStep(DispatchStatusViewModel viewModel)
		{
			if(viewModel.Delivery == null)
				return viewModel.Language.GetText(DELIVERY_IN_PROGRESS_KEY);

			string loStatus = viewModel.Delivery.Status;
			switch (loStatus)
			{
				case DeliveryState.Canceled:
				case DeliveryState.Pending:
				case DeliveryState.PickupInProgress:
					return viewModel.Language.GetText(DELIVERY_IN_PROGRESS_KEY);
				case DeliveryState.DeliveryInProgress:
					return viewModel.Language.GetText(viewModel.IsCanceled ? ERROR_KEY : DELIVERY_IN_PROGRESS_KEY);
				case DeliveryState.Delivered:
					return viewModel.Language.GetText(DELIVERY_FINISHED_KEY);
			}
			return viewModel.Language.GetText(DELIVERY_IN_PROGRESS_KEY);
		}
	}
}
