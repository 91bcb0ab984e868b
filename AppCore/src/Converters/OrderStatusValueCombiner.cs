/*
 * Combines up to three binding sources into order status text: step 0 is the OrderState, step 1
 * the language binder and an optional step 2 the Restaurant, all passed to GetFriendlyDescription.
 */
using System.Collections.Generic;
using System.Linq;
using AppCore.Extensions;
using MvvmCross.Binding.Bindings.SourceSteps;
using MvvmCross.Binding.Combiners;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
	public class OrderStatusValueCombiner : MvxValueCombiner
	    {
		    public override bool TryGetValue(IEnumerable<IMvxSourceStep> steps, out object value)
		    {
			    var stepsArray = (steps ?? Enumerable.Empty<IMvxSourceStep>()).ToList ();

			    // When there are no steps, or the first step is null or does not hold an
			    // OrderState, the combiner reports failure with an empty string.
			    if(0 == stepsArray.Count || null == stepsArray[0] || !(stepsArray[0].GetValue() is OrderState))
			    {
				    value = string.Empty;

				    return false;
			    }

			    var languageBinder = stepsArray[1].GetValue() as IMvxLanguageBinder;
			    Restaurant restaurant = null;

			    // The third step is optional; if it is missing, or its value is not a Restaurant,
			    // restaurant stays null.
			    if(stepsArray.Count > 2 && null != stepsArray[2])
				    restaurant = stepsArray[2].GetValue () as Restaurant;
				
			    value = ((OrderState)stepsArray [0].GetValue ()).GetFriendlyDescription (languageBinder, restaurant);

			    return true;
		    }
	    }
    }
