/*
 * A summary row that adds one flag, HasAppliedRewards, notified when its value changes.
 */
namespace AppCore.ViewModels.Adapters
{
	public class RewardsItem : SummaryItem
	{
		private bool _hasAppliedRewards;

		public bool HasAppliedRewards
		{
			get { return _hasAppliedRewards; }
			set { SetProperty(ref _hasAppliedRewards, value); }
		}
	}
}
