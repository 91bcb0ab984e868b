using System.Collections;
using Android.Content;
using Android.Util;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.Views;

namespace AppCoreUI.Droid.Views
{
    /// <summary>
    /// A table whose rows come from ItemsSource (its default binding): one row per item, made from
    /// ItemTemplateId and bound to the item. Setting ItemsSource again rebuilds the rows.
    /// </summary>
    public class OloTableLayout : TableLayout
    {
        private readonly MvxAdapter _adapter;

        public OloTableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _adapter = new MvxAdapter(context);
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
                for (var position = 0; position < _adapter.Count; position++)
                {
                    AddView(_adapter.GetView(position, null, this));
                }
            }
        }
    }
}
