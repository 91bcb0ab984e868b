/*
 * Feeds a list view from a bindable item collection that can have a header row in front.
 * SetItemsSource places the header data context ahead of the items. IsEnabled keeps that first row
 * from being selected. GetBindableView inflates the header layout for that context and the item
 * layout for every other context. It attaches the click handler and the pressed-background state
 * to item rows only.
 */
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;
using AppCoreUI.Droid.Extensions;

namespace AppCoreUI.Droid.Adapters
{
	public partial class HeaderListAdapter : MvxAdapter
	{
		readonly int _itemLayoutId;
		readonly int _headerLayoutId;
		readonly int _pressedBackgroundViewId;
		readonly Color _unpressedBackgroundColor;
		readonly ICommand _itemClickCommand;
		readonly object _headerDataContext;

		public HeaderListAdapter(
			Context context,
			IMvxAndroidBindingContext bindingContext,
			int itemLayoutId,
			int pressedBackgroundViewId,
			Color unpressedBackgroundColor,
			int headerLayoutId,
			object headerDataContext,
			ICommand itemClickCommand
			) : base(context, bindingContext)
		{
			_itemLayoutId = itemLayoutId;
			_headerLayoutId = headerLayoutId;
			_pressedBackgroundViewId = pressedBackgroundViewId;
			_unpressedBackgroundColor = unpressedBackgroundColor;
			_headerDataContext = headerDataContext;
			_itemClickCommand = itemClickCommand;
		}

		public override bool AreAllItemsEnabled() { return false; }
		/// <summary>
		/// Position 0 is disabled only when a header layout id is set. With an id of 0, it falls
		/// through to the base check.
		/// </summary>
		public override bool IsEnabled(int position)
		{
			if (position == 0 && _headerLayoutId != 0)
			{
				return false;
			}
			return base.IsEnabled(position);
		}

		protected override void SetItemsSource(IEnumerable value)
		{
			// A source that is not an IEnumerable<object>, such as null or a list of value types,
			// becomes empty, which leaves at most the header.
			var input = value as IEnumerable<object> ?? Enumerable.Empty<object>();

			var items = new List<object>();
			if (_headerDataContext != null)
				items.Add(_headerDataContext);

			items.AddRange(input);

			base.SetItemsSource(items);
		}


		protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
		{
			var layoutId = _itemLayoutId;
			// This is a reference comparison on object, so only the header instance itself gets
			// the header layout. An equal but distinct object is treated as a regular item.
			if (dataContext == _headerDataContext)
			{
				layoutId = _headerLayoutId;
			}
			
			var bindableView = base.GetBindableView(convertView, dataContext, parent, layoutId);

			if (dataContext != _headerDataContext)
			{
				// Removing the handler before adding it keeps a recycled convertView from
				// collecting a second ViewClicked subscription.
				bindableView.Click -= ViewClicked;
				bindableView.Click += ViewClicked;

				var pressedBackgroundView = bindableView.FindViewById(_pressedBackgroundViewId);
				// Item layouts that lack the pressed-background view are skipped by the null
				// check.
				pressedBackgroundView?.AddPressedBackgroundState((int)_unpressedBackgroundColor);

			}

			return bindableView;
		}
	}
}
