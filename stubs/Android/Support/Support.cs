// Stand-in for the rest of the Android support libraries and their kin: V4 widgets and helpers
// (DrawerLayout, ViewPager, ContextCompat), AppCompat (AppCompatActivity, ActionBar,
// ActionBarDrawerToggle, Toolbar), RecyclerView, Design (TabLayout) and ConstraintLayout. A recycler
// view asks its adapter for every item at once and holds the item views as children; drawers open and
// close at once and tell their listener.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => (int)context.Resources.GetColor(id);
        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    public class DrawerLayout : ViewGroup
    {
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;
        public const int LockModeLockedOpen = 2;

        readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();
        readonly HashSet<View> _open = new HashSet<View>();

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int LockMode { get; private set; }

        public void SetDrawerListener(IDrawerListener listener)
        {
            _listeners.Clear();
            if (listener != null)
                _listeners.Add(listener);
        }

        public void AddDrawerListener(IDrawerListener listener) => _listeners.Add(listener);
        /// <summary>
        /// The mode is only stored here, so OpenDrawer and CloseDrawer ignore it and setting it
        /// moves no drawer, unlike Android, where a locked-closed mode closes the drawer and a
        /// locked-open mode opens it.
        /// </summary>
        public void SetDrawerLockMode(int lockMode) => LockMode = lockMode;

        public bool IsDrawerOpen(View drawer) => _open.Contains(drawer);
        /// <summary>
        /// The gravity is ignored: this gives true when any drawer is open, unlike Android, which
        /// checks only the drawer at that gravity.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => _open.Count > 0;

        /// <summary>The first child is the content; a gravity names the drawer after it.</summary>
        View Drawer => GetChildAt(1) ?? this;

        /// <summary>
        /// The gravity is ignored and the second child is opened, or the layout itself when it has
        /// one child, unlike Android, which finds the drawer by gravity and throws when there is
        /// none.
        /// </summary>
        public void OpenDrawer(int gravity) => OpenDrawer(Drawer);
        /// <summary>
        /// The gravity is ignored and every open drawer is closed, unlike Android, which closes
        /// only the drawer at that gravity.
        /// </summary>
        public void CloseDrawer(int gravity) => _open.ToList().ForEach(CloseDrawer);

        /// <summary>
        /// The drawer counts as open at once, with no animation and no OnDrawerSlide or
        /// OnDrawerStateChanged calls, unlike Android, which reports OnDrawerOpened only once the
        /// slide settles.
        /// </summary>
        public void OpenDrawer(View drawer) => Looper.Run(() =>
        {
            if (_open.Add(drawer))
                _listeners.ToList().ForEach(l => l.OnDrawerOpened(drawer));
        });

        public void CloseDrawer(View drawer) => Looper.Run(() =>
        {
            if (_open.Remove(drawer))
                _listeners.ToList().ForEach(l => l.OnDrawerClosed(drawer));
        });

        public interface IDrawerListener
        {
            void OnDrawerClosed(View drawerView);
            void OnDrawerOpened(View drawerView);
            void OnDrawerSlide(View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }
    }
}

namespace Android.Support.V4.View
{
    using View = Android.Views.View;

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        /// <summary>
        /// The base gives null here, unlike Android, whose PagerAdapter throws when InstantiateItem
        /// is not overridden.
        /// </summary>
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
    }

    /// <summary>Only the current page is instantiated.</summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;
        int _current;
        Java.Lang.Object _page;
        readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                DestroyPage();
                _adapter = value;
                _current = 0;
                InstantiatePage();
            }
        }

        public int CurrentItem
        {
            get => _current;
            set
            {
                // An out-of-range value is ignored here, unlike Android, which clamps it to the
                // first or last page and selects that page.
                if (_adapter == null || value == _current || value < 0 || value >= _adapter.Count)
                    return;
                DestroyPage();
                _current = value;
                InstantiatePage();
                // Only OnPageSelected is raised, with no OnPageScrolled or
                // OnPageScrollStateChanged calls as Android makes while the pager scrolls.
                _listeners.ToList().ForEach(l => l.OnPageSelected(value));
            }
        }

        public void SetOnPageChangeListener(IOnPageChangeListener listener)
        {
            _listeners.Clear();
            _listeners.Add(listener);
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Add(listener);

        void InstantiatePage()
        {
            if (_adapter != null && _adapter.Count > 0)
                _page = _adapter.InstantiateItem(this, _current);
        }

        void DestroyPage()
        {
            if (_adapter != null && _page != null)
                _adapter.DestroyItem(this, _current, _page);
            _page = null;
        }

        public interface IOnPageChangeListener
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(Toolbar toolbar) { Toolbar = toolbar; }

        internal Toolbar Toolbar { get; }
        public bool DisplayHomeAsUpEnabled { get; private set; }

        public string Title
        {
            get => Toolbar.Title;
            set => Toolbar.Title = value;
        }

        /// <summary>
        /// The flag is only stored and no up arrow is shown on the toolbar, unlike Android.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public ActionBar SupportActionBar { get; private set; }

        /// <summary>The toolbar becomes the action bar: it shows the options menu, whose items go to OnOptionsItemSelected.</summary>
        public void SetSupportActionBar(Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
            InvalidateOptionsMenu();
        }

        internal override void BuildOptionsMenu()
        {
            base.BuildOptionsMenu();
            SupportActionBar?.Toolbar.ShowMenu(OptionsMenu);
        }
    }

    /// <summary>A dialog with a title, a message or a view or single-choice items, and up to three
    /// buttons; a button's click runs its handler and dismisses the dialog, unless the button is
    /// disabled (GetButton gives the button, as on the device).</summary>
    public class AlertDialog : Dialog
    {
        readonly Dictionary<int, Button> _buttons = new Dictionary<int, Button>();

        AlertDialog(Context context) : base(context) { }

        public string Title { get; private set; }
        public string Message { get; private set; }
        /// <summary>The dialog's own content, such as a text field.</summary>
        public View View { get; private set; }
        /// <summary>The single-choice items, and the one checked.</summary>
        public string[] Items { get; private set; }
        public int CheckedItem { get; private set; } = -1;
        EventHandler<DialogClickEventArgs> _itemHandler;

        /// <summary>The latest dialog shown, for a host to read and answer.</summary>
        public static AlertDialog Latest { get; private set; }

        public override void Show() => Looper.Run(() =>
        {
            base.Show();
            Latest = this;
        });

        /// <summary>Checks an item, as a tap on it does.</summary>
        public void CheckItem(int which) => Looper.Run(() =>
        {
            CheckedItem = which;
            _itemHandler?.Invoke(this, new DialogClickEventArgs(which));
        });

        public Button GetButton(int whichButton) => _buttons.TryGetValue(whichButton, out var button) ? button : null;

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context) { _dialog = new AlertDialog(context); }

            public Context Context => _dialog.Context;

            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Neutral, text, handler);
            public Builder SetView(View view) { _dialog.View = view; return this; }
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = items;
                _dialog.CheckedItem = checkedItem;
                _dialog._itemHandler = handler;
                return this;
            }
            /// <summary>
            /// The same dialog object comes back on every call, unlike Android, whose Create builds
            /// a new dialog each time.
            /// </summary>
            public AlertDialog Create() => _dialog;

            Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                var button = new Button(_dialog.Context) { Text = text };
                button.Click += (sender, e) =>
                {
                    if (!button.Enabled)
                        return;
                    handler?.Invoke(_dialog, new DialogClickEventArgs((int)which));
                    _dialog.Dismiss();
                };
                _dialog._buttons[(int)which] = button;
                return this;
            }
        }
    }

    public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
    {
        public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) { }

        public bool DrawerIndicatorEnabled { get; set; } = true;

        /// <summary>
        /// Both methods do nothing here, unlike Android, where SyncState matches the drawer
        /// indicator to the drawer state.
        /// </summary>
        public void SyncState() { }
        public void OnConfigurationChanged(Configuration newConfig) { }

        public virtual void OnDrawerClosed(View drawerView) { }
        public virtual void OnDrawerOpened(View drawerView) { }
        public virtual void OnDrawerSlide(View drawerView, float slideOffset) { }
        public virtual void OnDrawerStateChanged(int newState) { }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        Menu _own;
        IMenu _shown;

        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
        public Drawable NavigationIcon { get; set; }
        public string NavigationContentDescription { get; set; }

        /// <summary>The activity's options menu when this is the action bar; else the toolbar's own.</summary>
        public IMenu Menu => _shown ?? (_own ?? (_own = new Menu(Context, OnItemSelected)));

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);

        internal void ShowMenu(IMenu menu) => _shown = menu;

        bool OnItemSelected(IMenuItem item)
        {
            var args = new MenuItemClickEventArgs(true, item);
            MenuItemClick?.Invoke(this, args);
            return MenuItemClick != null && args.Handled;
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }

        public int SpanCount { get; set; }

        public void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup) => Lookup = spanSizeLookup;
        /// <summary>
        /// This gives null until a lookup is set, unlike Android, whose GridLayoutManager starts
        /// with a default lookup that gives each item a span of 1.
        /// </summary>
        public SpanSizeLookup GetSpanSizeLookup() => Lookup;
        SpanSizeLookup Lookup { get; set; }

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }

    public class DefaultItemAnimator : RecyclerView.ItemAnimator
    {
        /// <summary>
        /// This starts false here, unlike Android, where change animations are on by default.
        /// </summary>
        public bool SupportsChangeAnimations { get; set; }
    }

    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        Adapter _adapter;
        LayoutManager _layout;
        readonly List<ViewHolder> _holders = new List<ViewHolder>();
        readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
        readonly Observer _observer;

        public RecyclerView(Context context) : this(context, null) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { _observer = new Observer(this); }
        protected RecyclerView(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { _observer = new Observer(this); }

        public virtual Adapter GetAdapter() => _adapter;

        /// <summary>Once it has an adapter and a layout manager, every item is created, bound and held as a child.</summary>
        public virtual void SetAdapter(Adapter adapter)
        {
            _adapter?.UnregisterAdapterDataObserver(_observer);
            Clear();
            _adapter = adapter;
            _adapter?.RegisterAdapterDataObserver(_observer);
            Layout();
        }

        public bool HasFixedSize { get; set; }
        /// <summary>
        /// This gives null until an animator is set, unlike Android, whose RecyclerView starts with
        /// a DefaultItemAnimator.
        /// </summary>
        public ItemAnimator GetItemAnimator() => Animator;
        public void SetItemAnimator(ItemAnimator animator) => Animator = animator;
        ItemAnimator Animator { get; set; }
        public void AddItemDecoration(ItemDecoration decor) => _decorations.Add(decor);
        public LayoutManager GetLayoutManager() => _layout;

        public void SetLayoutManager(LayoutManager layout)
        {
            _layout = layout;
            Layout();
        }

        public ViewHolder FindViewHolderForAdapterPosition(int position) => position >= 0 && position < _holders.Count ? _holders[position] : null;

        void Clear()
        {
            foreach (var holder in _holders)
            {
                _adapter?.OnViewDetachedFromWindow(holder);
                _adapter?.OnViewRecycled(holder);
                holder.Owner = null;
            }
            _holders.Clear();
            RemoveAllViews();
        }

        bool _layoutPending;

        /// <summary>As on a device, the items are laid out after the UI operation that asked for it (inflating a layout, say) returns.</summary>
        void Layout()
        {
            if (_layoutPending)
                return;
            _layoutPending = true;
            Looper.MainLooper.Post(() =>
            {
                _layoutPending = false;
                LayOutItems();
            });
        }

        void LayOutItems() => Looper.Run(() =>
        {
            Clear();
            if (_adapter == null || _layout == null)
                return;
            for (var i = 0; i < _adapter.ItemCount; i++)
            {
                var type = _adapter.GetItemViewType(i);
                var holder = _adapter.OnCreateViewHolder(this, type);
                holder.ItemViewType = type;
                holder.Owner = this;
                _holders.Add(holder);
                _adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
                _adapter.OnViewAttachedToWindow(holder);
            }
        });

        void Rebind(int start, int count) => Looper.Run(() =>
        {
            for (var i = start; i < start + count && i < _holders.Count; i++)
                _adapter.OnBindViewHolder(_holders[i], i);
        });

        internal int PositionOf(ViewHolder holder) => _holders.IndexOf(holder);

        sealed class Observer : AdapterDataObserver
        {
            readonly RecyclerView _view;
            public Observer(RecyclerView view) { _view = view; }
            public override void OnChanged() => _view.Layout();
            public override void OnItemRangeChanged(int positionStart, int itemCount) => _view.Rebind(positionStart, itemCount);
        }

        public abstract class LayoutManager : Java.Lang.Object { }
        public abstract class ItemDecoration : Java.Lang.Object { }
        public abstract class ItemAnimator : Java.Lang.Object { }

        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged() { }
            public virtual void OnItemRangeChanged(int positionStart, int itemCount) => OnChanged();
            public virtual void OnItemRangeInserted(int positionStart, int itemCount) => OnChanged();
            public virtual void OnItemRangeRemoved(int positionStart, int itemCount) => OnChanged();
            public virtual void OnItemRangeMoved(int fromPosition, int toPosition, int itemCount) => OnChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView)); }
            protected ViewHolder(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

            internal RecyclerView Owner { get; set; }
            public View ItemView { get; }
            public int ItemViewType { get; internal set; }
            public int AdapterPosition => Owner?.PositionOf(this) ?? NoPosition;
            /// <summary>
            /// This is the same as AdapterPosition here, unlike Android, where the two can differ
            /// while adapter updates wait for the next layout.
            /// </summary>
            public int LayoutPosition => AdapterPosition;
        }

        public abstract class Adapter : Java.Lang.Object
        {
            readonly List<AdapterDataObserver> _observers = new List<AdapterDataObserver>();

            protected Adapter() { }
            protected Adapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

            public abstract int ItemCount { get; }
            public bool HasStableIds { get; set; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => NoPosition;
            public virtual void OnViewAttachedToWindow(ViewHolder holder) { }
            public virtual void OnViewDetachedFromWindow(ViewHolder holder) { }
            public virtual void OnViewRecycled(ViewHolder holder) { }

            public void RegisterAdapterDataObserver(AdapterDataObserver observer) { lock (_observers) _observers.Add(observer); }
            public void UnregisterAdapterDataObserver(AdapterDataObserver observer) { lock (_observers) _observers.Remove(observer); }

            public void NotifyDataSetChanged() => Notify(o => o.OnChanged());
            public void NotifyItemChanged(int position) => Notify(o => o.OnItemRangeChanged(position, 1));
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Notify(o => o.OnItemRangeChanged(positionStart, itemCount));
            public void NotifyItemInserted(int position) => Notify(o => o.OnItemRangeInserted(position, 1));
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Notify(o => o.OnItemRangeInserted(positionStart, itemCount));
            public void NotifyItemRemoved(int position) => Notify(o => o.OnItemRangeRemoved(position, 1));
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Notify(o => o.OnItemRangeRemoved(positionStart, itemCount));
            public void NotifyItemMoved(int fromPosition, int toPosition) => Notify(o => o.OnItemRangeMoved(fromPosition, toPosition, 1));

            void Notify(Action<AdapterDataObserver> call)
            {
                AdapterDataObserver[] observers;
                lock (_observers)
                    observers = _observers.ToArray();
                foreach (var observer in observers)
                    call(observer);
            }
        }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>A tab of a tab layout, as written in the layout file (android:layout, android:text).</summary>
    public sealed class TabItem : View
    {
        public TabItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var xml = attrs as XmlAttributeSet;
            Text = ResourceStore.Text(xml?.Android("text"));
            CustomLayout = xml?.GetAttributeResourceValue(ResourceStore.AndroidNs.NamespaceName, "layout", 0) ?? 0;
        }

        internal string Text { get; }
        internal int CustomLayout { get; }
    }

    public class TabLayout : HorizontalScrollView
    {
        readonly List<Tab> _tabs = new List<Tab>();
        Tab _selected;

        public TabLayout(Context context) : base(context) { }
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int TabCount => _tabs.Count;
        public int SelectedTabPosition => _selected?.Position ?? -1;

        public event EventHandler<TabSelectedEventArgs> TabSelected;
        public event EventHandler<TabUnselectedEventArgs> TabUnselected;
        public event EventHandler<TabReselectedEventArgs> TabReselected;

        public Tab NewTab() => new Tab(this);
        public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;

        /// <summary>The tab's view, holding its custom view, is shown in the layout; a tap on it selects the tab.</summary>
        public void AddTab(Tab tab)
        {
            _tabs.Add(tab);
            AddView(tab.TabView);
            if (_selected == null)
                Select(tab);
        }

        /// <summary>TabItem children become tabs, their layout inflated as the tab's custom view.</summary>
        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            if (!(child is TabItem item))
            {
                base.AddView(child, index, @params);
                return;
            }
            var tab = NewTab().SetText(item.Text);
            if (item.CustomLayout != 0)
                tab.SetCustomView(item.CustomLayout);
            AddTab(tab);
        }

        void Select(Tab tab) => Looper.Run(() =>
        {
            if (tab == _selected)
            {
                TabReselected?.Invoke(this, new TabReselectedEventArgs(tab));
                return;
            }
            var old = _selected;
            _selected = tab;
            if (old != null)
                TabUnselected?.Invoke(this, new TabUnselectedEventArgs(old));
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        });

        public sealed class Tab : Java.Lang.Object
        {
            readonly TabLayout _parent;

            internal Tab(TabLayout parent)
            {
                _parent = parent;
                TabView = new LinearLayout(parent.Context);
                TabView.Click += (sender, e) => Select();
            }

            internal LinearLayout TabView { get; }

            public View CustomView { get; private set; }
            public string Text { get; private set; }
            public int Position => _parent._tabs.IndexOf(this);
            public bool IsSelected => _parent._selected == this;

            public Tab SetText(string text) { Text = text; return this; }
            /// <summary>
            /// A second call adds another view next to the first, unlike Android, which replaces
            /// the tab's custom view.
            /// </summary>
            public Tab SetCustomView(View view) { CustomView = view; TabView.AddView(view); return this; }
            public Tab SetCustomView(int layoutResId) => SetCustomView(LayoutInflater.From(_parent.Context).Inflate(layoutResId, null, false));
            public void Select() => _parent.Select(this);
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }

        public class TabUnselectedEventArgs : EventArgs
        {
            public TabUnselectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }

        public class TabReselectedEventArgs : EventArgs
        {
            public TabReselectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }
    }
}

namespace Android.Support.Constraints
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
