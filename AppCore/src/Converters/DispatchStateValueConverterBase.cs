using System;
using System.Globalization;
using MvvmCross.Converters;
using AppCore.ViewModels.User;

namespace AppCore.Converters
{
	/// <summary>
	/// Shared dispatch for step converters. The bound value is ignored; everything comes from the
	/// parameter, which must be exactly a Tuple of DispatchStatusViewModel and
	/// DispatchProgressStep.
	/// </summary>
	public abstract class DispatchStateValueConverterBase : MvxValueConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var viewModelAndStep = parameter as Tuple<DispatchStatusViewModel, DispatchProgressStep>;
			// Any other parameter, including a tuple with different item types, fails the cast and
			// yields the fallback value.
			if(viewModelAndStep == null || viewModelAndStep.Item1 == null)
				return GetValidationErrorValue();

			switch (viewModelAndStep.Item2)
			{
				case DispatchProgressStep.Prepare:
					return ConvertForPrepareStep(viewModelAndStep.Item1);
				case DispatchProgressStep.Pickup:
					return ConvertForPickupStep(viewModelAndStep.Item1);
				case DispatchProgressStep.Delivery:
					return ConvertForDeliveryStep(viewModelAndStep.Item1);
			}
			// Step values outside the three known steps also get the fallback.
			return GetValidationErrorValue();
		}

		/// <summary>
		/// Returns a value for the <see cref="DispatchProgressStep.Prepare"/> step. Can use <see cref="DispatchStatusViewModel.Language"/> to provide a localized value.
		/// </summary>
		/// <returns>A valid value or <see langword="null"/> when no valid value is available.</returns>
		protected abstract object ConvertForPrepareStep(DispatchStatusViewModel viewModel);

		/// <summary>
		/// Returns a value for the <see cref="DispatchProgressStep.Pickup"/> step. Can use <see cref="DispatchStatusViewModel.Language"/> to provide a localized value.
		/// </summary>
		/// <returns>A valid value or <see langword="null"/> when no valid value is available.</returns>
		protected abstract object ConvertForPickupStep(DispatchStatusViewModel viewModel);

		/// <summary>
		/// Returns a value for the <see cref="DispatchProgressStep.Delivery"/> step. Can use <see cref="DispatchStatusViewModel.Language"/> to provide a localized value.
		/// </summary>
		/// <returns>A valid value or <see langword="null"/> when no valid value is available.</returns>
		protected abstract object ConvertForDeliveryStep(DispatchStatusViewModel viewModel);

		/// <summary>
		/// Indicates which value should be returned when the view model or the step parameter is missing.
		/// </summary>
		/// <returns>A valid value or <see langword="null"/> when no valid value is available.</returns>
		protected virtual object GetValidationErrorValue()
		{
			// Null unless a subclass supplies a value, such as a collapsed visibility or an
			// inactive color.
			return null;
		}
	}
}
