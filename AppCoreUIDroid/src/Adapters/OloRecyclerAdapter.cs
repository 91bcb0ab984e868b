/*
 * RecyclerView adapter on MvvmCross that lets callers rewrite the items source through an optional
 * modifier and observe three item stages through events: view inflated, data bound and clicked.
 * Each view holder it creates listens to its item view's click and raises the adapter's click
 * event with position, data context and view. The adapter listens to that event itself and runs
 * the command its template selector picks for the clicked item. Dispose on the holder and on the
 * adapter removes these handlers.
 */
using System;
using System.Collections;
using System.Windows.Input;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace AppCoreUI.Droid.Adapters
{
    [Preserve(AllMembers = true)]
    public class OloRecyclerAdapter : MvxRecyclerAdapter
    {
        /// <summary>
        /// Optional; when it is null or returns null, ItemsSource stores the assigned value
        /// unchanged.
        /// </summary>
        private IAdapterSourceModifier _sourceModifier;

        public event EventHandler<RecyclerViewItemInflatedEventArgs> OnItemViewInflated;
        public event EventHandler<RecyclerViewItemEventArgs> OnItemViewDataBound;
        public event EventHandler<RecyclerViewItemEventArgs> OnItemViewClicked;

        public OloRecyclerAdapter(IMvxAndroidBindingContext bindingContext, IAdapterSourceModifier modifier = null) : base(bindingContext)
        {
            _sourceModifier = modifier;
            // Subscribed in the constructor, so the item command runs before any click handler
            // that callers add later.
            OnItemViewClicked += ExecuteItemClickCommand;
        }

        protected OloRecyclerAdapter(IntPtr javaRef, JniHandleOwnership transfer) : base(javaRef, transfer)
        {
        }

        /// <summary>
        /// Hides the base property with a narrower type; a selector that is not an
        /// ICommandTemplateSelector reads back as null here.
        /// </summary>
        public new ICommandTemplateSelector ItemTemplateSelector { get => base.ItemTemplateSelector as ICommandTemplateSelector; set => base.ItemTemplateSelector = value; }

        public override IEnumerable ItemsSource { get => base.ItemsSource; set => base.ItemsSource = _sourceModifier?.OnItemsSourceUpdated(value) ?? value; }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder gets its own binding context, keeping its bindings apart from other
            // rows, while sharing the adapter's layout inflater holder.
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            return new OloRecyclerViewHolder(InflateViewForHolder(parent, viewType, bindingContext), bindingContext, this);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The base call binds the item first, so OnItemViewDataBound subscribers already see
            // the new DataContext.
            base.OnBindViewHolder(holder, position);

            var viewHolder = holder as MvxRecyclerViewHolder;

            OnItemViewDataBound?.Invoke(
                this,
                new RecyclerViewItemEventArgs(position, viewHolder.DataContext, viewHolder.ItemView));
        }

        protected override View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
        {
            // viewType is used as the layout resource id, which is also what OnItemViewInflated
            // reports as LayoutId; the view is inflated without attaching it to parent.
            var view = bindingContext.BindingInflate(viewType, parent, false);
            OnItemViewInflated?.Invoke(
                this,
                new RecyclerViewItemInflatedEventArgs(view, viewType));

            return view;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnItemViewClicked -= ExecuteItemClickCommand;
            }

            base.Dispose(disposing);
        }

        private void ExecuteItemClickCommand(object sender, RecyclerViewItemEventArgs args)
        {
            // Needs ItemTemplateSelector to be an ICommandTemplateSelector; otherwise the property
            // is null and this call throws.
            ExecuteCommandOnItem(ItemTemplateSelector.GetItemCommand(args.Data), args.Data);
        }

        public class OloRecyclerViewHolder : MvxRecyclerViewHolder
        {
            private readonly OloRecyclerAdapter _adapter;
            public OloRecyclerViewHolder(View view, IMvxAndroidBindingContext bindingContext, OloRecyclerAdapter adapter) : base(view, bindingContext)
            {
                _adapter = adapter;

                // Subscribed once per holder rather than per bind, so a recycled holder keeps one
                // handler and reports whatever item it holds at click time.
                view.Click += ViewClicked;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && ItemView != null)
                {
                    ItemView.Click -= ViewClicked;
                }

                base.Dispose(disposing);
            }

            private void ViewClicked(Object sender, EventArgs args)
            {
                _adapter?.OnItemViewClicked?.Invoke(
                    _adapter,
                    new RecyclerViewItemEventArgs(this.AdapterPosition, this.DataContext, this.ItemView));
            }
        }
    }

    #region EventArgs
    [Preserve(AllMembers = true)]
    public class RecyclerViewItemEventArgs : EventArgs
    {
        public int Position { get; }
        public object Data { get; }
        public View View { get; }

        public RecyclerViewItemEventArgs(int position, object data, View view)
        {
            Position = position;
            Data = data;
            View = view;
        }
    }

    [Preserve(AllMembers = true)]
    public class RecyclerViewItemInflatedEventArgs : EventArgs
    {
        public View View { get; }
        public int LayoutId { get; }

        public RecyclerViewItemInflatedEventArgs(View view, int layoutId)
        {
            View = view;
            LayoutId = layoutId;
        }
    }
    #endregion
}
