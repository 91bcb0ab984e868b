// Stand-in for Android.Views.Accessibility, Android.Views.InputMethods, Android.Views.Animations,
// Android.Animation and Android.Transitions. Accessibility and the keyboard do nothing; animations end
// at once; a transition's listeners are told it started and ended when the main looper next runs
// queued work (see Android.OS.Looper).
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Views.Accessibility
{
    [Flags]
    public enum EventTypes
    {
        ViewClicked = 1, ViewLongClicked = 2, ViewSelected = 4, ViewFocused = 8, ViewTextChanged = 16,
        WindowStateChanged = 32, Announcement = 16384, ViewAccessibilityFocused = 32768,
    }

    [Flags]
    public enum Action { Focus = 1, ClearFocus = 2, Select = 4, ClearSelection = 8, Click = 16, LongClick = 32, AccessibilityFocus = 64 }

    public sealed class AccessibilityManager : Java.Lang.Object
    {
        internal static readonly AccessibilityManager Instance = new AccessibilityManager();
        AccessibilityManager() { }

        /// <summary>
        /// Both flags are fixed at false here, while Android reports whether accessibility services
        /// and touch exploration are on.
        /// </summary>
        public bool IsEnabled => false;
        public bool IsTouchExplorationEnabled => false;
        public void SendAccessibilityEvent(AccessibilityEvent e) { }
    }

    public sealed class AccessibilityEvent : Java.Lang.Object
    {
        AccessibilityEvent() { }

        public static AccessibilityEvent Obtain() => new AccessibilityEvent();
        public static AccessibilityEvent Obtain(EventTypes eventType) => new AccessibilityEvent { EventType = eventType };

        public EventTypes EventType { get; set; }
        public IList<Java.Lang.ICharSequence> Text { get; } = new List<Java.Lang.ICharSequence>();
    }

    public class AccessibilityNodeInfo : Java.Lang.Object
    {
        public string ContentDescription { get; set; }
        public string Text { get; set; }
        public string ClassName { get; set; }
        public bool Clickable { get; set; }
        public bool Checkable { get; set; }
        public bool Checked { get; set; }
        public bool Selected { get; set; }
        public bool Enabled { get; set; } = true;
        public IList<AccessibilityAction> ActionList { get; } = new List<AccessibilityAction>();

        public void AddAction(Action action) => ActionList.Add(new AccessibilityAction((int)action, null));
        public void AddAction(AccessibilityAction action) => ActionList.Add(action);

        public sealed class AccessibilityAction : Java.Lang.Object
        {
            public AccessibilityAction(int actionId, Java.Lang.ICharSequence label)
            {
                Id = actionId;
                Label = label;
            }

            public int Id { get; }
            public Java.Lang.ICharSequence Label { get; }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public enum ShowFlags { Implicit = 1, Forced = 2 }

    public enum ImeAction { ImeNull = 0, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

    /// <summary>There is no soft keyboard.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();
        InputMethodManager() { }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
        public bool ShowSoftInput(View view, ShowFlags flags) => false;
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator : Android.Animation.ITimeInterpolator { }

    public class OvershootInterpolator : Java.Lang.Object, IInterpolator
    {
        public OvershootInterpolator(float tension) { }
    }

    public class AnticipateOvershootInterpolator : Java.Lang.Object, IInterpolator
    {
        public AnticipateOvershootInterpolator(float tension) { }
    }

    public class Transformation : Java.Lang.Object { }

    public abstract class Animation : Java.Lang.Object
    {
        IAnimationListener _listener;

        public long Duration { get; set; }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;
        public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat;

        /// <summary>
        /// The listener is only stored: nothing here calls it or raises AnimationStart,
        /// AnimationEnd or AnimationRepeat, whereas Android does so as a view animation runs.
        /// </summary>
        public void SetAnimationListener(IAnimationListener listener) => _listener = listener;

        protected virtual void ApplyTransformation(float interpolatedTime, Transformation t) { }
        public virtual bool WillChangeBounds() => true;

        public interface IAnimationListener
        {
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
            void OnAnimationStart(Animation animation);
        }

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }

        public class AnimationRepeatEventArgs : EventArgs
        {
            public AnimationRepeatEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { }
    }

    public static class AnimationUtils
    {
        /// <summary>
        /// The id is ignored and every id gives an alpha animation from 1 to 1, where Android
        /// inflates the named resource and throws for an unknown one.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) => new AlphaAnimation(1f, 1f);
    }
}

namespace Android.Animation
{
    /// <summary>
    /// This interface has no GetInterpolation member, unlike Android's, so the interpolators here
    /// compute no curve and ignore their tension.
    /// </summary>
    public interface ITimeInterpolator { }

    public interface ITypeEvaluator { }

    public class ArgbEvaluator : Java.Lang.Object, ITypeEvaluator { }

    public enum LayoutTransitionType { ChangeAppearing = 0, ChangeDisappearing = 1, Appearing = 2, Disappearing = 3, Changing = 4 }

    public class LayoutTransition : Java.Lang.Object
    {
        public void SetDuration(LayoutTransitionType transitionType, long duration) { }
        public void SetStartDelay(LayoutTransitionType transitionType, long delay) { }
        public void EnableTransitionType(LayoutTransitionType transitionType) { }
        public void DisableTransitionType(LayoutTransitionType transitionType) { }
    }

    public abstract class Animator : Java.Lang.Object
    {
        readonly List<IAnimatorListener> _listeners = new List<IAnimatorListener>();

        public void AddListener(IAnimatorListener listener) => _listeners.Add(listener);
        public void RemoveListener(IAnimatorListener listener) => _listeners.Remove(listener);
        public virtual Animator SetDuration(long duration) => this;
        public virtual void Cancel() { }

        /// <summary>Ends at once: the listeners are told it started and ended, and the end values are set.</summary>
        public virtual void Start()
        {
            foreach (var listener in _listeners.ToArray())
                listener.OnAnimationStart(this);
            Finish();
            foreach (var listener in _listeners.ToArray())
                listener.OnAnimationEnd(this);
        }

        internal virtual void Finish() { }

        public interface IAnimatorListener
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }

    public class ValueAnimator : Animator
    {
        public void SetEvaluator(ITypeEvaluator value) { }
    }

    public sealed class ObjectAnimator : ValueAnimator
    {
        Java.Lang.Object _target;
        string _property;
        object _end;

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) =>
            new ObjectAnimator { _target = target, _property = propertyName, _end = values[values.Length - 1] };

        public static ObjectAnimator OfFloat(Java.Lang.Object target, Property property, params float[] values) => OfFloat(target, property.Name, values);

        public static ObjectAnimator OfArgb(Java.Lang.Object target, string propertyName, params int[] values) =>
            new ObjectAnimator { _target = target, _property = propertyName, _end = values[values.Length - 1] };

        public new ObjectAnimator SetDuration(long duration) => this;

        /// <summary>
        /// Only alpha, scaleX and scaleY on a view and textColor on a TextView are applied; any
        /// other property or target is left unchanged, whereas Android sets any property with a
        /// matching setter.
        /// </summary>
        internal override void Finish()
        {
            var view = _target as View;
            switch (_property)
            {
                case "alpha" when view != null: view.Alpha = (float)_end; break;
                case "scaleX" when view != null: view.ScaleX = (float)_end; break;
                case "scaleY" when view != null: view.ScaleY = (float)_end; break;
                case "textColor" when _target is TextView text: text.SetTextColor(new Android.Graphics.Color((int)_end)); break;
            }
        }
    }

    public sealed class AnimatorSet : Animator
    {
        readonly List<Animator> _items = new List<Animator>();

        public void PlayTogether(params Animator[] items) => _items.AddRange(items);

        /// <summary>
        /// Children start one after another, each ending before the next begins, all inside the
        /// set's own start and end calls; Android plays them side by side over time.
        /// </summary>
        internal override void Finish()
        {
            foreach (var item in _items)
                item.Start();
        }
    }
}

namespace Android.Transitions
{
    public class TransitionValues : Java.Lang.Object
    {
        public View View { get; set; }
        public IDictionary Values { get; } = new Hashtable();
    }

    public class Transition : Java.Lang.Object
    {
        readonly List<ITransitionListener> _listeners = new List<ITransitionListener>();

        public Transition() { }
        public Transition(Context context, IAttributeSet attrs) { }
        protected Transition(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Transition AddListener(ITransitionListener listener) { _listeners.Add(listener); return this; }
        public Transition RemoveListener(ITransitionListener listener) { _listeners.Remove(listener); return this; }
        public Transition AddTarget(int targetId) => this;
        public Transition AddTarget(View target) => this;
        public Transition ExcludeTarget(int targetId, bool exclude) => this;
        public Transition SetInterpolator(Android.Animation.ITimeInterpolator interpolator) => this;
        public virtual Transition SetDuration(long duration) => this;

        public virtual void CaptureStartValues(TransitionValues transitionValues) { }
        public virtual void CaptureEndValues(TransitionValues transitionValues) { }

        /// <summary>Queues the transition's run: its listeners hear start and end when queued work next runs.</summary>
        internal void Play() => Looper.MainLooper.Enqueue(Run);

        internal virtual void Run()
        {
            foreach (var listener in _listeners.ToArray())
                listener.OnTransitionStart(this);
            foreach (var listener in _listeners.ToArray())
                listener.OnTransitionEnd(this);
        }

        public interface ITransitionListener
        {
            void OnTransitionCancel(Transition transition);
            void OnTransitionEnd(Transition transition);
            void OnTransitionPause(Transition transition);
            void OnTransitionResume(Transition transition);
            void OnTransitionStart(Transition transition);
        }
    }

    public class TransitionSet : Transition
    {
        readonly List<Transition> _transitions = new List<Transition>();

        public TransitionSet AddTransition(Transition transition)
        {
            _transitions.Add(transition);
            return this;
        }

        /// <summary>
        /// Each child's listeners hear start and end before the set's own listeners hear start; on
        /// Android the set starts before its children finish.
        /// </summary>
        internal override void Run()
        {
            foreach (var transition in _transitions)
                transition.Run();
            base.Run();
        }
    }

    public abstract class Visibility : Transition
    {
        protected Visibility() { }
        protected Visibility(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected Visibility(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Nothing here calls these, unlike Android, which calls them when views change visibility
        /// during a transition.
        /// </summary>
        public virtual Android.Animation.Animator OnAppear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues) => null;
        public virtual Android.Animation.Animator OnDisappear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues) => null;
    }

    public class TransitionInflater : Java.Lang.Object
    {
        TransitionInflater() { }

        public static TransitionInflater From(Context context) => new TransitionInflater();

        /// <summary>Transition files aren't read: every id gives a plain transition.</summary>
        public Transition InflateTransition(int resource) => new Transition();
    }

    public static class TransitionManager
    {
        /// <summary>
        /// Does nothing here; Android runs a default transition on the scene root.
        /// </summary>
        public static void BeginDelayedTransition(ViewGroup sceneRoot) { }

        public static void BeginDelayedTransition(ViewGroup sceneRoot, Transition transition)
        {
            if (sceneRoot != null)
                transition?.Play();
        }
    }
}
