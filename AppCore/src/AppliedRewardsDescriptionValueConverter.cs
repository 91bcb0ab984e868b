/*
 * A binding converter that joins the labels of the applied loyalty rewards with commas, so labels
 * A and B become "A, B". Any value that is not a reward list gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MvvmCross.Converters;
using MibeRex.Entities;
     
namespace AppCore
{
    public class AppliedRewardsDescriptionValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is IList<LoyaltyReward> appliedRewards))
                return string.Empty;

            return string.Join(", ", appliedRewards.Select(reward => reward.Label));
        }
    }
}
