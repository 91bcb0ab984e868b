/*
 * A summary row for an applied coupon, adding its description, the text of the remove action and
 * whether that action is shown; each setter notifies only on change.
 */
namespace AppCore.ViewModels.Adapters
{
	public class CouponItem : SummaryItem
	{
		private bool _showRemoveCoupon;
		private string _couponDescription;
		private string _removeText;

		public bool ShowRemoveCoupon
		{
			get { return _showRemoveCoupon; }
			set { SetProperty (ref _showRemoveCoupon, value); }
		}

		public string CouponDescription
		{
			get { return _couponDescription; }
			set { SetProperty (ref _couponDescription, value); }
		}

		public string RemoveText
		{
			get { return _removeText; }
			set { SetProperty (ref _removeText, value); }
		}
	}
}
