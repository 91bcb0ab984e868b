// Stand-in for the support library's fragments (Android.Support.V4.App): FragmentActivity, Fragment,
// DialogFragment, FragmentManager and its transactions. A commit runs at once: added fragments move to
// the host's state (OnAttach, OnCreate, OnCreateView with the view put in its container, OnViewCreated,
// OnActivityCreated, OnStart, OnResume), removed ones come down (OnPause, OnStop, OnDestroyView, and
// OnDestroy unless the back stack keeps them). PopBackStack undoes back-stack transactions the same way,
// and the fragments it shows again play their reenter transition.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Transitions;
using Android.Views;
using Android.Views.Animations;

namespace Android.Support.V4.App
{
    using Animation = Android.Views.Animations.Animation;
    using View = Android.Views.View;

    /// <summary>
    /// Drives fragments through integer states 0 to 4 that follow their host. The activity's
    /// lifecycle overrides call DispatchState on its manager, which records the host state and
    /// walks every active fragment toward it through MoveTo; each fragment passes its own state on
    /// to its child manager the same way. Commits and pops also go through MoveTo, capped at the
    /// host state. A fragment no longer in the added list sinks to Created while a back-stack
    /// record still counts it, and otherwise to Initializing, where it leaves the active list.
    /// DialogFragment creates its dialog when its view is made, and Dismiss removes the fragment
    /// again.
    /// </summary>
    public static class ActivityCompat
    {
        /// <summary>
        /// Returns false for every permission. The library returns true when the app has asked
        /// before and the user refused without choosing never to be asked again.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
    }

    public class FragmentActivity : Activity
    {
        FragmentManager _fragments;

        public FragmentActivity() { }
        protected FragmentActivity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public FragmentManager SupportFragmentManager => _fragments ?? (_fragments = new FragmentManager(this, null));

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.DispatchState(Fragment.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.DispatchState(Fragment.Started);
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            SupportFragmentManager.DispatchState(Fragment.Resumed);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SupportFragmentManager.DispatchState(Fragment.Started);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SupportFragmentManager.DispatchState(Fragment.ViewCreated);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SupportFragmentManager.DispatchState(Fragment.Initializing);
        }

        /// <summary>Pops the fragment back stack first; finishes when it is empty.</summary>
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
                base.OnBackPressed();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        internal const int Initializing = 0, Created = 1, ViewCreated = 2, Started = 3, Resumed = 4;

        FragmentManager _children;
        bool _postponed;
        Transition _pendingEnter;

        public Fragment() { }
        protected Fragment(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        internal int State { get; set; }
        internal bool Added { get; set; }
        internal int BackStackNesting { get; set; }
        internal int ContainerId { get; set; }

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Resources Resources => Activity?.Resources ?? throw new InvalidOperationException($"Fragment {this} not attached to a context.");
        public View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public string Tag { get; internal set; }
        public int Id => ContainerId;
        public FragmentManager FragmentManager { get; internal set; }
        public FragmentManager ChildFragmentManager => _children ?? (_children = new FragmentManager(Activity, this));
        public Fragment ParentFragment => FragmentManager?.Parent;
        public bool IsAdded => Activity != null && Added;
        public bool IsResumed => State == Resumed;
        public bool IsRemoving { get; internal set; }
        public bool IsVisible => IsAdded && View != null && View.Visibility == ViewStates.Visible;
        public bool HasOptionsMenu { get; private set; }
        public Fragment TargetFragment { get; private set; }
        public int TargetRequestCode { get; private set; }

        public Java.Lang.Object EnterTransition { get; set; }
        public Java.Lang.Object ExitTransition { get; set; }
        public Java.Lang.Object ReturnTransition { get; set; }
        public Java.Lang.Object ReenterTransition { get; set; }

        public LayoutInflater LayoutInflater => OnGetLayoutInflater(null);

        internal FragmentManager Children => _children;

        public virtual LayoutInflater OnGetLayoutInflater(Bundle savedInstanceState) =>
            (ParentFragment?.LayoutInflater ?? Activity?.LayoutInflater ?? throw new InvalidOperationException("Fragment not attached")).CloneInContext(Activity);

        public void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;

        public void SetTargetFragment(Fragment fragment, int requestCode)
        {
            TargetFragment = fragment;
            TargetRequestCode = requestCode;
        }

        public string GetString(int resId) => Resources.GetString(resId);
        public void StartActivity(Intent intent) => (Activity ?? throw new InvalidOperationException("Fragment not attached")).StartActivity(intent);

        /// <summary>Holds back the enter transition until StartPostponedEnterTransition.</summary>
        public void PostponeEnterTransition() => _postponed = true;

        public void StartPostponedEnterTransition()
        {
            _postponed = false;
            var pending = _pendingEnter;
            _pendingEnter = null;
            pending?.Play();
        }

        /// <summary>A fragment shown again by a back-stack pop plays its reenter transition, which is its enter transition unless another is set.</summary>
        internal void PlayReenterTransition() => PlayEnterTransition(ReenterTransition ?? EnterTransition);

        internal void PlayEnterTransition() => PlayEnterTransition(EnterTransition);

        void PlayEnterTransition(Java.Lang.Object transition)
        {
            if (!(transition is Transition enter))
                return;
            if (_postponed)
                _pendingEnter = enter;
            else
                enter.Play();
        }

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual Animation OnCreateAnimation(int transit, bool enter, int nextAnim) => null;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public override string ToString() => GetType().Name + (Tag != null ? "{" + Tag + "}" : "");
    }

    public class DialogFragment : Fragment
    {
        bool _dismissed;

        public DialogFragment() { }
        protected DialogFragment(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;
        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        internal void CreateDialog()
        {
            if (!ShowsDialog || Dialog != null)
                return;
            Dialog = OnCreateDialog(null);
            Dialog.Dismissed = () => OnDismiss(Dialog);
            Dialog.Canceled = () => OnCancel(Dialog);
            Dialog.SetCancelable(Cancelable);
            Dialog.Show();
        }

        /// <summary>Adds the fragment (with no container) to the manager; its dialog shows.</summary>
        public virtual void Show(FragmentManager manager, string tag) => Looper.Run(() =>
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        });

        public virtual void Dismiss() => DismissInternal();
        public virtual void DismissAllowingStateLoss() => DismissInternal();

        void DismissInternal() => Looper.Run(() =>
        {
            if (_dismissed)
                return;
            _dismissed = true;
            Dialog?.Dismiss();
            if (FragmentManager != null && Added)
                FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
            Dialog = null;
        });

        public virtual void OnDismiss(IDialogInterface dialog) => DismissInternal();
        public virtual void OnCancel(IDialogInterface dialog) { }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal enum Command { Add, Remove, Replace }

        internal sealed class Op
        {
            public Command Command;
            public Fragment Fragment;
            public int ContainerId;
            public List<Fragment> Removed = new List<Fragment>();
        }

        readonly FragmentManager _manager;
        bool _committed;

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        internal List<Op> Ops { get; } = new List<Op>();
        internal bool AddedToBackStack { get; private set; }
        internal string Name { get; private set; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Do(Command.Add, containerViewId, fragment, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Do(Command.Replace, containerViewId, fragment, tag);
        public FragmentTransaction Remove(Fragment fragment) => Do(Command.Remove, fragment.ContainerId, fragment, null);

        public FragmentTransaction AddToBackStack(string name)
        {
            AddedToBackStack = true;
            Name = name;
            return this;
        }

        /// <summary>Animations don't run here.</summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

        /// <summary>
        /// The library's Commit only schedules the transaction on the main thread and runs it
        /// later. Here, as with CommitNow, the transaction has already run when this returns, so
        /// the caller sees the fragment added or removed at once.
        /// </summary>
        public int Commit() => Run();
        public int CommitAllowingStateLoss() => Run();
        public void CommitNow() => Run();
        public void CommitNowAllowingStateLoss() => Run();

        FragmentTransaction Do(Command command, int containerId, Fragment fragment, string tag)
        {
            if (tag != null)
                fragment.Tag = tag;
            Ops.Add(new Op { Command = command, Fragment = fragment, ContainerId = containerId });
            return this;
        }

        int Run()
        {
            if (_committed)
                throw new InvalidOperationException("commit already called");
            _committed = true;
            return _manager.Execute(this);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        readonly FragmentActivity _activity;
        readonly List<Fragment> _added = new List<Fragment>();
        readonly List<Fragment> _active = new List<Fragment>();
        readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
        readonly List<(FragmentLifecycleCallbacks Callbacks, bool Recursive)> _callbacks = new List<(FragmentLifecycleCallbacks, bool)>();
        int _hostState;

        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            _activity = activity;
            Parent = parent;
        }

        internal Fragment Parent { get; }

        /// <summary>A copy, as the OS hands out; a transaction that app code commits off the host's thread may change the list meanwhile.</summary>
        public IList<Fragment> Fragments { get { lock (_added) return _added.ToList(); } }
        public int BackStackEntryCount => _backStack.Count;
        public bool IsDestroyed { get; private set; }

        public event EventHandler BackStackChanged;

        public IBackStackEntry GetBackStackEntryAt(int index) => new BackStackEntry(index, _backStack[index].Name);

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>Commits run at once, so nothing is ever pending.</summary>
        public bool ExecutePendingTransactions() => false;

        public Fragment FindFragmentById(int id) =>
            _added.LastOrDefault(f => f.ContainerId == id) ?? _active.LastOrDefault(f => f.ContainerId == id);

        public Fragment FindFragmentByTag(string tag) =>
            tag == null ? null : _added.LastOrDefault(f => f.Tag == tag) ?? _active.LastOrDefault(f => f.Tag == tag);

        /// <summary>
        /// The library's PopBackStack only enqueues the pop and returns at once. This one finishes
        /// the pop before it returns, just as PopBackStackImmediate does.
        /// </summary>
        public void PopBackStack() => PopBackStackImmediate();
        public void PopBackStack(string name, int flags) => PopBackStackImmediate(name, flags);
        public bool PopBackStackImmediate() => PopBackStackImmediate(null, 0);

        public bool PopBackStackImmediate(string name, int flags) => Looper.Run(() =>
        {
            var inclusive = (flags & PopBackStackInclusive) != 0;
            int from;
            if (name == null)
                from = inclusive ? 0 : _backStack.Count - 1;
            else
            {
                var index = _backStack.FindLastIndex(r => r.Name == name);
                if (index < 0)
                    return false;
                from = inclusive ? index : index + 1;
            }
            if (from < 0 || from >= _backStack.Count)
                return false;

            var gone = new List<Fragment>();
            var back = new List<Fragment>();
            for (var i = _backStack.Count - 1; i >= from; i--)
            {
                var record = _backStack[i];
                _backStack.RemoveAt(i);
                foreach (var op in Enumerable.Reverse(record.Ops))
                {
                    op.Fragment.BackStackNesting--;
                    op.Removed.ForEach(f => f.BackStackNesting--);
                    if (op.Command != FragmentTransaction.Command.Remove)
                    {
                        RemoveFragment(op.Fragment);
                        gone.Add(op.Fragment);
                        back.Remove(op.Fragment);
                    }
                    foreach (var f in op.Command == FragmentTransaction.Command.Remove ? new List<Fragment> { op.Fragment } : op.Removed)
                    {
                        AddFragment(f, f.ContainerId);
                        back.Add(f);
                        gone.Remove(f);
                    }
                }
            }
            foreach (var f in gone)
                MoveTo(f, _hostState);
            foreach (var f in back)
            {
                MoveTo(f, _hostState);
                f.PlayReenterTransition();
            }
            BackStackChanged?.Invoke(this, EventArgs.Empty);
            return true;
        });

        public void RegisterFragmentLifecycleCallbacks(FragmentLifecycleCallbacks callbacks, bool recursive) => _callbacks.Add((callbacks, recursive));
        public void UnregisterFragmentLifecycleCallbacks(FragmentLifecycleCallbacks callbacks) => _callbacks.RemoveAll(c => c.Callbacks == callbacks);

        internal int Execute(FragmentTransaction transaction) => Looper.Run(() =>
        {
            var removed = new List<Fragment>();
            var added = new List<Fragment>();
            foreach (var op in transaction.Ops)
            {
                switch (op.Command)
                {
                    case FragmentTransaction.Command.Remove:
                        RemoveFragment(op.Fragment);
                        removed.Add(op.Fragment);
                        break;
                    case FragmentTransaction.Command.Replace:
                        op.Removed = _added.Where(f => f.ContainerId == op.ContainerId && f != op.Fragment).ToList();
                        op.Removed.ForEach(RemoveFragment);
                        removed.AddRange(op.Removed);
                        goto case FragmentTransaction.Command.Add;
                    case FragmentTransaction.Command.Add:
                        if (op.Fragment.Added)
                            throw new InvalidOperationException("Fragment already added: " + op.Fragment);
                        AddFragment(op.Fragment, op.ContainerId);
                        added.Add(op.Fragment);
                        break;
                }
                if (transaction.AddedToBackStack)
                {
                    op.Fragment.BackStackNesting++;
                    op.Removed.ForEach(f => f.BackStackNesting++);
                }
            }
            if (transaction.AddedToBackStack)
                _backStack.Add(transaction);
            foreach (var f in removed.Where(f => !f.Added))
                MoveTo(f, _hostState);
            foreach (var f in added.Where(f => f.Added))
            {
                MoveTo(f, _hostState);
                f.PlayEnterTransition();
            }
            if (transaction.AddedToBackStack)
                BackStackChanged?.Invoke(this, EventArgs.Empty);
            return transaction.AddedToBackStack ? _backStack.Count - 1 : -1;
        });

        void AddFragment(Fragment f, int containerId)
        {
            f.ContainerId = containerId;
            f.Added = true;
            f.IsRemoving = false;
            lock (_added) _added.Add(f);
            if (!_active.Contains(f))
                _active.Add(f);
        }

        void RemoveFragment(Fragment f)
        {
            lock (_added) _added.Remove(f);
            f.Added = false;
            f.IsRemoving = true;
        }

        /// <summary>The host (activity, or parent fragment for a child manager) reached a state.</summary>
        internal void DispatchState(int state)
        {
            _hostState = state;
            foreach (var f in _active.ToList())
                MoveTo(f, state);
            IsDestroyed = state == Fragment.Initializing;
        }

        void MoveTo(Fragment f, int target)
        {
            if (!f.Added)
                target = f.BackStackNesting > 0 ? Math.Min(target, Fragment.Created) : Fragment.Initializing;
            target = Math.Min(target, _hostState);
            while (f.State < target)
            {
                switch (f.State)
                {
                    case Fragment.Initializing:
                        f.FragmentManager = this;
                        f.Activity = _activity;
                        f.OnAttach(_activity);
                        // No saved state is kept here, so OnCreate, OnCreateView, OnViewCreated
                        // and OnActivityCreated get a null bundle on every call, even where the
                        // library would pass a restored one.
                        f.OnCreate(null);
                        f.State = Fragment.Created;
                        Notify(f, (c, fm) => c.OnFragmentCreated(fm, f, null));
                        break;
                    case Fragment.Created:
                        CreateView(f);
                        f.State = Fragment.ViewCreated;
                        break;
                    case Fragment.ViewCreated:
                        f.OnStart();
                        f.State = Fragment.Started;
                        break;
                    case Fragment.Started:
                        f.OnResume();
                        f.State = Fragment.Resumed;
                        Notify(f, (c, fm) => c.OnFragmentResumed(fm, f));
                        break;
                }
                f.Children?.DispatchState(f.State);
            }
            while (f.State > target)
            {
                f.Children?.DispatchState(f.State - 1);
                switch (f.State)
                {
                    case Fragment.Resumed:
                        f.OnPause();
                        f.State = Fragment.Started;
                        break;
                    case Fragment.Started:
                        f.OnStop();
                        f.State = Fragment.ViewCreated;
                        break;
                    case Fragment.ViewCreated:
                        f.OnDestroyView();
                        (f.View?.Parent as ViewGroup)?.RemoveView(f.View);
                        f.View = null;
                        f.State = Fragment.Created;
                        Notify(f, (c, fm) => c.OnFragmentViewDestroyed(fm, f));
                        break;
                    case Fragment.Created:
                        f.OnDestroy();
                        f.OnDetach();
                        f.State = Fragment.Initializing;
                        Notify(f, (c, fm) => c.OnFragmentDestroyed(fm, f));
                        f.Activity = null;
                        f.FragmentManager = null;
                        _active.Remove(f);
                        break;
                }
            }
        }

        void CreateView(Fragment f)
        {
            (f as DialogFragment)?.CreateDialog();
            ViewGroup container = null;
            if (f.ContainerId != 0)
            {
                container = (Parent != null ? Parent.View?.FindViewById(f.ContainerId) : _activity.FindViewById(f.ContainerId)) as ViewGroup;
                if (container == null)
                    throw new ArgumentException($"No view found for id {ResourceStore.NameOrNumber("Id", f.ContainerId)} for fragment {f}");
            }
            var view = f.OnCreateView(f.LayoutInflater, container, null);
            f.View = view;
            if (view != null)
            {
                if (container != null && view.Parent == null)
                    container.AddView(view);
                f.OnViewCreated(view, null);
                Notify(f, (c, fm) => c.OnFragmentViewCreated(fm, f, view, null));
            }
            f.OnActivityCreated(null);
        }

        void Notify(Fragment f, Action<FragmentLifecycleCallbacks, FragmentManager> call)
        {
            var own = true;
            for (var manager = this; manager != null; manager = manager.Parent?.FragmentManager, own = false)
            {
                foreach (var (callbacks, recursive) in manager._callbacks.ToList())
                {
                    if (own || recursive)
                        call(callbacks, this);
                }
            }
        }

        public interface IBackStackEntry
        {
            int Id { get; }
            string Name { get; }
        }

        sealed class BackStackEntry : Java.Lang.Object, IBackStackEntry
        {
            public BackStackEntry(int id, string name) { Id = id; Name = name; }
            public int Id { get; }
            public string Name { get; }
        }

        /// <summary>
        /// Carries five of the library's callbacks, and the manager fires only these. Attach,
        /// start, pause, stop, save and detach events that the library reports never reach a
        /// registered callback here.
        /// </summary>
        public abstract class FragmentLifecycleCallbacks : Java.Lang.Object
        {
            public virtual void OnFragmentCreated(FragmentManager fm, Fragment f, Bundle savedInstanceState) { }
            public virtual void OnFragmentViewCreated(FragmentManager fm, Fragment f, View v, Bundle savedInstanceState) { }
            public virtual void OnFragmentResumed(FragmentManager fm, Fragment f) { }
            public virtual void OnFragmentViewDestroyed(FragmentManager fm, Fragment f) { }
            public virtual void OnFragmentDestroyed(FragmentManager fm, Fragment f) { }
        }
    }
}

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        internal System.Action Dismissed { get; set; }
        internal System.Action Canceled { get; set; }
        bool Cancelable { get; set; } = true;

        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// Show only sets IsShowing, and no window appears, unlike Android's Dialog, which puts its
        /// window on screen.
        /// </summary>
        public virtual void Show() => Looper.Run(() => IsShowing = true);

        public virtual void Dismiss() => Looper.Run(() =>
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Dismissed?.Invoke();
        });

        public virtual void Cancel()
        {
            // Android's Dialog.cancel cancels and dismisses whatever setCancelable said, since
            // that flag only governs the back key. Here Cancel does nothing on a dialog set not
            // cancelable.
            if (!Cancelable)
                return;
            Canceled?.Invoke();
            Dismiss();
        }
    }
}
