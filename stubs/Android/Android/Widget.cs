// Stand-in for Android.Widget and Android.Text: widgets keep their text, state and children; text,
// check, progress and query changes raise the events Android raises, and a seek bar follows a drag;
// list views ask their adapter for every row at once. Nothing is measured or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence { }

    /// <summary>
    /// Unlike Android's Editable, which can be changed in place, this one holds a fixed copy of the
    /// text and only gives it back through ToString.
    /// </summary>
    internal sealed class Editable : Java.Lang.Object, IEditable
    {
        readonly string _text;
        public Editable(string text) { _text = text; }
        public override string ToString() => _text;
    }

    public interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    [Flags]
    public enum InputTypes { ClassText = 1, ClassNumber = 2, TextVariationPassword = 128 }

    public interface IInputFilter { }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }
}

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class TextView : View
    {
        string _text = "";
        IInputFilter[] _filters = new IInputFilter[0];
        Drawable[] _compoundDrawables = new Drawable[4];
        readonly List<ITextWatcher> _watchers = new List<ITextWatcher>();

        public TextView(Context context) : this(context, null) { }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (!(attrs is XmlAttributeSet xml))
                return;
            _text = ResourceStore.Text(xml.Android("text")) ?? "";
            Hint = ResourceStore.Text(xml.Android("hint"));
            // Only a literal color or an @color/ reference is read here; Android also resolves
            // theme attributes and color state lists for textColor.
            if (xml.Android("textColor") is string color && (color.StartsWith("#", StringComparison.Ordinal) || color.StartsWith("@color/", StringComparison.Ordinal)))
                SetTextColor(ResourceStore.ParseColor(color));
        }

        protected TextView(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public string Hint { get; set; }
        public InputTypes InputType { get; set; }
        /// <summary>
        /// The default text color here is plain black, while Android takes it from the theme's text
        /// appearance.
        /// </summary>
        public ColorStateList TextColors { get; private set; } = new ColorStateList(new[] { new int[0] }, new[] { (int)Color.Black });

        /// <summary>Setting the text applies the length filters and raises the text-change events, as typing would, as one UI operation.</summary>
        public string Text
        {
            get => _text;
            set => Looper.Run(() =>
            {
                var old = _text;
                var text = value ?? "";
                foreach (var filter in _filters.OfType<InputFilterLengthFilter>())
                    text = text.Length > filter.Max ? text.Substring(0, filter.Max) : text;
                var before = new Java.Lang.String(old);
                foreach (var watcher in _watchers.ToArray())
                    watcher.BeforeTextChanged(before, 0, old.Length, text.Length);
                BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, text.Length));
                _text = text;
                var now = new Java.Lang.String(text);
                foreach (var watcher in _watchers.ToArray())
                    watcher.OnTextChanged(now, 0, old.Length, text.Length);
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
                var editable = new Editable(text);
                foreach (var watcher in _watchers.ToArray())
                    watcher.AfterTextChanged(editable);
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
            });
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void AddTextChangedListener(ITextWatcher watcher) => _watchers.Add(watcher);
        public void RemoveTextChangedListener(ITextWatcher watcher) => _watchers.Remove(watcher);

        public Typeface Typeface { get; private set; }
        public void SetTypeface(Typeface typeface) => Typeface = typeface;
        public void SetTextColor(Color color) => TextColors = new ColorStateList(new[] { new int[0] }, new[] { (int)color });
        public void SetFilters(IInputFilter[] filters) => _filters = filters ?? new IInputFilter[0];
        public IInputFilter[] GetFilters() => _filters;

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) =>
            _compoundDrawables = new[] { left, top, right, bottom };

        public Drawable[] GetCompoundDrawables() => (Drawable[])_compoundDrawables.Clone();

        /// <summary>Raises EditorAction as the keyboard's action key would.</summary>
        public void OnEditorAction(ImeAction actionCode) => Looper.Run(() => EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null)));

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int SelectionStart { get; private set; }

        /// <summary>
        /// Any index is stored here; Android's EditText throws IndexOutOfBoundsException when the
        /// index lies outside the text.
        /// </summary>
        public void SetSelection(int index) => SelectionStart = index;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected Button(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class CompoundButton : Button
    {
        bool _checked;

        public CompoundButton(Context context) : this(context, null) { }

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _checked = (attrs as XmlAttributeSet)?.Android("checked") == "true";
            // Clickable unless the layout says otherwise, as the platform's check box and switch styles make it.
            Clickable = (attrs as XmlAttributeSet)?.Android("clickable") != "false";
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public Drawable ButtonDrawable { get; private set; }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void SetButtonDrawable(Drawable drawable) => ButtonDrawable = drawable;
        public void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Looper.Run(Toggle);
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context) { }
        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Checked { get; set; }
        public int CheckMarkResource { get; private set; }

        public void SetCheckMarkDrawable(int resId) => CheckMarkResource = resId;
        public void Toggle() => Checked = !Checked;
    }

    public class ImageView : View
    {
        public ImageView(Context context) : this(context, null) { }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var src = (attrs as XmlAttributeSet)?.Android("src");
            if (src != null && src.StartsWith("@drawable/", StringComparison.Ordinal))
                Drawable = ResourceStore.Drawable(Resources, src.Substring("@drawable/".Length));
        }

        protected ImageView(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Drawable Drawable { get; private set; }
        public ColorStateList ImageTintList { get; set; }

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetImageResource(int resId) => Drawable = Resources.GetDrawable(resId);
        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(Resources, bm);
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Space : View
    {
        public Space(Context context) : base(context) { }
        public Space(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : this(context, null) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if ((attrs as XmlAttributeSet)?.Android("orientation") == "vertical")
                Orientation = Orientation.Vertical;
        }

        protected LinearLayout(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Orientation Orientation { get; set; }

        /// <summary>
        /// Always wrap-content in both directions here; Android's LinearLayout gives match-parent
        /// width when it is vertical.
        /// </summary>
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public float Weight { get; set; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected FrameLayout(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        int _progress;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Lowering Max here leaves a larger Progress as it is, while Android clamps the progress
        /// to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; }
        public Drawable ProgressDrawable { get; set; } = new Drawable();

        public int Progress
        {
            get => _progress;
            set => SetProgress(value, false);
        }

        internal void SetProgress(int value, bool fromUser)
        {
            var progress = Math.Max(0, Math.Min(Max, value));
            if (progress == _progress)
                return;
            _progress = progress;
            OnProgressSet(fromUser);
        }

        internal virtual void OnProgressSet(bool fromUser) { }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable Thumb { get; set; } = new Drawable();

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        internal override void OnProgressSet(bool fromUser) => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));

        /// <summary>
        /// A drag: the touch down starts tracking, the touch's x sets the progress (the track is laid
        /// out one pixel per step, as nothing is measured), and the touch up or cancel ends tracking.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
                return false;
            if (e.Action == MotionEventActions.Down)
                StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            if (e.Action != MotionEventActions.Cancel)
                SetProgress((int)Math.Round(e.GetX()), true);
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
                StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
            return true;
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }
    }

    public class SearchView : LinearLayout
    {
        readonly EditText _query;

        public SearchView(Context context) : this(context, null) { }

        /// <summary>Holds its query field as a child, as Android's does.</summary>
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _query = new EditText(context);
            _query.TextChanged += (s, e) => QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, _query.Text));
            // Any editor action submits here, even with blank text, and Handled is ignored;
            // Android's SearchView submits only a query with non-blank text.
            _query.EditorAction += (s, e) => QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, _query.Text));
            AddView(_query);
        }

        public string Query => _query.Text;
        public string QueryHint => _query.Hint;
        public bool SubmitButtonEnabled { get; set; }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public void SetQueryHint(string hint) => _query.Hint = hint;

        public void SetQuery(string query, bool submit)
        {
            _query.Text = query;
            if (submit)
                Looper.Run(() => QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, Query)));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }
    }

    public interface IAdapter
    {
        int Count { get; }
        bool HasStableIds { get; }
        bool IsEmpty { get; }
        int ViewTypeCount { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        readonly List<DataSetObserver> _observers = new List<DataSetObserver>();

        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public abstract int Count { get; }
        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public virtual int ViewTypeCount => 1;
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public virtual int GetItemViewType(int position) => 0;
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual bool AreAllItemsEnabled() => true;
        public virtual bool IsEnabled(int position) => true;

        public virtual void RegisterDataSetObserver(DataSetObserver observer) { lock (_observers) _observers.Add(observer); }
        public virtual void UnregisterDataSetObserver(DataSetObserver observer) { lock (_observers) _observers.Remove(observer); }

        public virtual void NotifyDataSetChanged()
        {
            foreach (var observer in Observers())
                observer.OnChanged();
        }

        public virtual void NotifyDataSetInvalidated()
        {
            foreach (var observer in Observers())
                observer.OnInvalidated();
        }

        DataSetObserver[] Observers() { lock (_observers) return _observers.ToArray(); }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Fixed at zero, which fits this stub only because every row is held as a child; Android
        /// gives the adapter position of the first row on screen.
        /// </summary>
        public int FirstVisiblePosition => 0;

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        /// <summary>Raises ItemClick as a tap on the row would.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
                return false;
            Looper.Run(() => ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id)));
            return true;
        }

        /// <summary>A long press on a row raises ItemLongClick, as a list view does.</summary>
        public override bool ShowContextMenuForChild(View originalView)
        {
            var row = originalView;
            while (row != null && row.Parent != this)
                row = row.Parent as View;
            var position = row == null ? -1 : IndexOfChild(row);
            if (position < 0 || ItemLongClick == null)
                return base.ShowContextMenuForChild(originalView);
            // The id passed is the position, not the adapter's GetItemId as on Android, and
            // Handled starts true, so the press counts as handled unless a handler sets it false;
            // Android uses the listener's answer.
            var args = new ItemLongClickEventArgs(true, this, row, position, position);
            Looper.Run(() => ItemLongClick?.Invoke(this, args));
            return args.Handled;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public class ListView : AdapterView
    {
        IListAdapter _adapter;
        readonly Observer _observer;

        public ListView(Context context) : this(context, null) { }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _observer = new Observer(this);
        }

        /// <summary>Every row is asked of the adapter and held as a child, now and on each data change.</summary>
        public virtual IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter?.UnregisterDataSetObserver(_observer);
                _adapter = value;
                _adapter?.RegisterDataSetObserver(_observer);
                Populate();
            }
        }

        void Populate() => Looper.Run(() =>
        {
            var old = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();
            RemoveAllViews();
            for (var i = 0; _adapter != null && i < _adapter.Count; i++)
                AddView(_adapter.GetView(i, i < old.Count ? old[i] : null, this));
        });

        sealed class Observer : DataSetObserver
        {
            readonly ListView _list;
            public Observer(ListView list) { _list = list; }
            public override void OnChanged() => _list.Populate();
            public override void OnInvalidated() => _list.Populate();
        }
    }
}
