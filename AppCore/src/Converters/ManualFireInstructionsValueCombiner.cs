/*
 * Combines bound steps into manual fire instructions text.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Binding.Combiners;
using MvvmCross.Binding;
using MvvmCross.Localization;
using MibeRex.Entities;
using AppCore.Extensions;
using MvvmCross.Binding.Bindings.SourceSteps;

namespace AppCore.Converters
{
    public class ManualFireInstructionsValueCombiner : MvxValueCombiner
    {
        public override bool TryGetValue(IEnumerable<IMvxSourceStep> steps, out object value)
        {
            // Step order matters: the first step gives the delivery mode, the second the language
            // binder, and an optional third the restaurant. A null step list is treated as empty.
            var sourceSteps = (steps ?? Enumerable.Empty<IMvxSourceStep>()).ToList();
            var deliveryModeStep = sourceSteps.FirstOrDefault();
            // With no first step, a non-DeliveryMode value or a mode that fails IsValid, the
            // combiner returns false with an empty string.
            if(deliveryModeStep == null || !(deliveryModeStep.GetValue() is DeliveryMode deliveryMode) 
                || !deliveryMode.IsValid())
            {
                value = string.Empty;

                return false;
            }

            // Once the mode is valid, at least two steps are expected, because index 1 is read
            // without a count check.
            var languageBinder = sourceSteps[1].GetValue() as IMvxLanguageBinder;
            Restaurant restaurant = null;
            if (sourceSteps.Count > 2 && (sourceSteps[2] != null))
            {
                restaurant = sourceSteps[2].GetValue() as Restaurant;
            }

            value = ((DeliveryMode)deliveryModeStep.GetValue()).GetManualFireInstructions(restaurant, languageBinder);

            return true;
        }
    }
}
