/*
 * Combines a delivery mode binding step with an optional restaurant step to produce the mode's
 * friendly description. Only the first step is required, and it must hold a valid DeliveryMode.
 * The second step, if present and holding a Restaurant, is wrapped in a BindableRestaurant before
 * the description is built.
 */
using System.Collections.Generic;
using System.Linq;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using MvvmCross.Binding.Bindings.SourceSteps;
using MvvmCross.Binding.Combiners;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class DeliveryModeDescriptionValueCombiner : MvxValueCombiner
    {
        public override bool TryGetValue(IEnumerable<IMvxSourceStep> steps, out object value)
        {
            List<IMvxSourceStep> stepList = (steps ?? Enumerable.Empty<IMvxSourceStep>()).ToList();
            IMvxSourceStep deliveryModeStep = stepList.FirstOrDefault();
            // A missing first value, a value that is not a DeliveryMode, or an invalid mode gives
            // an empty string and false.
            if (!(deliveryModeStep?.GetValue() is DeliveryMode deliveryMode) || !deliveryMode.IsValid())
            {
                value = string.Empty;
                return false;
            }

            Restaurant restaurant = null;
            if (stepList.Count > 1 && stepList[1] != null)
                restaurant = stepList[1].GetValue() as Restaurant;

            // The restaurant is wrapped with false as BindableRestaurant's second argument. A
            // missing or non-Restaurant second step passes null instead.
            value = ((DeliveryMode) deliveryModeStep.GetValue()).GetFriendlyDescription(restaurant == null ? null : new BindableRestaurant(restaurant, false));
            return true;
        }
    }
}
