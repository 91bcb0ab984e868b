/*
 * A section row holding tab titles, the selected tab index and a selection delegate, each notified
 * when replaced.
 */
using System.Collections.Generic;

namespace AppCore.ViewModels.Adapters
{
	public class TabItem : SectionItem
	{
		private List<string> _tabs;
		private int _selectedTab;
		private OnTabSelectedDelegate _tabSelectedDelegate;

		public List<string> Tabs
		{
			get { return _tabs; }
			// Only assigning a new list notifies; adding to or removing from the current list does
			// not.
			set { SetProperty(ref _tabs, value); }
		}

		public int SelectedTab
		{
			get { return _selectedTab; }
			set { SetProperty(ref _selectedTab, value); }
		}

		public OnTabSelectedDelegate OnTabSelectedDelegate
		{
			get { return _tabSelectedDelegate; }
			set { SetProperty(ref _tabSelectedDelegate, value); }
		}
	}
}
