/*
 * Chooses the color of the connector between two dispatch steps from the delivery status. The
 * binding parameter must be a (view model, transition) tuple. A missing view model or delivery, or
 * an unknown transition, gives IncompleteColor. Subclasses supply the two color objects, which are
 * returned unchanged.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using AppCore.ViewModels.User;
using MibeRex.Entities;

namespace AppCore.Converters
{
	public abstract class DispatchStateTransitionColorValueConverterBase : MvxValueConverter
	{
		/// <summary>
		/// Both colors are typed as object, so each subclass decides which color type the view
		/// receives.
		/// </summary>
		public abstract object IncompleteColor { get; }
		public abstract object CompleteColor { get; }

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var viewModelAndTransition = parameter as Tuple<DispatchStatusViewModel, DispatchStepTransition>;
			if(viewModelAndTransition?.Item1 == null || viewModelAndTransition.Item1.Delivery == null)
				return IncompleteColor;

			switch (viewModelAndTransition.Item2)
			{
				case DispatchStepTransition.PrepareToPickup:
					return GetColorForPickupTransition(viewModelAndTransition.Item1.Delivery);
				case DispatchStepTransition.PickupToDelivery:
					return GetColorForDeliveryTransition(viewModelAndTransition.Item1.Delivery);
			}
			return IncompleteColor;
		}

		/// <summary>
		/// The prepare-to-pickup connector becomes complete as soon as pickup starts. An
		/// unrecognized status also counts as complete here.
		/// </summary>
		private object GetColorForPickupTransition(Delivery delivery)
		{
			string loStatus = delivery.Status;
			switch (loStatus)
			{
				case DeliveryState.Canceled:
				case DeliveryState.Pending:
					return IncompleteColor;
				case DeliveryState.PickupInProgress:
				case DeliveryState.DeliveryInProgress:
				case DeliveryState.Delivered:
					return CompleteColor;
			}
			return CompleteColor;
		}

		/// <summary>
		/// The pickup-to-delivery connector completes only at DeliveryInProgress or Delivered. An
		/// unrecognized status stays incomplete, unlike the pickup transition.
		/// </summary>
		private object GetColorForDeliveryTransition(Delivery delivery)
		{
			string loStatus = delivery.Status;
			switch (loStatus)
			{
				case DeliveryState.Canceled:
				case DeliveryState.Pending:
				case DeliveryState.PickupInProgress:
					return IncompleteColor;
				case DeliveryState.DeliveryInProgress:
				case DeliveryState.Delivered:
					return CompleteColor;
			}
			return IncompleteColor;
		}
	}
}
