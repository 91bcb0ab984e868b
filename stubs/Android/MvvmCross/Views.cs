// Stand-in for MvvmCross's bindable Android lists (MvvmCross.Platforms.Android.Binding.Views and
// MvvmCross.Droid.Support.V7.RecyclerView): adapters that inflate their item template with a binding
// context per item (DataContext = the item), list views and recycler views with ItemsSource,
// ItemTemplateId (local:MvxItemTemplate) and ItemClick commands, and the linear layout that holds
// one bound template per item.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    internal static class MvxItemTemplate
    {
        public static int Read(IAttributeSet attrs) => attrs?.GetAttributeResourceValue(MvxAndroidBindingContext.ResAuto, "MvxItemTemplate", 0) ?? 0;

        public static IMvxAndroidBindingContext ContextFor(Context context)
            => MvxAndroidBindingContext.Current ?? new MvxAndroidBindingContext(context, new MvxLayoutInflaterHolder(LayoutInflater.From(context)));

        public static void Execute(ICommand command, object item)
        {
            if (command != null && command.CanExecute(item))
                command.Execute(item);
        }

        /// <summary>Calls back when a source that notifies of collection changes changes.</summary>
        public static void Watch(IEnumerable oldSource, IEnumerable newSource, NotifyCollectionChangedEventHandler handler)
        {
            if (oldSource is INotifyCollectionChanged oldNotifying)
                oldNotifying.CollectionChanged -= handler;
            if (newSource is INotifyCollectionChanged newNotifying)
                newNotifying.CollectionChanged += handler;
        }
    }

    /// <summary>A row view that keeps the binding context of its item.</summary>
    public class MvxListItemView : FrameLayout
    {
        public MvxListItemView(Context context, IMvxAndroidBindingContext parentContext, int templateId, ViewGroup parent) : base(context)
        {
            BindingContext = new MvxAndroidBindingContext(context, parentContext?.LayoutInflaterHolder);
            TemplateId = templateId;
            if (templateId != 0)
                BindingContext.BindingInflate(templateId, this, true);
        }

        public IMvxAndroidBindingContext BindingContext { get; }

        public int TemplateId { get; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }
    }

    public class MvxAdapter : BaseAdapter
    {
        private IEnumerable _itemsSource;

        public MvxAdapter(Context context) : this(context, MvxItemTemplate.ContextFor(context))
        {
        }

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            BindingContext = bindingContext;
        }

        protected MvxAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected Context Context { get; }

        public IMvxAndroidBindingContext BindingContext { get; }

        public int ItemTemplateId { get; set; }

        public virtual IEnumerable ItemsSource
        {
            get => _itemsSource;
            set => SetItemsSource(value);
        }

        protected virtual void SetItemsSource(IEnumerable value)
        {
            MvxItemTemplate.Watch(_itemsSource, value, OnCollectionChanged);
            _itemsSource = value;
            NotifyDataSetChanged();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();

        public override int Count => _itemsSource?.Cast<object>().Count() ?? 0;

        public virtual int GetPosition(object item) => _itemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;

        public virtual object GetRawItem(int position) => _itemsSource?.Cast<object>().ElementAtOrDefault(position);

        public override Java.Lang.Object GetItem(int position) => new MvxJavaContainer(GetRawItem(position));

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
            => GetBindableView(convertView, GetRawItem(position), parent, ItemTemplateId);

        protected virtual View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            var view = convertView as MvxListItemView;
            if (view == null || view.TemplateId != templateId)
                view = new MvxListItemView(Context ?? parent?.Context, BindingContext, templateId, parent);
            view.DataContext = dataContext;
            return view;
        }
    }

    /// <summary>Holds a .NET object where Android asks for a Java one.</summary>
    public class MvxJavaContainer : Java.Lang.Object
    {
        public MvxJavaContainer(object obj) => Object = obj;

        public object Object { get; }
    }

    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context, MvxItemTemplate.ContextFor(context)))
        {
        }

        public MvxListView(Context context, IAttributeSet attrs, MvxAdapter adapter) : base(context, attrs)
        {
            adapter.ItemTemplateId = MvxItemTemplate.Read(attrs);
            Adapter = adapter;
            base.ItemClick += (sender, e) => MvxItemTemplate.Execute(ItemClick, (Adapter as MvxAdapter)?.GetRawItem(e.Position));
        }

        public IEnumerable ItemsSource
        {
            get => (Adapter as MvxAdapter)?.ItemsSource;
            set => ((MvxAdapter)Adapter).ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => (Adapter as MvxAdapter)?.ItemTemplateId ?? 0;
            set => ((MvxAdapter)Adapter).ItemTemplateId = value;
        }

        public new ICommand ItemClick { get; set; }
    }

    /// <summary>A list of groups; only its ItemsSource and templates are kept, as a plain list of groups.</summary>
    public class MvxExpandableListView : MvxListView
    {
        public MvxExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>A linear layout with one bound item template per item of ItemsSource.</summary>
    public class MvxLinearLayout : LinearLayout
    {
        private readonly MvxAdapter _adapter;

        public MvxLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _adapter = new MvxAdapter(context, MvxItemTemplate.ContextFor(context)) { ItemTemplateId = MvxItemTemplate.Read(attrs) };
        }

        public int ItemTemplateId
        {
            get => _adapter.ItemTemplateId;
            set => _adapter.ItemTemplateId = value;
        }

        public IEnumerable ItemsSource
        {
            get => _adapter.ItemsSource;
            set
            {
                _adapter.ItemsSource = value;
                RemoveAllViews();
                for (var i = 0; i < _adapter.Count; i++)
                    AddView(_adapter.GetView(i, null, this));
            }
        }
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int ItemTemplateId { get; set; }
        int GetItemViewType(object forItemObject);
        int GetItemLayoutId(int fromViewType);
    }

    public class MvxDefaultTemplateSelector : IMvxTemplateSelector
    {
        public MvxDefaultTemplateSelector(int itemTemplateId) => ItemTemplateId = itemTemplateId;

        public int ItemTemplateId { get; set; }

        public int GetItemViewType(object forItemObject) => 0;

        public int GetItemLayoutId(int fromViewType) => ItemTemplateId;
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    public class MvxRecyclerViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView) => BindingContext = context;

        public IMvxAndroidBindingContext BindingContext { get; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public ICommand Click { get; set; }

        public virtual void OnAttachedToWindow()
        {
        }

        public virtual void OnDetachedFromWindow()
        {
        }

        public virtual void OnViewRecycled()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                BindingContext.ClearAllBindings();
            base.Dispose(disposing);
        }
    }

    public class MvxRecyclerAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        private IEnumerable _itemsSource;
        private IMvxTemplateSelector _itemTemplateSelector;

        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext) => BindingContext = bindingContext;

        protected MvxRecyclerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public IMvxAndroidBindingContext BindingContext { get; }

        public ICommand ItemClick { get; set; }

        public IMvxTemplateSelector ItemTemplateSelector
        {
            get => _itemTemplateSelector;
            set
            {
                _itemTemplateSelector = value;
                if (_itemsSource != null)
                    NotifyDataSetChanged();
            }
        }

        public int ItemTemplateId
        {
            get => ItemTemplateSelector?.ItemTemplateId ?? 0;
            set
            {
                if (ItemTemplateSelector == null)
                    ItemTemplateSelector = new MvxDefaultTemplateSelector(value);
                else
                    ItemTemplateSelector.ItemTemplateId = value;
            }
        }

        public virtual IEnumerable ItemsSource
        {
            get => _itemsSource;
            set => SetItemsSource(value);
        }

        protected virtual void SetItemsSource(IEnumerable value)
        {
            Platforms.Android.Binding.Views.MvxItemTemplate.Watch(_itemsSource, value, OnCollectionChanged);
            _itemsSource = value;
            NotifyDataSetChanged();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();

        public override int ItemCount => _itemsSource?.Cast<object>().Count() ?? 0;

        public virtual object GetItem(int position) => _itemsSource?.Cast<object>().ElementAtOrDefault(position);

        public override long GetItemId(int position) => position;

        /// <summary>The item's layout id, as the selector maps its view type (adapters inflate the view type they get).</summary>
        public override int GetItemViewType(int position) => ItemTemplateSelector?.GetItemLayoutId(ItemTemplateSelector.GetItemViewType(GetItem(position))) ?? 0;

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            var holder = new MvxRecyclerViewHolder(InflateViewForHolder(parent, viewType, itemBindingContext), itemBindingContext);
            holder.ItemView.Click += (sender, e) => ExecuteCommandOnItem(ItemClick, holder.DataContext);
            return holder;
        }

        protected virtual View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
            => bindingContext.BindingInflate(viewType, parent, false);

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            if (holder is MvxRecyclerViewHolder bindable)
                bindable.DataContext = GetItem(position);
        }

        public override void OnViewAttachedToWindow(Android.Support.V7.Widget.RecyclerView.ViewHolder holder)
            => (holder as MvxRecyclerViewHolder)?.OnAttachedToWindow();

        public override void OnViewDetachedFromWindow(Android.Support.V7.Widget.RecyclerView.ViewHolder holder)
            => (holder as MvxRecyclerViewHolder)?.OnDetachedFromWindow();

        public override void OnViewRecycled(Android.Support.V7.Widget.RecyclerView.ViewHolder holder)
            => (holder as MvxRecyclerViewHolder)?.OnViewRecycled();

        protected virtual void ExecuteCommandOnItem(ICommand command, object itemDataContext)
        {
            if (command != null && itemDataContext != null && command.CanExecute(itemDataContext))
                command.Execute(itemDataContext);
        }
    }

    public class MvxRecyclerView : Android.Support.V7.Widget.RecyclerView
    {
        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var adapter = new MvxRecyclerAdapter(Platforms.Android.Binding.Views.MvxItemTemplate.ContextFor(context));
            var template = Platforms.Android.Binding.Views.MvxItemTemplate.Read(attrs);
            if (template != 0)
                adapter.ItemTemplateId = template;
            Adapter = adapter;
            SetLayoutManager(new LinearLayoutManager(context));
        }

        public new MvxRecyclerAdapter Adapter
        {
            get => GetAdapter() as MvxRecyclerAdapter;
            set
            {
                var old = Adapter;
                if (value != null && old != null)
                {
                    if (value.ItemTemplateSelector == null)
                        value.ItemTemplateSelector = old.ItemTemplateSelector;
                    if (value.ItemClick == null)
                        value.ItemClick = old.ItemClick;
                    if (value.ItemsSource == null && old.ItemsSource != null)
                        value.ItemsSource = old.ItemsSource;
                }
                SetAdapter(value);
            }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => Adapter?.ItemTemplateId ?? 0;
            set => Adapter.ItemTemplateId = value;
        }

        public IMvxTemplateSelector ItemTemplateSelector
        {
            get => Adapter?.ItemTemplateSelector;
            set => Adapter.ItemTemplateSelector = value;
        }

        public ICommand ItemClick
        {
            get => Adapter?.ItemClick;
            set => Adapter.ItemClick = value;
        }
    }
}
