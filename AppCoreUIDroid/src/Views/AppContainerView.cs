/*
 * Main activity that hosts the app shell: a toolbar, a navigation drawer and a root view handed to
 * the Presenter, which drives screen navigation. OnCreate prepares MvvmCross, Xamarin.Essentials
 * and the presenter, while OnViewModelSet (run during base.OnCreate) inflates the layout and wires
 * the drawer toggle, the back-stack listener and the basket refresh; both must finish before
 * OnResume uses the toolbar and presenter. The toolbar's navigation icon switches between the
 * drawer icon and a back arrow according to the fragment back stack depth, and the options menu
 * can show a basket item and a deprecation warning item. Counters fed by ModalViewChangedMessage
 * hide the main content from accessibility while modals show, and block the back key while
 * blocking modals show. A deprecated-version dialog appears automatically once per install,
 * tracked in shared preferences.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Transitions;
using Android.Views;
using Android.Views.Accessibility;
using AppCore;
using AppCore.Annotations;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels;
using AppCoreUI.Droid.Controls;
using AppCoreUI.Droid.Dialogs;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.DroidResources;
using MvvmCross;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Messenger;
using Mindscape.Raygun4Net;
using Xamarin.Essentials;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using MvvmCross.Localization;
using Android.Gms.Maps;

namespace AppCoreUI.Droid.Views
{
    [IntentFilter(new string[] { Android.Content.Intent.ActionView, }, DataScheme = "@string/DataScheme",
        Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault })]
    [MvvmCross.Platforms.Android.Presenters.Attributes.MvxActivityPresentation(ViewModelType = typeof(AppContainerViewModel))]
    public class AppContainerView : MvxAppCompatActivity, ITitleBar
    {
        internal static readonly string ChannelId = "default";

        // The tag lets the fragment manager find an existing warning dialog again, for example one
        // restored after the activity is recreated, instead of creating a second one.
        private const string VersionDeprecationWarningDialogTag = "VersionDeprecationWarningDialog";
        // Private preferences file and key that record whether the startup warning has already
        // been shown; the value persists across app launches.
        private const string VersionDeprecationWarningPreferences = "VersionDeprecationPrefs";
        private const string VersionDeprecationShownKey = "LollipopWarningShown";

        private View _drawerContainer;
        private DrawerLayout _drawer;
        private Drawable _backArrow;
        private Drawable _drawerIcon;
        private MvxActionBarDrawerToggle _drawerToggle;

        private Presenter _presenter;
        private OloToolbar _toolbar;

        private IAnalyticsDispatcher _analyticsEngine;
        private bool _initialized; // Accessibility - Crazy hack to fixing focusing issues... look away...
        private MvxSubscriptionToken _modalViewChangedToken;
        // Counts of open non-blocking and blocking modal views, kept by OnModalViewChanged and
        // never decremented below zero.
        private int _currentModalViewCount;
        private int _currentBlockingModalViewCount;

        public string CurrentTitle
        {
            get
            {
                return _toolbar.CurrentTitle;
            }
            set
            {
                // With an empty fragment back stack the user is on a root screen, so the drawer
                // icon is shown; any pushed fragment switches it to the back arrow, and the
                // matching accessibility label comes from GetNavigationContentDescription.
                var navigationIcon = SupportFragmentManager.BackStackEntryCount == 0 ? _drawerIcon : _backArrow;
                _toolbar.TransitionTo(value, navigationIcon, GetNavigationContentDescription(navigationIcon));
            }
        }

        // True only when the version is flagged deprecated and the preference flag is not yet set,
        // so the dialog opens by itself at most once; the menu item still lets the user reopen it.
        private bool ShowVersionWarningOnStartup => WhiteLabelApp.OloApp.IsDeprecated && !HasShownVersionWarning();

        // Any modal view hides the main content from accessibility, but only blocking ones make
        // OnBackPressed ignore the back key.
        private bool ModalViewsShowing => _currentModalViewCount + _currentBlockingModalViewCount > 0;
        private bool ShouldBlockBackButton => _currentBlockingModalViewCount > 0;

        private new AppContainerViewModel ViewModel => (AppContainerViewModel)base.ViewModel;

        // Set by the drawer toggle's opened and closed handlers; it drives the menu contents, the
        // navigation click behaviour and the navigation icon's accessibility label.
        private bool IsDrawerOpen { get; set; }

        // Accessibility - Crazy hack to fixing focusing issues... look away...
        public override bool DispatchPopulateAccessibilityEvent(AccessibilityEvent e)
        {
            // Only window-state-changed events are intercepted: the first one returns false and
            // every later one returns true, in both cases without calling the base, so the base
            // never populates these events. Other event types go through the base implementation.
            if (e.EventType == EventTypes.WindowStateChanged)
            {
                if (!_initialized)
                {
                    _initialized = true;
                    return false;
                }
                return true;
            }
            return base.DispatchPopulateAccessibilityEvent(e);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Xamarin.Essentials needs permission results forwarded so its pending permission
            // requests can complete; the base call keeps the normal activity handling.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // The drawer toggle keeps configuration-dependent state of its own and must be told
            // about changes such as rotation.
            _drawerToggle.OnConfigurationChanged(newConfig);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.CurrentBasket, menu);

            bool showBasket = false;
            // The basket item is visible only when a basket exists, the drawer is closed and the
            // current non-modal fragment lacks HideBasketAttribute; a missing presenter or
            // fragment counts as not hiding. Example: basket set, drawer closed, no current
            // fragment gives showBasket true.
            if (ViewModel.CurrentBasket != null && !IsDrawerOpen)
            {
                showBasket = _presenter == null || _presenter.CurrentNonModalFragment == null || !_presenter.CurrentNonModalFragment.HasAttribute<HideBasketAttribute>();
            }

            menu.FindItem(Resource.Id.ShowCurrentBasket).SetVisible(showBasket);
            if (showBasket)
            {
                menu.SetTintedIconToMenuItem(Resource.Id.ShowCurrentBasket, Resources.GetDrawable(Resource.Drawable.basket), this);
            }

            // Animates the toolbar as menu items appear or disappear after this rebuild.
            TransitionManager.BeginDelayedTransition(_toolbar);

            // The second menu resource is inflated into the same menu, so the warning item sits
            // alongside the basket item whenever the version is deprecated and the drawer is
            // closed.
            if (WhiteLabelApp.OloApp.IsDeprecated && !IsDrawerOpen)
            {
                MenuInflater.Inflate(Resource.Menu.VersionDeprecationWarning, menu);
                var deprecationMenuItem = menu.FindItem(Resource.Id.VersionDeprecation);
                deprecationMenuItem?.SetTitle(ViewModel.Language.GetText("VersionDeprecationWarning_Title_Android"));
                menu.SetTintedIconToMenuItem(Resource.Id.VersionDeprecation, Resources.GetDrawable(Resource.Drawable.alert), this);
            }
            return true;
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            bool result = base.OnPrepareOptionsMenu(menu);
            // Accessibility set-up for the menu items is reapplied on each prepare, after the base
            // has finished preparing the menu.
            FindViewById(Resource.Id.MainAppContainer).SetupMenuAccessibility(menu);
            return result;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.ShowCurrentBasket)
            {
                // The basket command runs on a worker thread; this method does not wait for it and
                // still returns the base result.
                Task.Run(async () =>
                {
                    await ViewModel.ViewCurrentBasketCommand.ExecuteAsync();
                });
            }
            else if (item.ItemId == Resource.Id.VersionDeprecation)
            {
                ShowVersionWarningDialog();
            }

            return base.OnOptionsItemSelected(item);
        }

        // Android back shouldn't close the app, instead it should return to the previous screen (or attempt to)
        public override void OnBackPressed()
        {
            // While any blocking modal is open the key press is consumed and nothing navigates.
            if (ShouldBlockBackButton)
            {
                return;
            }

            // The presenter is asked to go back first; only when it returns false does the default
            // activity behaviour run, which may finish the activity.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (!await _presenter.NavigateBack(true))
                {
                    base.OnBackPressed();
                }
            });
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Listener registration and the map warm-up start before MvvmCross set-up; the warm-up
            // runs in the background and does not delay the rest.
            this.AddEventListeners();
            WarmUpMaps();

            // MvvmCross must be fully initialised before base.OnCreate, which attaches the view
            // model and so calls OnViewModelSet to inflate the layout and wire the toolbar.
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            AppCenter.Start("APP_CENTER_APP_SECRET", typeof(Analytics));
            RaygunClient.Current.AttachPulse(this);
            // The base receives null instead of the saved bundle, while Xamarin.Essentials below
            // still gets the real bundle.
            base.OnCreate(null);

            Xamarin.Essentials.Platform.Init(this, bundle);
            _analyticsEngine = Mvx.Resolve<IAnalyticsDispatcher>();

            // The AppRoot view exists only after base.OnCreate has run OnViewModelSet and set the
            // content view, so registration has to come last.
            _presenter = Mvx.IoCProvider.Resolve<Presenter>();
            _presenter.RegisterRootView(FindViewById<ViewGroup>(Resource.Id.AppRoot));
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The token is kept so OnPause can unsubscribe; the subscription and the toolbar
            // handler live only while the activity is resumed.
            _modalViewChangedToken = Mvx.Resolve<IMvxMessenger>().Subscribe<ModalViewChangedMessage>(OnModalViewChanged);
            _toolbar.AnimatedNavigationClick += OnNavigationClick;

            // On the first resume of a deprecated version the dialog is shown and the flag
            // persisted at once. Otherwise a warning dialog that still exists gets its dismissed
            // handler back, since OnPause removed it, and the initial accessibility focus is
            // overridden.
            if (ShowVersionWarningOnStartup)
            {
                ShowVersionWarningDialog();
                SetVersionWarningShown();
            }
            else
            {
                var dialog = GetVersionWarningDialog();
                if (dialog != null)
                {
                    dialog.DialogDismissed += OnDialogDismissed;
                }
                OverrideInitialAdaFocus();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            _toolbar.AnimatedNavigationClick -= OnNavigationClick;
            // The token is cleared after unsubscribing, so a second pause without a resume skips
            // this block.
            if (_modalViewChangedToken != null)
            {
                Mvx.Resolve<IMvxMessenger>().Unsubscribe<ModalViewChangedMessage>(_modalViewChangedToken);
                _modalViewChangedToken = null;
            }

            var dialog = GetVersionWarningDialog();
            if (dialog != null)
            {
                dialog.DialogDismissed -= OnDialogDismissed;
            }
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            // A view intent delivered to the running activity passes its data URI string, or null
            // when there is none, to UrlProcessor together with the presenter.
            UrlProcessor.HandleNavigationResult(intent?.Data?.ToString(), Mvx.IoCProvider.Resolve<Presenter>());
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // The layout is set here rather than in OnCreate; every view lookup below depends on
            // it.
            SetContentView(Resource.Layout.AppContainer);

            _drawerContainer = FindViewById(Resource.Id.MainMenuFrame);
            // Both navigation icons are tinted with the theme's header text colour; their
            // references are later compared in GetNavigationContentDescription.
            var iconColor = this.GetThemeColor(Resource.Attribute.olo_color_header_text);

            _drawerIcon = Resources.GetDrawable(Resource.Drawable.menu);
            _drawerIcon.SetLegacyTint(iconColor);

            _backArrow = Resources.GetDrawable(Resource.Drawable.arrow_back);
            _backArrow.SetLegacyTint(iconColor);

            _drawer = FindViewById<DrawerLayout>(Resource.Id.DrawerLayout);
            _toolbar  = FindViewById<OloToolbar>(Resource.Id.Toolbar);
            SetSupportActionBar(_toolbar);

            _drawerToggle = new MvxActionBarDrawerToggle(this, _drawer, _toolbar,
               Resource.String.OpenMenu,
               Resource.String.CloseMenu);

            // Opening the drawer rebuilds the menu without the basket and warning items, switches
            // the navigation icon's accessibility label to the close-menu text and publishes
            // MainMenuOpenedMessage.
            _drawerToggle.DrawerOpened += (object s, ActionBarDrawerEventArgs a) =>
           {
               IsDrawerOpen = true;
               InvalidateOptionsMenu();
               _toolbar.AnimatedNavigationContentDescription = GetNavigationContentDescription(_toolbar.AnimatedNavigationIcon);

               ViewModel?.Messenger?.Publish(new MainMenuOpenedMessage(this));
           };
            // Closing reverses this: version info is hidden, the menu is rebuilt with its normal
            // items and the label returns to the open-menu text.
            _drawerToggle.DrawerClosed += (object s, ActionBarDrawerEventArgs a) =>
            {
                ViewModel?.Messenger?.Publish(new HideVersionInfoMessage(ViewModel));
                IsDrawerOpen = false;
                InvalidateOptionsMenu();
                _toolbar.AnimatedNavigationContentDescription = GetNavigationContentDescription(_toolbar.AnimatedNavigationIcon);
            };
            _drawer.SetDrawerListener(_drawerToggle);

            // The toolbar's own animated navigation icon replaces both the home-as-up arrow and
            // the toggle's indicator; its clicks reach OnNavigationClick instead.
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            _drawerToggle.DrawerIndicatorEnabled = false;

            // Removing before adding keeps a single subscription if the view model is set again.
            SupportFragmentManager.BackStackChanged -= onFragmentBackStackChanged;
            SupportFragmentManager.BackStackChanged += onFragmentBackStackChanged;

            // A changed basket triggers a menu rebuild so the basket item's visibility follows the
            // view model.
            ViewModel.PropertyChanged += (object s, System.ComponentModel.PropertyChangedEventArgs a) =>
            {
                if (a.PropertyName == nameof(ViewModel.CurrentBasket))
                {
                    InvalidateOptionsMenu();
                }
            };

            ViewModel.ShowSideMenuCommand.Execute();
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Syncs the toggle with the drawer's open or closed state after the activity's own
            // restore has run.
            _drawerToggle.SyncState();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Location tracking stops with the activity unless the view model keeps tracking in
            // the background.
            if (!ViewModel.LocationTracksInBackground)
            {
                ViewModel.StopLocationServiceCommand.Execute();
            }
        }

        public void SetAdaFocusOnTitle()
        {
            _toolbar.SetAdaFocusOnTitle();
        }

        private void OverrideInitialAdaFocus()
        {
            // Only fragments implementing IFragmentBase take part; for any other fragment nothing
            // changes.
            if (!(_presenter.ActiveFragment is IFragmentBase activeFragment))
            {
                return;
            }

            // The flag stays set for one second on a worker thread; after the delay the fragment
            // sets its initial focus itself and the flag is cleared.
            activeFragment.OverrideInitialAdaFocus = true;
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                activeFragment.SetInitialAdaFocus();
                activeFragment.OverrideInitialAdaFocus = false;
            });
        }

        private void WarmUpMaps()
        {
            // Creates a throwaway MapView on a worker thread and takes it through create, pause
            // and destroy; any exception is swallowed, so startup continues whatever happens.
            Task.Run(() =>
            {
                try
                {
                    var mapView = new MapView(Application.Context);
                    mapView.OnCreate(null);
                    mapView.OnPause();
                    mapView.OnDestroy();
                }
                catch { }
            });
        }

        private void OnNavigationClick(object sender, EventArgs e)
        {
            // Pushed fragments take priority and the click acts like the back key; with an empty
            // back stack it toggles the drawer. Example: no back stack and a closed drawer opens
            // the drawer.
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                OnBackPressed();
            }
            else if (IsDrawerOpen)
            {
                _drawer.CloseDrawer(_drawerContainer);
            }
            else
            {
                _drawer.OpenDrawer(_drawerContainer);
            }
        }

        private void OnModalViewChanged(ModalViewChangedMessage message)
        {
            // Each start increments the matching counter and each end decrements it, stopping at
            // zero so an unmatched end is ignored. Example: two non-blocking starts then one end
            // leave the count at 1, so the main container stays hidden.
            if (message.IsBlocking)
            {
                if (message.IsStarted)
                {
                    _currentBlockingModalViewCount++;
                }
                else if (_currentBlockingModalViewCount > 0)
                {
                    _currentBlockingModalViewCount--;
                }
            }
            else if (message.IsStarted)
            {
                _currentModalViewCount++;
            }
            else if (_currentModalViewCount > 0)
            {
                _currentModalViewCount--;
            }

            // NoHideDescendants removes the whole main container from the accessibility tree while
            // any modal shows; Auto restores it once both counts reach zero.
            this.FindViewById<ViewGroup>(Resource.Id.MainAppContainer).ImportantForAccessibility = ModalViewsShowing ? ImportantForAccessibility.NoHideDescendants : ImportantForAccessibility.Auto;
        }

        private void ShowVersionWarningDialog()
        {
            // Reuses an existing dialog with this tag or creates one, then shows it under that
            // tag.
            GetVersionWarningDialog(true).Show(SupportFragmentManager, VersionDeprecationWarningDialogTag);
        }

        private ConfirmDialogFragment GetVersionWarningDialog(bool createIfNeeded = false)
        {
            // Without createIfNeeded this returns null when no dialog with the tag exists. A newly
            // created dialog gets its dismissed handler here; an existing one gets it in OnResume.
            var fragment = SupportFragmentManager.FindFragmentByTag(VersionDeprecationWarningDialogTag) as ConfirmDialogFragment;
            if (fragment == null && createIfNeeded)
            {
                fragment = ConfirmDialogFragment.GetInstanceWithTitle(ViewModel.Language.GetText("VersionDeprecationWarning_Title_Android"),
                ViewModel.Language.GetText("VersionDeprecationWarning_Text_Android"), ViewModel.Language.GetText("Button_Ok"));
                fragment.DialogDismissed += OnDialogDismissed;
            }
            return fragment;
        }

        private void OnDialogDismissed(object sender, EventArgs args)
        {
            // Returns accessibility focus to the toolbar title after the dialog closes.
            SetAdaFocusOnTitle();
            SetAdaFocusOnTitle();
        }

        private bool HasShownVersionWarning()
        {
            // A missing preference reads as false, so a fresh install shows the warning.
            return GetSharedPreferences(VersionDeprecationWarningPreferences, FileCreationMode.Private).GetBoolean(VersionDeprecationShownKey, false);
        }

        private void SetVersionWarningShown()
        {
            // Commit writes synchronously, so the flag is stored before the method returns.
            GetSharedPreferences(VersionDeprecationWarningPreferences, FileCreationMode.Private).Edit().PutBoolean(VersionDeprecationShownKey, true).Commit();
        }

        private void onFragmentBackStackChanged(object sender, EventArgs args)
        {
            InvalidateOptionsMenu();
            // The drawer can be swiped open only at root level; any back stack entry locks it
            // closed, and the menu is rebuilt for the new screen.
            var lockMode = SupportFragmentManager.BackStackEntryCount == 0 ? DrawerLayout.LockModeUnlocked : DrawerLayout.LockModeLockedClosed;
            _drawer.SetDrawerLockMode(lockMode);
        }

        private string GetNavigationContentDescription(Drawable navigationIcon)
        {
            // Compares drawable references, so only the two icons created in OnViewModelSet match;
            // any other icon, including null, gets an empty description. The drawer icon's label
            // depends on whether the drawer is open.
            if (navigationIcon == _backArrow)
            {
                return ViewModel.Language.GetText("Home_Ada_Back");
            }
            else if (navigationIcon == _drawerIcon)
            {
                return ViewModel.Language.GetText(IsDrawerOpen ? "Home_Ada_Close_Menu" : "Home_Ada_Menu");
            }
            return string.Empty;
        }
    }
}
