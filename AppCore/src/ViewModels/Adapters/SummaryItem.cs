/*
 * A section row with a label, a value text and a left image name, each notified on change;
 * CouponItem, InfoSummaryItem, RewardsItem and SwitchItem extend it.
 */
namespace AppCore.ViewModels.Adapters
{
	public class SummaryItem : SectionItem
	{
		private string _label;
		private string _value;
		private string _leftImage;

		public string Label
		{
			get { return _label; }
			set { SetProperty (ref _label, value); }
		}

		public string Value
		{
			get { return _value; }
			set { SetProperty (ref _value, value); }
		}

		public string LeftImage
		{
			get { return _leftImage; }
			set { SetProperty (ref _leftImage, value); }
		}
	}
}
