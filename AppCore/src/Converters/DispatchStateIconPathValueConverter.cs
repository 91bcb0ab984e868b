/*
 * Chooses the state icon for each of three dispatch steps (prepare, pickup and delivery) from the
 * view model's delivery status. The step in progress shows as current, or as cancel when the view
 * model is canceled; earlier steps show completed and later steps inactive. Unknown statuses and a
 * missing delivery fall back to inactive, except that the prepare step treats a missing delivery
 * as completed.
 */
using AppCore.ViewModels.User;
using MvvmCross.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class DispatchStateIconPathValueConverter : DispatchStateValueConverterBase
    {
        /// <summary>
        /// These are the image names the three step methods return.
        /// </summary>
        protected internal const string CANCEL_IMAGE = "state_cancel.png";
        protected internal const string INACTIVE_IMAGE = "state_inactive.png";
        protected internal const string CURRENT_IMAGE = "state_current.png";
        protected internal const string COMPLETED_IMAGE = "state_completed.png";

        protected override object ConvertForPrepareStep(DispatchStatusViewModel viewModel)
        {
            // With no delivery, the prepare step counts as done.
            if (viewModel.Delivery == null)
                return COMPLETED_IMAGE;
            // Status is cast to string so it can be matched against the DeliveryState constants.
            switch ((string)viewModel.Delivery.Status)
            {
                // A Canceled status puts the cancel icon on this first step only; the later steps
                // stay inactive.
                case DeliveryState.Canceled:
                    return CANCEL_IMAGE;
                case DeliveryState.Pending:
                    // While the status is pending, a canceled view model shows the cancel icon in
                    // place of current.
                    return viewModel.IsCanceled
                        ? CANCEL_IMAGE
                        : CURRENT_IMAGE;
                case DeliveryState.PickupInProgress:
                case DeliveryState.DeliveryInProgress:
                case DeliveryState.Delivered:
                    return COMPLETED_IMAGE;
                default:
                    return INACTIVE_IMAGE;
            }
        }

        protected override object ConvertForPickupStep(DispatchStatusViewModel viewModel)
        {
            // Without a delivery, the pickup step stays inactive.
            if (viewModel.Delivery == null)
                return INACTIVE_IMAGE;
            switch ((string)viewModel.Delivery.Status)
            {
                case DeliveryState.Canceled:
                case DeliveryState.Pending:
                    return INACTIVE_IMAGE;
                case DeliveryState.PickupInProgress:
                    // Pickup in progress makes this step current, or cancel when IsCanceled is
                    // set.
                    return viewModel.IsCanceled
                        ? CANCEL_IMAGE
                        : CURRENT_IMAGE;
                case DeliveryState.DeliveryInProgress:
                case DeliveryState.Delivered:
                    return COMPLETED_IMAGE;
                default:
                    return INACTIVE_IMAGE;
            }
        }

        protected override object ConvertForDeliveryStep(DispatchStatusViewModel viewModel)
        {
            if (viewModel.Delivery == null)
                return INACTIVE_IMAGE;
            switch ((string)viewModel.Delivery.Status)
            {
                case DeliveryState.Canceled:
                case DeliveryState.Pending:
                case DeliveryState.PickupInProgress:
                    return INACTIVE_IMAGE;
                case DeliveryState.DeliveryInProgress:
                    // The delivery step is current only while delivery is in progress; once
                    // delivered it shows completed.
                    return viewModel.IsCanceled
                        ? CANCEL_IMAGE
                        : CURRENT_IMAGE;
                case DeliveryState.Delivered:
                    return COMPLETED_IMAGE;
                default:
                    return INACTIVE_IMAGE;
            }
        }
    }
}
