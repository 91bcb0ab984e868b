/*
 * Builds the localized subtitle for each of the three dispatch progress steps. The text depends on
 * the delivery's status string, the view model's IsCanceled flag and, for prepare, the order's
 * time mode. The base class unpacks a (view model, step) tuple and calls one of the three
 * overrides. Each override looks up a resource key through viewModel.Language and may fill format
 * placeholders with a contact insert, a scheduled time and date, or the delivery service name.
 * Pickup and delivery return an empty string until their step begins, and the visibility subclass
 * uses that to collapse the label.
 */
using System;
using MvvmCross.Converters;
using MvvmCross.Localization;
using MibeRex.Entities;
using AppCore.ViewModels.User;

namespace AppCore.Converters
{
   public class DispatchStateSubtitleValueConverter : DispatchStateValueConverterBase
   {
      /// <summary>
      /// The error key replaces a step's text only while that step is the active one (Pending for
      /// prepare, PickupInProgress, DeliveryInProgress) and IsCanceled is set, or for prepare when
      /// the status is Canceled.
      /// </summary>
      internal const string ERROR_KEY = "DispatchStep_Error_Description";
      internal const string PREPARE_KEY = "DispatchStep_Prepare_Description";
      internal const string PREPARE_CONTACT_INSERT_KEY = "DispatchStep_Prepare_Description_ContactInsert";
      internal const string PREPARE_ADVANCE_ORDER_KEY = "DispatchStep_Prepare_AdvanceOrder_Description";
      internal const string PICKUP_IN_PROGRESS_KEY = "DispatchStep_PickupInProgress_Description";
      internal const string PICKUP_FINISHED_KEY = "DispatchStep_Pickup_Description";
      internal const string DELIVERY_IN_PROGRESS_KEY = "DispatchStep_DeliveryInProgress_Description";
      internal const string DELIVERY_FINISHED_KEY = "DispatchStep_DeliveryFinished_Description";

      /// <summary>
      /// When there is no delivery, the status is treated as Pending. The cancel flag or an advance
      /// order can then still choose the text. For example, Delivery null, TimeMode.Advance and a
      /// ReadyTime two hours ahead give the scheduled description.
      /// </summary>
      protected override object ConvertForPrepareStep(DispatchStatusViewModel viewModel)
      {
         TimeMode timeMode = viewModel.Order.TimeMode;
         string orderStatus = (viewModel.Delivery != null) ? viewModel.Delivery.Status : DeliveryState.Pending;
         switch (orderStatus)
         {
            // Statuses past preparation, and any unrecognized status through default, drop to the
            // plain prepare description at the end.
            case DeliveryState.PickupInProgress:
            case DeliveryState.DeliveryInProgress:
            case DeliveryState.Delivered:
               break;
            case DeliveryState.Canceled:
               return viewModel.Language.GetText(ERROR_KEY);
            case DeliveryState.Pending:
               if (viewModel.IsCanceled)
                  return viewModel.Language.GetText(ERROR_KEY);
               else if (timeMode == TimeMode.Advance)
                  return FormatAdvanceOrderScheduledDescription(viewModel.Order, viewModel.Language);
               else
                  return FormatPrepareDescription(viewModel.Language);
            default:
               break;
         }

         return FormatPrepareDescription(viewModel.Language);
      }
      /// <summary>
      /// Returns an empty string while pickup has not started (no delivery, Pending or Canceled).
      /// An unknown status also returns an empty string.
      /// </summary>
      protected override object ConvertForPickupStep(DispatchStatusViewModel viewModel)
      {
			if(viewModel.Delivery == null)
				return "";

			string loStatus = viewModel.Delivery.Status;

			switch (loStatus)
			{
				case DeliveryState.Canceled:
				case DeliveryState.Pending:
					return "";
				case DeliveryState.PickupInProgress:
					return viewModel.IsCanceled ?
						 viewModel.Language.GetText(ERROR_KEY) :
						 FormatPickupDescription(PICKUP_IN_PROGRESS_KEY, viewModel.Delivery.DeliveryService, viewModel.Language);
				// Once pickup is over, the finished text is shown and IsCanceled is no longer
				// checked.
				case DeliveryState.DeliveryInProgress:
				case DeliveryState.Delivered:
					return FormatPickupDescription(PICKUP_FINISHED_KEY, viewModel.Delivery.DeliveryService, viewModel.Language);
			}
			return "";
		}
		/// <summary>
		/// Delivered always shows the finished text, even when IsCanceled is set. Earlier statuses
		/// give an empty string.
		/// </summary>
		protected override object ConvertForDeliveryStep(DispatchStatusViewModel viewModel)
      {
			if(viewModel.Delivery == null)
				return "";

			string loStatus = viewModel.Delivery.Status;

			switch (loStatus)
			{
				case DeliveryState.Canceled:
				case DeliveryState.Pending:
				case DeliveryState.PickupInProgress:
					return "";
				case DeliveryState.DeliveryInProgress:
					return viewModel.IsCanceled ? viewModel.Language.GetText(ERROR_KEY) : viewModel.Language.GetText(DELIVERY_IN_PROGRESS_KEY);
				case DeliveryState.Delivered:
					return viewModel.Language.GetText(DELIVERY_FINISHED_KEY);
			}
			return "";
      }

      /// <summary>
      /// The prepare format string has one placeholder, which receives the separately localized
      /// contact-insert text.
      /// </summary>
      private string FormatPrepareDescription(IMvxLanguageBinder language)
      {
         string preparingDescription = language.GetText(PREPARE_KEY);
         return string.Format(preparingDescription, language.GetText(PREPARE_CONTACT_INSERT_KEY));
      }

      /// <summary>
      /// Falls back to the plain prepare text when there is no ready time or the ready time has
      /// already passed by local DateTime.Now. Otherwise {0} gets the time and {1} gets month/day
      /// without leading zeros. For example, 14:05 formats as "2:05 PM" under an English culture.
      /// </summary>
      private string FormatAdvanceOrderScheduledDescription(OrderStatus order, IMvxLanguageBinder language)
      {
         DateTime readyTime;

         if (!order.ReadyTime.HasValue || DateTime.Now >= order.ReadyTime.Value)
            return FormatPrepareDescription(language);

         readyTime = order.ReadyTime.Value;
         string descriptionFormat = language.GetText(PREPARE_ADVANCE_ORDER_KEY);

         return string.Format(descriptionFormat, readyTime.ToString("h:mm tt"), readyTime.ToString("M/d"));
      }

      /// <summary>
      /// The provider is padded with a space on each side so it sits between words of the template,
      /// e.g. "Courier" becomes " Courier ". A blank provider leaves a single space so the words do
      /// not run together.
      /// </summary>
      private string FormatPickupDescription(string descriptionKey, string provider, IMvxLanguageBinder language)
      {
         string description = language.GetText(descriptionKey);

         if (string.IsNullOrWhiteSpace(provider))
         {
            return string.Format(description, " ");
         }

         return string.Format(description, $" {provider} ");
      }
   }
}
