/*
 * List adapter for recent orders that always inflates the single order-item layout and wires a
 * manual-fire button in each row to a command, passing the row's data item back when tapped.
 */
using System;
using System.Windows.Input;
using Android.Content;
using Android.Views;
using Android.Widget;
using AppCoreUI.Droid;
using AppCoreUI.Droid.Adapters;
using MvvmCross.Localization;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Adapters
{
	public class RecentOrdersListAdapter : MvxAdapter
	{
		private readonly ICommand _manualFireOrderCommand;
		private readonly IMvxLanguageBinder _language;
		public RecentOrdersListAdapter(Context context, IMvxAndroidBindingContext bindingContext,ICommand manualFireOrderCommand, IMvxLanguageBinder language) : base(context, bindingContext)
		{
			_manualFireOrderCommand = manualFireOrderCommand;
			_language = language;
		}
		protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
		{
			// The templateId passed in is ignored, and every row uses the same item layout.
			var view = base.GetBindableView(convertView, dataContext, parent, DroidResources.Resource.Layout.User_RecentOrders_Item);
			var manualFireBtn = view.FindViewById<Button>(DroidResources.Resource.Id.CheckIn);
			manualFireBtn.Text = _language.GetText("ManualFire_CallToAction");
			// Only an order the command can release, one that waits for manual fire, shows the button.
			manualFireBtn.Visibility = _manualFireOrderCommand.CanExecute(dataContext) ? ViewStates.Visible : ViewStates.Gone;

			// Removing before adding keeps a recycled row from holding the handler twice, which
			// would run the command twice per tap.
			manualFireBtn.Click -= checkInButtonClicked;
			manualFireBtn.Click += checkInButtonClicked;
			// The row's position is stored on the button so the shared click handler can find
			// which item was tapped after the row is recycled.
			manualFireBtn.SetTag(DroidResources.Resource.Id.CheckIn, ((Java.Lang.Object) GetPosition(dataContext)));

			return view;	
		}

		private void checkInButtonClicked(object sender, EventArgs e)
		{
			var position = (int)((View)sender).GetTag(DroidResources.Resource.Id.CheckIn);
			var dataContext = GetRawItem(position);
			_manualFireOrderCommand.Execute(dataContext);
		}
	}
}
