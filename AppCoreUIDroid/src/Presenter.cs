/*
 * Runs fragment navigation for an Android MvvmCross app with one content frame, a side drawer, a
 * toolbar and a modal layer that keeps its own fragment stack inside a tagged container fragment.
 * Show requests go through ShowFragment, which picks a transition hint, may unwind a back stack
 * through NavigateBackTo, and then lets the base presenter run the transaction, during which
 * OnFragmentChanging attaches the transitions and toolbar hints. NavigateBack and CloseFragment
 * decide whether a target lives in the modal or non-modal stack, and they dismiss the modal host
 * once its stack is empty. Modal state lives in the tagged host fragment plus a dismissal flag
 * that hides the modal from IsModal while its exit animation runs. RegisterRootView has to run
 * before any modal or toolbar work, because those steps use the views it looks up.
 */
using Android.Animation;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Transitions;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using AppCore;
using AppCore.Extensions;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels;
using AppCore.ViewModels.Base;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.Droid.Animations;
using AppCoreUI.Droid.Views;
using AppCoreUI.DroidResources;
using WhiteLabelApp;
using Java.Lang;
using MvvmCross;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace AppCoreUI.Droid
{
    public class Presenter : MvxAppCompatViewPresenter, IPresenter
    {
        /// <summary>
        /// The start edge is used both to test whether the drawer is open and to close it, so the
        /// two calls always refer to the same drawer.
        /// </summary>
        const int DrawerGravity = (int)GravityFlags.Start;
        const string BackStackModePopTopFragmentOnly = null;
        /// <summary>
        /// The host is tagged with its Java class name, the same form FragmentJavaName produces, so
        /// lookups by tag use one naming scheme.
        /// </summary>
        readonly string ModalContainerFragmentTag = FragmentJavaName(typeof(ModalContainerFragment));

        /// <summary>
        /// The messenger is resolved from IoC only on first use, so it does not have to be
        /// registered when the presenter is built.
        /// </summary>
        Lazy<IMvxMessenger> _messenger = new Lazy<IMvxMessenger>(() => Mvx.IoCProvider.Resolve<IMvxMessenger>());
        DrawerLayout _drawer;
        ViewGroup _toolbarContainer;
        IAnimatedToolbar _toolbar;
        ViewGroup _modalPopupRoot;
        ViewGroup _modalContainer;
        ViewGroup _modalScrim;
        /// <summary>
        /// This flag is true from the start of the modal exit animation until it ends. While it is
        /// set, IsModal reports false even though the host fragment still exists.
        /// </summary>
        bool _isDismissingModal;
        /// <summary>
        /// This flag is true only while NavigateBackTo awaits CloseFragment, so CloseFragment keeps
        /// the pop-to-name settings that NavigateBackTo put on the attribute.
        /// </summary>
        bool _navigateBackToInProgress;
        IFragmentTypeLookup _fragmentTypeLookup;

        public Presenter(IEnumerable<Assembly> androidViewAssemblies)
            : base(androidViewAssemblies)
        {

        }

        /// <summary>
        /// The modal manager wins whenever a host fragment is found. That manager does not check
        /// the dismissal flag, so it is still returned during the exit animation.
        /// </summary>
        public FragmentManager ActiveFragmentManager => ModalHostFragmentManager ?? NonModalFragmentManager;

        public MvxFragment ActiveFragment => CurrentModalFragment ?? CurrentNonModalFragment;

        public FragmentManager NonModalFragmentManager => CurrentFragmentManager;

        protected FragmentManager ModalHostFragmentManager => ModalHostFragment?.ChildFragmentManager;

        public MvxFragment CurrentNonModalFragment => NonModalFragmentManager?.FindFragmentById(Resource.Id.ContentFrame) as MvxFragment;

        public MvxFragment CurrentModalFragment
        {
            get
            {
                // During dismissal this returns null even though the host may still hold
                // fragments, so callers treat the screen as non-modal.
                if (!IsModal)
                {
                    return null;
                }

                return ModalHostFragmentManager?.FindFragmentById(Resource.Id.ContentFrame) as MvxFragment;
            }
        }

        public IMvxViewModel CurrentViewModel => CurrentNonModalFragment?.ViewModel;

        protected ModalContainerFragment ModalHostFragment => NonModalFragmentManager?.FindFragmentByTag(ModalContainerFragmentTag) as ModalContainerFragment;
        protected bool IsModal => !_isDismissingModal && ModalHostFragmentManager != null;

        protected bool DrawerIsOpen => _drawer != null && _drawer.IsDrawerOpen(DrawerGravity);

        /// <summary>
        /// The lookup is resolved once and cached in the field.
        /// </summary>
        protected IFragmentTypeLookup FragmentTypeLookup => _fragmentTypeLookup ?? (_fragmentTypeLookup = Mvx.IoCProvider.Resolve<IFragmentTypeLookup>());

        /// <summary>
        /// The result is used as the fragment tag and the back-stack entry name, and it is compared
        /// against both.
        /// </summary>
        public static string FragmentJavaName(Type fragmentType)
        {
            return Class.FromType(fragmentType).Name;
        }

        /// <summary>
        /// The container and scrim are searched only inside ModalPopupRoot, so the layout must nest
        /// them there. The toolbar is kept only if the view implements IAnimatedToolbar; otherwise
        /// it stays null and toolbar hints are skipped.
        /// </summary>
        public void RegisterRootView(ViewGroup rootView)
        {
            _drawer = rootView.FindViewById<DrawerLayout>(Resource.Id.DrawerLayout);
            _modalPopupRoot = rootView.FindViewById<ViewGroup>(Resource.Id.ModalPopupRoot);
            _modalContainer = _modalPopupRoot.FindViewById<ViewGroup>(Resource.Id.ModalFragmentContainer);
            _modalScrim = _modalPopupRoot.FindViewById<ViewGroup>(Resource.Id.ModalScrim);
            _toolbarContainer = rootView.FindViewById<ViewGroup>(Resource.Id.ToolbarContainer);
            _toolbar = rootView.FindViewById(Resource.Id.Toolbar) as IAnimatedToolbar;
        }

        public async override Task<bool> Show(MvxViewModelRequest request)
        {
            // Every show request closes an open drawer before the base presenter shows anything.
            CloseDrawer();
            return await base.Show(request);
        }

        protected override void OnFragmentChanging(FragmentTransaction ft, Android.Support.V4.App.Fragment newFragment, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            // bail out if its the main menu as this is part of the set for side nav drawer property
            if (newFragment is MainMenuFragment)
            {
                // The menu fragment gets no transitions and does not change the toolbar hint.
                return;
            }

            // set animations
            var inflater = TransitionInflater.From(OloApp.AppContext);
            var transitionHint = request.GetTransitionHint();
            // A request counts as modal if a modal is already showing or if the request opens a
            // new modal stack.
            var isModalRequest = IsModal || request.IsStartModalStackRequest();
            // For example, a request that starts a modal stack while no modal fragment exists
            // gives true, so the new fragment fades in and the toolbar gets the None hint.
            var firstFragmentInStack = (!isModalRequest && CurrentNonModalFragment == null) || (isModalRequest && CurrentModalFragment == null);
            var newEnterTransition = inflater.InflateTransition(GetFragmentEnterTransitionResource(firstFragmentInStack, transitionHint));

            // Only non-modal fragments refresh the extended toolbar content when their enter
            // transition ends; the modal host has its own toolbar.
            if (!isModalRequest)
            {
                var transitionListener = new OloTransitionListener();
                transitionListener.TransitionEnd = () => UpdateToolbarFragment();
                newEnterTransition.AddListener(transitionListener);
            }

            newFragment.EnterTransition = newEnterTransition;

            if (ActiveFragment == null)
            {
                // we want the first fragment in the stack to fade its exit
                // and all other fragments to slide
                newFragment.ReturnTransition = inflater.InflateTransition(Resource.Transition.Fade);
            }

            if (ActiveFragment != null)
            {
                // The outgoing fragment slides right on a Reverse hint and left otherwise, so it
                // moves the opposite way to the incoming one.
                ActiveFragment.ExitTransition = inflater.InflateTransition(GetFragmentExitTransitionResource(transitionHint));
            }

            // set the toolbar back arrow animation
            // send the toolbar a "none" hint when this is the first fragment
            // in the stack as there will be no further animations for the change
            SetToolbarNavigationHint(firstFragmentInStack ? TransitionNavigationHint.None : transitionHint);
        }

        /// <summary>
        /// Handles back button clicks
        /// </summary>
        /// <param name="checkBackButtonHandler">Whether or not to first check an [IBackButtonHandler] implementation on the active fragment</param>
        public async Task<bool> NavigateBack(bool checkBackButtonHandler = true)
        {
            // The steps run in a fixed order: close an open drawer, then let the fragment handle
            // the key, and only then pop a stack.
            if (DrawerIsOpen)
            {
                CloseDrawer();
                return true;
            }

            if (checkBackButtonHandler)
            {
                var handledBackButton = HandleBackButton(ActiveFragmentManager);
                // This runs whether or not the handler took the key. It closes the modal layer if
                // the handler left the modal back stack empty.
                DismissModalHostFragment(onlyIfEmpty: true);

                if (handledBackButton)
                {
                    return true;
                }
            }

            var attribute = GetPresentationAttribute(ActiveFragment);
            // A non-modal HomeView on screen means there is nothing left to pop, so back closes
            // the activity's view model instead.
            var isFirstInStack = !IsModal && CurrentNonModalFragment.GetType() == typeof(HomeView);

            if (isFirstInStack)
            {
                return await Close((CurrentActivity as MvxAppCompatActivity)?.ViewModel);
            }

            // The Reverse hint is set before closing so the toolbar arrow animates backwards.
            SetToolbarNavigationHint(TransitionNavigationHint.Reverse);

            return await CloseFragment(ActiveFragment.ViewModel, attribute);
        }

        protected async override Task<bool> ShowFragment(Type view, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            // View models with no registered fragment type go straight to the base presenter, with
            // no hints or stack handling.
            if (!FragmentTypeLookup.TryGetFragmentType(request.ViewModelType, out var fragmentType))
            {
                return await base.ShowFragment(view, attribute, request);
            }

            var transitionHint = TransitionNavigationHint.Forward;
            var startModalStack = request.IsStartModalStackRequest();

            if (IsModal || startModalStack)
            {
                // Starting a fresh modal stack uses the Initial hint; later modal pushes keep
                // Forward. Both are hosted in ModalContainerFragment.
                if (!IsModal)
                {
                    transitionHint = TransitionNavigationHint.Initial;
                }

                attribute.FragmentHostViewType = typeof(ModalContainerFragment);
            }

            var homeViewFragment = NonModalFragmentManager?.FindFragmentByTag(FragmentJavaName(typeof(HomeView)));

            // If a HomeView already exists, asking for home unwinds to it instead of adding a
            // second one.
            if (request.ViewModelType == typeof(HomeViewModel) && homeViewFragment != null)
            {
                await NavigateBackTo(FragmentJavaName(typeof(HomeView)));
                return true;
            }

            if (request.IsClearStackRequest())
            {
                if (CurrentNonModalFragment != null)
                {
                    // The current fragment slides left as the stack is cleared. The show then
                    // continues, adding the new fragment on top of home.
                    CurrentNonModalFragment.ReturnTransition = TransitionInflater.From(OloApp.AppContext).InflateTransition(Resource.Transition.SlideLeft);
                }

                await NavigateBackTo(FragmentJavaName(typeof(HomeView)));
            }
            else if (request.IsNavigateBackOrInPlaceRequest())
            {
                // If the target type is already in a back stack, the code pops back to it and
                // stops. Otherwise it pops the current entry and shows the new fragment with a
                // Reverse hint, which replaces the current screen in place.
                SetToolbarNavigationHint(TransitionNavigationHint.Reverse);
                var didNavigateBack = await NavigateBackTo(FragmentJavaName(fragmentType));

                if (didNavigateBack)
                {
                    return true;
                }

                transitionHint = TransitionNavigationHint.Reverse;
                PopBackStackImmediate(ActiveFragmentManager);
            }
            else if (request.IsNavigateBackAndClearStackRequest())
            {
                transitionHint = TransitionNavigationHint.Reverse;
                // The result is only what NavigateBackTo returns: if the type is in neither back
                // stack, nothing is shown and false is returned.
                return await NavigateBackTo(FragmentJavaName(fragmentType));
            }
            else if (request.IsClearModalStackAndContinueRequest())
            {
                transitionHint = TransitionNavigationHint.None;
                // Unwinding to the current non-modal fragment's type dismisses the modal. Clearing
                // the host type then shows the new fragment in the main frame with no animation
                // hint.
                await NavigateBackTo(FragmentJavaName(CurrentNonModalFragment.GetType()));
                attribute.FragmentHostViewType = null;
            }
            else if (request.IsClearModalStackRequest())
            {
                // This closes the modal stack and returns without showing the requested fragment.
                return await NavigateBackTo(FragmentJavaName(CurrentNonModalFragment.GetType()));
            }

            // The hint is stored on the request so OnFragmentChanging can read it back during the
            // base transaction.
            request.SetTransitionHint(transitionHint);
            SetToolbarNavigationHint(transitionHint);

            return await base.ShowFragment(view, attribute, request);
        }

        protected override void ShowNestedFragment(Type view, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            // all nested fragments are destined to be presented
            // as modals so we must check that the host fragment is visible
            ShowModalHostFragment();
            // The host fragment is created first because the base call adds the nested fragment
            // into the host's child manager.
            base.ShowNestedFragment(view, attribute, request);
        }

        protected async override Task<bool> CloseFragment(IMvxViewModel viewModel, MvxFragmentPresentationAttribute attribute)
        {
            if (IsModal)
            {
                // The modal back stack is searched for the view type being closed to decide which
                // manager performs the pop.
                var backStackContains = HasFragmentTypeInBackStack(ModalHostFragmentManager, FragmentJavaName(attribute.ViewType));

                // if the modal stack has this fragment type in the backstack then ensure
                // it pops off the back stack from the ModalHostFragment
                if (backStackContains)
                {
                    attribute.FragmentHostViewType = typeof(ModalContainerFragment);
                }
                else
                {
                    // If the view is not in the modal stack, the modal is dismissed and the close
                    // runs against the main manager.
                    DismissModalHostFragment();
                    attribute.FragmentHostViewType = null;
                }
            }

            if (!_navigateBackToInProgress)
            {
                // Outside NavigateBackTo, closing the view model type that is on screen clears any
                // pop-to-name name and flag the attribute carries.
                if (ActiveFragment?.ViewModel?.GetType() == viewModel.GetType())
                {
                    // if we are closing on the same fragment that is open go back instead
                    attribute.PopBackStackImmediateName = null;
                    attribute.PopBackStackImmediateFlag = default(MvxPopBackStack);
                }
            }

            var didClose = await base.CloseFragment(viewModel, attribute);
            // After any close, the modal layer is dismissed if its back stack has become empty.
            DismissModalHostFragment(onlyIfEmpty: true);

            return didClose;
        }

        /// <summary>
        /// This returns false when the type is in neither back stack or when the tagged fragment
        /// cannot be found as a FragmentBase&lt;ViewModelBase&gt;. If both stacks contain the type,
        /// the modal stack wins.
        /// </summary>
        async Task<bool> NavigateBackTo(string fragmentTypeName)
        {
            // special case for navigating back to the home view
            // need to handle this manually as it could be more 
            // complicated than just navigating back and there
            // is no fragment or presentation attributes involved
            if (fragmentTypeName == FragmentJavaName(typeof(HomeView)))
            {
                // Unwinding to home dismisses the modal and pops the whole main back stack, and it
                // reports success unconditionally.
                DismissModalHostFragment();
                ClearBackStack(NonModalFragmentManager);
                return true;
            }

            var isModalFragment = HasFragmentTypeInBackStack(ModalHostFragmentManager, fragmentTypeName);
            var isNormalFragment = HasFragmentTypeInBackStack(NonModalFragmentManager, fragmentTypeName);

            if (!isModalFragment && !isNormalFragment)
            {
                return false;
            }

            var fragment = (isModalFragment ? ModalHostFragmentManager : NonModalFragmentManager).FindFragmentByTag(fragmentTypeName) as FragmentBase<ViewModelBase>;

            if (fragment == null)
            {
                return false;
            }

            var attribute = GetPresentationAttribute(fragment);
            attribute.FragmentHostViewType = isModalFragment ? typeof(ModalContainerFragment) : null;
            // The close pops back to the entry with this name and uses the default flag.
            attribute.PopBackStackImmediateName = fragmentTypeName;
            attribute.PopBackStackImmediateFlag = default(MvxPopBackStack);

            // The flag is set only around the await, so CloseFragment leaves the name and flag set
            // above untouched.
            _navigateBackToInProgress = true;
            var didClose = await CloseFragment(fragment.ViewModel, attribute);
            _navigateBackToInProgress = false;

            return didClose;
        }

        bool HasFragmentTypeInBackStack(FragmentManager fragmentManager, string fragmentTypeName)
        {
            if (fragmentManager == null)
            {
                return false;
            }

            // Entries are scanned from newest to oldest and the first match returns true. A null
            // manager gives false.
            for (int i = fragmentManager.BackStackEntryCount - 1; i >= 0; i--)
            {
                var entry = fragmentManager.GetBackStackEntryAt(i);

                if (entry.Name == fragmentTypeName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A first fragment fades in, a Reverse hint slides it in from the left, and everything
        /// else slides in from the right. For example, a first in-stack fragment with a Reverse
        /// hint still fades.
        /// </summary>
        int GetFragmentEnterTransitionResource(bool firstFragmentInStack, TransitionNavigationHint transitionHint)
        {
            var result = Resource.Transition.SlideRight;

            if (firstFragmentInStack)
            {
                result = Resource.Transition.Fade;
            }
            else if (transitionHint == TransitionNavigationHint.Reverse)
            {
                result = Resource.Transition.SlideLeft;
            }

            return result;
        }

        int GetFragmentExitTransitionResource(TransitionNavigationHint transitionHint)
        {
            return transitionHint == TransitionNavigationHint.Reverse ? Resource.Transition.SlideRight : Resource.Transition.SlideLeft;
        }

        void SetToolbarNavigationHint(TransitionNavigationHint navigationHint)
        {
            // In modal mode the hint goes to the host's own toolbar. Otherwise it goes to the main
            // toolbar, if RegisterRootView found one.
            if (IsModal)
            {
                ModalHostFragment.Toolbar.TransitionHint = navigationHint;
            }
            else if (_toolbar != null)
            {
                _toolbar.TransitionHint = navigationHint;
            }
        }

        MvxFragmentPresentationAttribute GetPresentationAttribute(MvxFragment fragment)
        {
            // This rebuilds the request from the string MvvmCross stores in the fragment
            // arguments, then asks the fragment for its attribute. The cast requires the fragment
            // to implement IMvxOverridePresentationAttribute.
            var requestBundle = fragment.Arguments.GetString("__mvxViewModelRequest");            
            var request = base.NavigationSerializer.Serializer.DeserializeObject<MvxViewModelRequest>(requestBundle);
            var attribute = ((IMvxOverridePresentationAttribute)fragment).PresentationAttribute(request) as MvxFragmentPresentationAttribute;
            // The view type is set to the fragment's runtime type, so CloseFragment searches back
            // stacks by that type's Java name.
            attribute.ViewType = fragment.GetType();
            return attribute;
        }

        bool HandleBackButton(FragmentManager fragmentManager)
        {
            // Only the fragment in ContentFrame is asked to handle the key. A fragment that does
            // not implement IBackButtonHandler counts as not handled.
            var backhandler = fragmentManager.FindFragmentById(Resource.Id.ContentFrame) as IBackButtonHandler;
            return backhandler != null && backhandler.HandleBackKey();
        }

        void ShowModalHostFragment()
        {
            if (IsModal)
            {
                return;
            }

            // perform modal reveal animation
            TransitionManager.BeginDelayedTransition(_modalPopupRoot, GetModalEnterTransition());
            _modalScrim.Visibility = ViewStates.Visible;
            _modalContainer.Visibility = ViewStates.Visible;
            _modalPopupRoot.Visibility = ViewStates.Visible;

            var transaction = NonModalFragmentManager.BeginTransaction();
            transaction.Add(Resource.Id.ModalFragmentContainer, new ModalContainerFragment(), ModalContainerFragmentTag);
            transaction.CommitAllowingStateLoss();
            // Running pending transactions right away adds the host synchronously, so the
            // ModalHostFragment lookup on the next line can find it.
            NonModalFragmentManager.ExecutePendingTransactions();

            // The host shares the view model of the non-modal fragment beneath it.
            ModalHostFragment.ViewModel = (CurrentNonModalFragment as FragmentBase<ViewModelBase>)?.ViewModel;
            _messenger.Value?.Publish(new ModalViewChangedMessage(this, blocking: false, started: true));
        }

        /// <summary>
        /// The scrim fades while the container scales and fades in with an overshoot of tension
        /// 1.0.
        /// </summary>
        Transition GetModalEnterTransition()
        {
            var inflater = TransitionInflater.From(OloApp.AppContext);

            var fade = inflater.InflateTransition(Resource.Transition.Fade);
            fade.AddTarget(Resource.Id.ModalScrim);
            var transitionSet = new TransitionSet();
            transitionSet.AddTransition(fade);

            var enter = inflater.InflateTransition(Resource.Transition.ScaleFade);
            enter.AddTarget(Resource.Id.ModalFragmentContainer);
            enter.SetInterpolator(new OvershootInterpolator(1.0f));
            transitionSet.AddTransition(enter);

            return transitionSet;
        }

        void DismissModalHostFragment(bool onlyIfEmpty = false)
        {
            // This does nothing when no modal is showing, or when only an empty stack may be
            // dismissed and entries remain.
            if (!IsModal || (onlyIfEmpty && ModalHostFragmentManager.BackStackEntryCount > 0))
            {
                return;
            }

            // The flag is set first, so IsModal and CurrentModalFragment report non-modal for the
            // whole exit animation.
            _isDismissingModal = true;

            var listener = new OloTransitionListener();
            listener.TransitionEnd = OnModalExitAnimationEnd;

            var exit = GetModalExitTransition().AddListener(listener);

            TransitionManager.BeginDelayedTransition(_modalPopupRoot, exit);
            // Only the host view and the scrim are hidden here. The container and popup root stay
            // visible until the animation ends.
            ModalHostFragment.View.Visibility = ViewStates.Gone;
            _modalScrim.Visibility = ViewStates.Gone;
        }

        Transition GetModalExitTransition()
        {
            var inflater = TransitionInflater.From(OloApp.AppContext);

            var fade = inflater.InflateTransition(Resource.Transition.Fade);
            fade.AddTarget(Resource.Id.ModalScrim);
            var transitionSet = new TransitionSet();
            transitionSet.AddTransition(fade);

            var exit = inflater.InflateTransition(Resource.Transition.ScaleFade);
            // The exit targets ModalFragmentRoot rather than the container, with an
            // anticipate-overshoot curve.
            exit.AddTarget(Resource.Id.ModalFragmentRoot);
            exit.SetInterpolator(new AnticipateOvershootInterpolator(1.0f));
            transitionSet.AddTransition(exit);

            return transitionSet;
        }

        void OnModalExitAnimationEnd()
        {
            // The modal back stack is cleared before the host is removed. ModalHostFragmentManager
            // ignores the dismissal flag, so it can still reach the host here.
            ClearBackStack(ModalHostFragmentManager);

            if (ModalHostFragment != null)
            {
                ModalHostFragment.ViewModel = null;

                NonModalFragmentManager.BeginTransaction()
                    .Remove(ModalHostFragment)
                    .CommitAllowingStateLoss();
                NonModalFragmentManager.ExecutePendingTransactions();
            }

            _modalContainer.Visibility = ViewStates.Gone;
            _modalPopupRoot.Visibility = ViewStates.Gone;
            // The flag is reset only after the host is removed and the views are hidden, and only
            // then do listeners hear that the modal ended.
            _isDismissingModal = false;
            _messenger.Value?.Publish(new ModalViewChangedMessage(this, blocking: false, started: false));
        }

        void UpdateToolbarFragment()
        {
            var activeFragment = ActiveFragment as IFragmentBase;
            
            if (activeFragment == null)
            {
                return;
            }
  
            // An existing toolbar fragment with the active fragment's tag is reused; otherwise the
            // active fragment creates a new one.
            var toolbarFragmentTag = activeFragment.ToolbarFragmentTag;
            var toolbarFragment = NonModalFragmentManager.FindFragmentByTag(toolbarFragmentTag) as OloFragmentBase 
                                    ?? activeFragment.CreateToolbarFragment();

            // Content is replaced only when the toolbar fragment is not already added, so
            // returning to a screen with the same toolbar content does nothing.
            if (!toolbarFragment.IsAdded)
            {
                // transition in the toolbar content
                var transition = TransitionInflater.From(OloApp.AppContext).InflateTransition(Resource.Transition.ReplaceToolbar);
                // The toolbar view is excluded from the transition, which is applied to both the
                // toolbar container and the drawer.
                transition.ExcludeTarget(Resource.Id.Toolbar, true);
                TransitionManager.BeginDelayedTransition(_toolbarContainer, transition);
                TransitionManager.BeginDelayedTransition(_drawer, transition);

                NonModalFragmentManager.BeginTransaction()
                        .Replace(Resource.Id.ExtendedToolbarContentFrame, toolbarFragment, toolbarFragmentTag)
                        .CommitAllowingStateLoss();

                NonModalFragmentManager.ExecutePendingTransactions();
            }
        }

        void CloseDrawer()
        {
            if (DrawerIsOpen)
            {
                _drawer.CloseDrawer(DrawerGravity);
            }
        }

        void PopBackStackImmediate(FragmentManager fragmentManager)
        {
            if (fragmentManager != null)
            {
                fragmentManager.PopBackStackImmediate();
            }
        }

        void ClearBackStack(FragmentManager fragmentManager)
        {
            if (fragmentManager != null)
            {
                // PopBackStackInclusive with a null name pops
                // every entry and leaves only the root fragment that was never added to the back
                // stack.
                fragmentManager.PopBackStackImmediate(null, FragmentManager.PopBackStackInclusive);
            }
        }
    }

    /// <summary>
    /// Supplies the feedback data as a dictionary of string keys and values.
    /// </summary>
    public class FeedbackDataProvider : IFeedbackDataProvider
    {
        public IDictionary<string, string> GetData()
        {
            // Each call returns a new empty dictionary.
            return new Dictionary<string, string>();
        }
    }
}
