// Stand-in for Android.Views: views keep what is set on them and never draw; the layout inflater reads
// the app's layout file for an id (Resources/layout/<name>.xml) and builds the views it names, with
// their ids and attributes, so FindViewById finds what the layout holds. Menus are read from
// Resources/menu/<name>.xml. A touch dispatched to a view goes to its Touch handlers, then to OnTouchEvent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views.Accessibility;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Views here are plain objects: a ViewGroup keeps its children in a list and sets each child's
    /// Parent, and searches by id or tag walk that tree depth first. The inflater loads layout XML
    /// through ResourceStore and asks Factory2, then Factory, to create each element. Failing that,
    /// it resolves the element name to a View type by reflection and calls its (Context,
    /// IAttributeSet) constructor, or its (Context) one. Each child is built, given layout
    /// parameters that its parent derives from the child's layout_ attributes, and added, and then
    /// OnFinishInflate runs on the parent. Clicks, long clicks, touches and menu selections reach
    /// their handlers through Looper.Run.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum LayerType { None = 0, Software = 1, Hardware = 2 }

    public enum ImportantForAccessibility { Auto = 0, Yes = 1, No = 2, NoHideDescendants = 4 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Top = 48, Bottom = 80,
        Start = 8388611, End = 8388613,
    }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    [Flags]
    public enum MetaKeyStates { None = 0 }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        protected ContextThemeWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class InflateException : Exception
    {
        public InflateException(string message, Exception inner = null) : base(message, inner) { }
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }
        bool ShowContextMenuForChild(View originalView);
    }

    public abstract class InputEvent : Java.Lang.Object { }

    public class KeyEvent : InputEvent
    {
        public KeyEvent(KeyEventActions action, int code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public int KeyCode { get; }
    }

    /// <summary>A touch at a point of the view it is dispatched to.</summary>
    public class MotionEvent : InputEvent
    {
        readonly float _x, _y;

        MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Only the action and coordinates are kept; downTime, eventTime and metaState are dropped,
        /// so nothing on the event reports them, unlike Android's MotionEvent, which stores them.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState) => new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }
        public float GetX() => _x;
        public float GetY() => _y;
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        public static readonly Property ScaleXs = new Property("scaleX");
        public static readonly Property ScaleYs = new Property("scaleY");

        Dictionary<int, Java.Lang.Object> _keyedTags;
        EventHandler _click;
        IOnClickListener _clickListener;
        AccessibilityDelegate _accessibilityDelegate;

        public View(Context context) : this(context, null) { }

        public View(Context context, IAttributeSet attrs)
        {
            Context = context;
            if (attrs is XmlAttributeSet xml)
                ReadAttributes(xml);
        }

        protected View(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        void ReadAttributes(XmlAttributeSet attrs)
        {
            if (attrs.Android("id") is string id)
                Id = ResourceStore.ParseId(id);
            switch (attrs.Android("visibility"))
            {
                case "gone": Visibility = ViewStates.Gone; break;
                case "invisible": Visibility = ViewStates.Invisible; break;
            }
            if (attrs.Android("tag") is string tag)
                Tag = ResourceStore.Text(tag);
            ContentDescription = ResourceStore.Text(attrs.Android("contentDescription"));
            Enabled = attrs.Android("enabled") != "false";
            Clickable = attrs.Android("clickable") == "true";
            Focusable = attrs.Android("focusable") == "true";
            switch (attrs.Android("importantForAccessibility"))
            {
                case "yes": ImportantForAccessibility = ImportantForAccessibility.Yes; break;
                case "no": ImportantForAccessibility = ImportantForAccessibility.No; break;
                case "noHideDescendants": ImportantForAccessibility = ImportantForAccessibility.NoHideDescendants; break;
            }
            var background = attrs.Android("background");
            if (background != null && background.StartsWith("@drawable/", StringComparison.Ordinal))
                Background = ResourceStore.Drawable(Resources, background.Substring("@drawable/".Length));
            else if (background != null && (background.StartsWith("#", StringComparison.Ordinal) || background.StartsWith("@color/", StringComparison.Ordinal)))
                Background = new ColorDrawable(ResourceStore.ParseColor(background));
        }

        public Context Context { get; }
        public Resources Resources => Context?.Resources ?? Resources.System;
        public int Id { get; set; } = NoId;
        public ViewStates Visibility { get; set; }
        public Drawable Background { get; set; }
        public string ContentDescription { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool Selected { get; set; }
        public ImportantForAccessibility ImportantForAccessibility { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public int LabelFor { get; set; }
        public float Alpha { get; set; } = 1f;
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        /// <summary>Nothing is measured or laid out: sizes and positions stay 0.</summary>
        public int Width => 0;
        public int Height => 0;
        public int Left => 0;
        public int Top => 0;
        public bool IsLaidOut => false;
        public bool IsAccessibilityFocused => false;
        public IBinder WindowToken => null;

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public LayerType LayerType { get; private set; }
        public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

        public Java.Lang.Object GetTag(int key) => _keyedTags != null && _keyedTags.TryGetValue(key, out var tag) ? tag : null;
        public void SetTag(int key, Java.Lang.Object tag) => (_keyedTags ?? (_keyedTags = new Dictionary<int, Java.Lang.Object>()))[key] = tag;

        public event EventHandler Click
        {
            add { _click += value; Clickable = true; }
            remove { _click -= value; }
        }

        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;

        public void SetOnClickListener(IOnClickListener listener)
        {
            _clickListener = listener;
            Clickable = true;
        }

        /// <summary>Calls the click listeners, as a tap would.</summary>
        public virtual bool PerformClick()
        {
            if (_click == null && _clickListener == null)
                return false;
            Looper.Run(() =>
            {
                _clickListener?.OnClick(this);
                _click?.Invoke(this, EventArgs.Empty);
            });
            return true;
        }

        /// <summary>
        /// Calls the long-click listeners, as a long press would; one they leave unhandled asks the
        /// views around for a context menu, which a list answers with its ItemLongClick for the row.
        /// </summary>
        public virtual bool PerformLongClick()
        {
            var args = new LongClickEventArgs(true);
            Looper.Run(() => LongClick?.Invoke(this, args));
            return LongClick != null && args.Handled || Parent?.ShowContextMenuForChild(this) == true;
        }

        /// <summary>Hands a touch to the Touch handlers, then, unless they took it, to OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => Looper.Run(() =>
        {
            var args = new TouchEventArgs(true, e);
            // Touch handlers run here even on a disabled view, whereas Android calls a view's
            // touch listener only while the view is enabled.
            Touch?.Invoke(this, args);
            return Touch != null && args.Handled || OnTouchEvent(e);
        });

        /// <summary>
        /// Always false here, so a touch that no Touch handler takes is reported unhandled;
        /// Android's default OnTouchEvent consumes touches on a clickable view and performs the
        /// click when the finger lifts.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// The delegate is stored but nothing here ever calls it, whereas Android consults it when
        /// it builds accessibility node info and events for the view.
        /// </summary>
        public void SetAccessibilityDelegate(AccessibilityDelegate accessibilityDelegate) => _accessibilityDelegate = accessibilityDelegate;
        /// <summary>
        /// This and SendAccessibilityEvent do nothing in this stub; Android sends these events on
        /// to the accessibility services.
        /// </summary>
        public void AnnounceForAccessibility(string text) { }
        public void SendAccessibilityEvent(EventTypes eventType) { }
        public virtual void RequestLayout() { }
        public void Invalidate() { }
        /// <summary>
        /// Returns Focusable alone and ignores visibility, whereas Android refuses focus to a view
        /// that is not visible.
        /// </summary>
        public bool RequestFocus() => Focusable;

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View FindViewTraversal(int id) => id == Id ? this : null;

        public View FindViewWithTag(Java.Lang.Object tag) => tag == null ? null : FindViewWithTagTraversal(tag);

        internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag) => tag.Equals(Tag) ? this : null;

        /// <summary>Called by the inflater once the view and its children are built.</summary>
        protected internal virtual void OnFinishInflate() { }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public class AccessibilityDelegate : Java.Lang.Object
        {
            public virtual void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info) { }
            public virtual void OnInitializeAccessibilityEvent(View host, AccessibilityEvent e) { }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewGroup(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        IViewParent IViewParent.Parent => Parent;

        public virtual bool ShowContextMenuForChild(View originalView) => Parent?.ShowContextMenuForChild(originalView) == true;

        public int ChildCount => _children.Count;
        public Android.Animation.LayoutTransition LayoutTransition { get; set; }

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        public int IndexOfChild(View child) => _children.IndexOf(child);

        public void AddView(View child) => AddView(child, -1);
        public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            // Android reports this case as Java.Lang.IllegalStateException with the same message;
            // here it is a .NET InvalidOperationException, so a catch written for the Java type
            // would not see it.
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. Call RemoveView() on the child's parent first.");
            child.LayoutParameters = @params;
            child.Parent = this;
            _children.Insert(index < 0 || index > _children.Count ? _children.Count : index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (_children.Remove(view))
                view.Parent = null;
        }

        public void RemoveViewAt(int index) => RemoveView(GetChildAt(index));

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children)
                child.Parent = null;
            _children.Clear();
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        /// <summary>The layout_ attributes of a child element, in this group's kind of layout parameters.</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            var result = GenerateDefaultLayoutParams();
            if (!(attrs is XmlAttributeSet xml))
                return result;
            result.Width = Dimension(xml.Android("layout_width"), result.Width);
            result.Height = Dimension(xml.Android("layout_height"), result.Height);
            if (result is MarginLayoutParams margins)
            {
                var all = Dimension(xml.Android("layout_margin"), 0);
                margins.LeftMargin = Dimension(xml.Android("layout_marginLeft") ?? xml.Android("layout_marginStart"), all);
                margins.TopMargin = Dimension(xml.Android("layout_marginTop"), all);
                margins.RightMargin = Dimension(xml.Android("layout_marginRight") ?? xml.Android("layout_marginEnd"), all);
                margins.BottomMargin = Dimension(xml.Android("layout_marginBottom"), all);
            }
            return result;
        }

        static int Dimension(string value, int fallback)
        {
            if (value == null)
                return fallback;
            if (value == "match_parent" || value == "fill_parent")
                return LayoutParams.MatchParent;
            if (value == "wrap_content")
                return LayoutParams.WrapContent;
            // Units are dropped: "16dp" keeps "16" and gives 16 on every screen, where Android
            // scales dp and sp by display density. "@dimen/gap" keeps nothing, fails to parse and
            // gives the fallback, where Android would look the dimension up.
            var digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            return float.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number) ? (int)number : fallback;
        }

        internal override View FindViewTraversal(int id)
        {
            if (id == Id)
                return this;
            foreach (var child in _children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            if (tag.Equals(Tag))
                return this;
            foreach (var child in _children)
            {
                var found = child.FindViewWithTagTraversal(tag);
                if (found != null)
                    return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        /// <summary>Kept; no layout pass ever runs, so they are not called.</summary>
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Add(listener);
        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Remove(listener);
        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Remove(listener);

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }

    public class GestureDetector : Java.Lang.Object
    {
        /// <summary>
        /// The listener is dropped, so none of its callbacks and no DoubleTap event ever fire;
        /// Android's detector passes the gestures it recognises to this listener.
        /// </summary>
        public GestureDetector(Context context, IOnGestureListener listener) { }

        public event EventHandler<DoubleTapEventArgs> DoubleTap;

        /// <summary>No gestures are recognised from raw touches.</summary>
        public bool OnTouchEvent(MotionEvent e) => false;

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
        }

        public interface IOnDoubleTapListener
        {
            bool OnDoubleTap(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
        }

        public class DoubleTapEventArgs : EventArgs
        {
            public DoubleTapEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly string[] ShortNamePrefixes = { "Android.Widget.", "Android.Views.", "Android.Webkit." };
        static readonly ConcurrentDictionary<string, Type> ViewTypes = new ConcurrentDictionary<string, Type>();
        static Dictionary<string, Type> _allViewTypes;
        static int _assemblyCount;

        protected internal LayoutInflater(Context context) { Context = context; }

        protected LayoutInflater(LayoutInflater original, Context newContext)
        {
            Context = newContext;
            Factory = original.Factory;
            Factory2 = original.Factory2;
        }

        public Context Context { get; }

        /// <summary>Asked first for each element; a view it returns is used as it is.</summary>
        public IFactory Factory { get; set; }
        public IFactory2 Factory2 { get; set; }

        public static LayoutInflater From(Context context) =>
            (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService) ?? throw new InvalidOperationException("LayoutInflater not found.");

        public virtual LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(this, newContext);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = ResourceStore.Load("layout", "Layout", resource);
            var layoutName = ResourceStore.NameOf("Layout", resource);
            try
            {
                if (element.Name.LocalName == "merge")
                {
                    if (root == null || !attachToRoot)
                        throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                    InflateChildren(element, root);
                    return root;
                }
                var view = CreateViewFromTag(root, element);
                var attrs = new XmlAttributeSet(element);
                var @params = root?.GenerateLayoutParams(attrs);
                InflateChildren(element, view);
                if (root != null && attachToRoot)
                {
                    root.AddView(view, @params);
                    return root;
                }
                if (@params != null)
                    view.LayoutParameters = @params;
                return view;
            }
            catch (Exception e) when (!(e is InflateException))
            {
                throw new InflateException($"Layout {layoutName}: {e.Message}", e);
            }
        }

        void InflateChildren(XElement element, View parent)
        {
            var children = element.Elements().Where(e => e.Name.LocalName != "requestFocus").ToList();
            if (children.Count == 0)
            {
                parent.OnFinishInflate();
                return;
            }
            if (!(parent is ViewGroup group))
                throw new InflateException($"<{element.Name.LocalName}> is not a ViewGroup and can't hold child views");
            foreach (var child in children)
            {
                if (child.Name.LocalName == "include")
                {
                    Include(child, group);
                    continue;
                }
                var view = CreateViewFromTag(group, child);
                var @params = group.GenerateLayoutParams(new XmlAttributeSet(child));
                InflateChildren(child, view);
                group.AddView(view, @params);
            }
            parent.OnFinishInflate();
        }

        void Include(XElement include, ViewGroup parent)
        {
            var reference = (string)include.Attribute("layout") ?? "";
            var layout = ResourceStore.IdOf("Layout", reference.Substring(reference.IndexOf('/') + 1));
            var element = ResourceStore.Load("layout", "Layout", layout);
            if (element.Name.LocalName == "merge")
            {
                InflateChildren(element, parent);
                return;
            }
            var view = CreateViewFromTag(parent, element);
            InflateChildren(element, view);
            var includeAttrs = new XmlAttributeSet(include);
            // Only the include tag's id is applied to the included view; Android also applies a
            // visibility set on the include tag.
            if (includeAttrs.Android("id") is string id)
                view.Id = ResourceStore.ParseId(id);
            var @params = includeAttrs.Android("layout_width") != null ? parent.GenerateLayoutParams(includeAttrs) : parent.GenerateLayoutParams(new XmlAttributeSet(element));
            parent.AddView(view, @params);
        }

        View CreateViewFromTag(View parent, XElement element)
        {
            var name = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            var attrs = new XmlAttributeSet(element);
            var view = Factory2?.OnCreateView(parent, name, Context, attrs) ?? Factory?.OnCreateView(name, Context, attrs);
            if (view != null)
                return view;
            return name.Contains('.') ? CreateView(name, null, attrs) : OnCreateView(parent, name, attrs);
        }

        protected virtual View OnCreateView(View parent, string name, IAttributeSet attrs) => OnCreateView(name, attrs);

        protected virtual View OnCreateView(string name, IAttributeSet attrs) => CreateView(name, null, attrs);

        /// <summary>Creates a view of the named class with its (Context, IAttributeSet) constructor.
        /// Short names are framework widgets; dotted names are .NET type names or Java-style package names.</summary>
        public View CreateView(string name, string prefix, IAttributeSet attrs)
        {
            var type = FindViewType((prefix ?? "") + name) ?? throw new InflateException($"Error inflating class {name}: no view type of that name");
            var withAttrs = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            if (withAttrs != null)
                return (View)withAttrs.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { Context, attrs }, null);
            var plain = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null)
                ?? throw new InflateException($"Error inflating class {name}: {type.FullName} has no (Context, IAttributeSet) constructor");
            return (View)plain.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { Context }, null);
        }

        static Type FindViewType(string name)
        {
            if (ViewTypes.TryGetValue(name, out var known))
                return known;
            var type = LookUp(name);
            if (type != null)
                ViewTypes[name] = type;
            return type;
        }

        static Type LookUp(string name)
        {
            if (!name.Contains('.'))
                return ShortNamePrefixes.Select(p => typeof(View).Assembly.GetType(p + name)).FirstOrDefault(IsView);
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            var parts = name.Split('.');
            var javaStyle = string.Join(".", parts.Select((part, i) => i == parts.Length - 1 || part.Length == 0 ? part : char.ToUpperInvariant(part[0]) + part.Substring(1)));
            foreach (var candidate in new[] { name, javaStyle })
            {
                var type = assemblies.Select(a => a.GetType(candidate, false)).FirstOrDefault(IsView);
                if (type != null)
                    return type;
            }
            var all = AllViewTypes(assemblies);
            if (all.TryGetValue(name.ToLowerInvariant(), out var byName))
                return byName;
            var shortName = name.Substring(name.LastIndexOf('.') + 1);
            var sameName = all.Values.Distinct().Where(t => t.Name == shortName).ToList();
            return sameName.Count == 1 ? sameName[0] : null;
        }

        static bool IsView(Type type) => type != null && typeof(View).IsAssignableFrom(type) && !type.IsAbstract;

        static Dictionary<string, Type> AllViewTypes(Assembly[] assemblies)
        {
            if (_allViewTypes != null && _assemblyCount == assemblies.Length)
                return _allViewTypes;
            var all = new Dictionary<string, Type>();
            foreach (var assembly in assemblies.Where(a => !a.IsDynamic))
            {
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => t.FullName != null && IsView(t)))
                    all.TryAdd(type.FullName.ToLowerInvariant(), type);
            }
            _assemblyCount = assemblies.Length;
            return _allViewTypes = all;
        }

        public interface IFactory
        {
            View OnCreateView(string name, Context context, IAttributeSet attrs);
        }

        public interface IFactory2 : IFactory
        {
            View OnCreateView(View parent, string name, Context context, IAttributeSet attrs);
        }
    }

    public enum MenuPerformFlags { None = 0 }

    public interface IMenuItem
    {
        int ItemId { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        Drawable Icon { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetTitle(string title);
        IMenuItem SetIcon(Drawable icon);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        void Clear();
        bool HasVisibleItems { get; }
        /// <summary>Selects the item with this id as a tap on it would.</summary>
        bool PerformIdentifierAction(int id, MenuPerformFlags flags);
    }

    /// <summary>An options or toolbar menu; selecting an item calls its owner back.</summary>
    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        readonly List<MenuItem> _items = new List<MenuItem>();
        readonly Func<IMenuItem, bool> _onSelected;

        internal Menu(Context context, Func<IMenuItem, bool> onSelected)
        {
            Context = context;
            _onSelected = onSelected;
        }

        internal Context Context { get; }

        public int Size() => _items.Count;
        public IMenuItem GetItem(int index) => _items[index];
        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);
        public void Clear() => _items.Clear();
        public bool HasVisibleItems => _items.Any(i => i.IsVisible);

        public bool PerformIdentifierAction(int id, MenuPerformFlags flags)
        {
            var item = FindItem(id);
            return item != null && item.IsEnabled && Looper.Run(() => _onSelected?.Invoke(item) ?? false);
        }

        internal void Add(MenuItem item) => _items.Add(item);

        internal sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int id) { ItemId = id; }
            public int ItemId { get; }
            public bool IsVisible { get; private set; } = true;
            public bool IsEnabled { get; private set; } = true;
            public Java.Lang.ICharSequence TitleFormatted { get; private set; }
            public Drawable Icon { get; private set; }
            public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
            public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
            public IMenuItem SetTitle(string title) { TitleFormatted = title == null ? null : new Java.Lang.String(title); return this; }
            public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context _context;

        public MenuInflater(Context context) { _context = context; }

        /// <summary>Adds the items of Resources/menu/&lt;name&gt;.xml to the menu.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            var root = ResourceStore.Load("menu", "Menu", menuRes);
            // Descendants also yields items nested in a submenu, so they land flat in the top
            // menu, where Android builds a submenu for them. Attributes other than id, title,
            // visible, enabled and a @drawable icon, such as showAsAction, are not read. The cast
            // below accepts only this file's Menu class; Android inflates into any Menu.
            foreach (var element in root.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var attrs = new XmlAttributeSet(element);
                var item = new Menu.MenuItem(ResourceStore.ParseId(attrs.Android("id")));
                item.SetTitle(ResourceStore.Text(attrs.Android("title")));
                item.SetVisible(attrs.Android("visible") != "false");
                item.SetEnabled(attrs.Android("enabled") != "false");
                var icon = attrs.Android("icon");
                if (icon != null && icon.StartsWith("@drawable/", StringComparison.Ordinal))
                    item.SetIcon(ResourceStore.Drawable(_context.Resources, icon.Substring("@drawable/".Length)));
                ((Menu)menu).Add(item);
            }
        }
    }
}
