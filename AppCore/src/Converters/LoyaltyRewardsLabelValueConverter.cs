/*
 * Builds a loyalty reward's label, returning an empty string for a null reward.
 */
using MvvmCross.Converters;
using MvvmCross.Localization;
using AppCore.ViewModels.Adapters;

namespace AppCore.Converters
{
	public class LoyaltyRewardsLabelValueConverter : MvxValueConverter<BindableLoyaltyReward, string>
	{
		private IMvxLanguageBinder _language;

		public LoyaltyRewardsLabelValueConverter(IMvxLanguageBinder language)
		{
			_language = language;
		}

		protected override string Convert(BindableLoyaltyReward reward, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (reward == null)
				return string.Empty;

			var rewardLabel = reward.Label;
			// When a quantity is known, the localized format gets the quantity as argument 0 and
			// the original label as argument 1. Without a quantity, the plain label is returned.
			if (reward.QuantityAvailable.HasValue)
				rewardLabel = string.Format(_language.GetText("Converter_LoyaltyRewardsLabel"), reward.QuantityAvailable.Value, rewardLabel);

			return rewardLabel;
		}
	}
}
