/*
 * Binds MvvmCross items to RecyclerView rows, choosing each row's layout through an ILayoutMapper
 * and raising events when a row view is inflated, data-bound or clicked. The mapper's result for a
 * position becomes the view type, which OnCreateViewHolder passes on as the layout resource to
 * inflate. Each holder is the private ViewHolder, which subscribes to its view's Click and removes
 * that handler on disposal.
 */
using System;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using AppCore;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace AppCoreUI.Droid.Adapters
{
    /// <summary>
    /// Simple RecyclerView adapter that is ignorant towards different layouts.
    /// We don't want RecyclerView creep in AppCore.
    /// </summary>
    [Obsolete("Use OloRecyclerAdapter instead")]
    public class SimpleRecyclerAdapter : MvxRecyclerAdapter
    {
        public class ViewInflatedEventArgs : EventArgs
        {
            public View View { get; }
            public int LayoutId { get; }

            public ViewInflatedEventArgs(View view, int layoutId)
            {
                View = view;
                LayoutId = layoutId;
            }
        }

        public class RecyclerViewEventArgs : EventArgs
        {
            public int Position { get; }
            public object Data { get; }
            public View View { get; }

            public RecyclerViewEventArgs(int position, object data, View view)
            {
                Position = position;
                Data = data;
                View = view;
            }
        }

        /// <summary>
        /// Maps adapter positions to layout resource ids; it is set once in the constructor.
        /// </summary>
        private ILayoutMapper _layoutMapper;

        public event EventHandler<ViewInflatedEventArgs> OnViewInflated;
        public event EventHandler<RecyclerViewEventArgs> OnViewDataBound;
        public event EventHandler<RecyclerViewEventArgs> OnViewClicked;

        protected Color? BackgroundColor { get; }


        [Obsolete("Use OloRecyclerAdapter instead", false)]
        public SimpleRecyclerAdapter(IMvxAndroidBindingContext bindingContext, ILayoutMapper layoutMapper) :
            base(bindingContext)
        {
            _layoutMapper = layoutMapper;
        }

        /// <summary>
        /// Rows with the same layout id share a view type, so RecyclerView reuses their holders
        /// across positions.
        /// </summary>
        public override int GetItemViewType(int position) => _layoutMapper.LayoutForPosition(position);

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder gets its own binding context, reusing the adapter's layout inflater
            // holder.
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            return new ViewHolder(InflateViewForHolder(parent, viewType, bindingContext), bindingContext, this);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The base method only applies data binding.
            // Not using the event since it's not wired yet.
            base.OnBindViewHolder(holder, position);
            // Holders here come from OnCreateViewHolder, so the cast yields the ViewHolder and its
            // bound DataContext.
            var viewHolder = holder as MvxRecyclerViewHolder;
            OnViewDataBound?.Invoke(this, new RecyclerViewEventArgs(position, viewHolder.DataContext, viewHolder.ItemView));
        }

        protected override View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
        {
            // attachToRoot is false because RecyclerView adds the item view to the parent itself.
            var inflatedView = bindingContext.BindingInflate(viewType, parent, false);
            OnViewInflated?.Invoke(this, new ViewInflatedEventArgs(inflatedView, viewType));
            return inflatedView;
        }

        /// <summary>
        /// Custom VH to unwire events automatically.
        /// </summary>
        private class ViewHolder : MvxRecyclerViewHolder
        {
            private readonly SimpleRecyclerAdapter _adapter;

            public ViewHolder(View view, IMvxAndroidBindingContext bindingContext, SimpleRecyclerAdapter adapter)
                : base(view, bindingContext)
            {
                _adapter = adapter;
                // Subscribed once per holder, not per bind, so recycled holders don't stack
                // handlers.
                view.Click += ViewClicked;
            }

            protected override void Dispose(bool disposing)
            {
                // Skipped when finalizing, since ItemView may already be gone.
                if (disposing && ItemView != null)
                {
                    ItemView.Click -= ViewClicked;
                }

                base.Dispose(disposing);
            }

            private void ViewClicked(object sender, EventArgs args)
            {
                // AdapterPosition is read at click time, so it reflects moves or inserts since the
                // row was bound.
                _adapter.OnViewClicked?.Invoke(_adapter, new RecyclerViewEventArgs(AdapterPosition, DataContext, ItemView));
            }
        }
    }
}
