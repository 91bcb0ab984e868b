/*
 * Base class for Android app configuration. Subclasses supply brand-specific values through
 * abstract members, while device and package details come from the Context passed to the
 * constructor. The main menu, home menu and error tags are each built once, on first read, through
 * Lazy wrappers around the subclass factories. The environment is fixed to Live, and order modes
 * default to a single order-ahead entry unless overridden.
 */
using System.Collections.Generic;
using Android.Provider;
using AppCore.Configuration;
using MibeRex.Entities;
using System;
using Android.Content;
using Android.Content.PM;

namespace AppCoreUI.Droid.Configuration
{
    public abstract class AppConfigBase : IAppConfiguration
    {
        private readonly Lazy<IList<IMenuItem>> _mainMenu;
        private readonly Lazy<IList<IMenuItem>> _homeMenu;
        private readonly Lazy<IList<string>> _errorTags;

        private readonly Context _context;

        public abstract EnvironmentKeys Keys { get; }
        public abstract string ApplicationName { get; }
        public abstract string StoreNamePrefix { get; }
        public abstract string FBApplicationId { get; }
        public abstract string FBApplicationDisplayName { get; }
        public abstract bool ForceWebViewLogin { get; }

        protected abstract IList<IMenuItem> CreateMainMenu();
        protected abstract IList<IMenuItem> CreateHomeMenu();
        public abstract LevelUpConfiguration LevelUpConfiguration { get; }
        public abstract IList<string> GetErrorTags();

        public abstract bool PrimarilyOrderingEnabled { get; }
        public abstract string FeedbackUrl { get; }
        public abstract string ExternalLoyaltySiteUrl { get; }
        public abstract string AccountUrl { get; }
        public abstract bool DisableContactPreferences { get; }
        public abstract bool ShowLegend { get; }
        public abstract bool SupportsOffersInbox { get; }
        public abstract bool SupportsQRCode { get; }
        public abstract bool SupportsAppleSignin { get; }
        public abstract string OnDemandUrl { get; }
        public abstract string VersionLabel { get; }
        public abstract string UrlScheme { get; }
        public abstract string CurbsideToken { get; }
        public abstract string CurbsideAccountName { get; }
        public abstract List<DeliveryMode> CurbsideSupportedHandoffModes { get; }
        public abstract bool DisplayRewardPoints { get; }
        public abstract bool EnableFirebaseAnalytics { get; }
        public abstract string DisplayGroupStyle { get; }
        public abstract CurbsideTrackingProvider CurbsideTrackingProvider { get; }
        public abstract string AppLinks { get; }

        protected AppConfigBase(Context context)
        {
            // The factories are wrapped instead of called here, so no subclass method runs from
            // the base constructor before the subclass's fields are set. The first read of each
            // property calls its factory and caches the result.
            _mainMenu = new Lazy<IList<IMenuItem>>(() => CreateMainMenu());
            _homeMenu = new Lazy<IList<IMenuItem>>(() => CreateHomeMenu());
            // ErrorTags reads this cached result; calling GetErrorTags directly bypasses the
            // cache.
            _errorTags = new Lazy<IList<string>>(GetErrorTags);

            _context = context;
        }

        /// <summary>
        /// Always Live (production), whatever the subclass supplies.
        /// </summary>
        public AppCore.Configuration.Environment CurrentEnvironment => AppCore.Configuration.Environment.Live;

        internal EnvironmentKeys PlatformKeys => Keys;

        /// <summary>
        /// The version name is read from the package manager on every access and is not cached.
        /// </summary>
        public string ApplicationVersion => _context.PackageManager.GetPackageInfo(_context.PackageName, PackageInfoFlags.MatchDefaultOnly).VersionName;

        /// <summary>
        /// The Android ID is fetched from secure settings through the context's content resolver on
        /// each read.
        /// </summary>
        public string DeviceId => Settings.Secure.GetString(_context.ContentResolver, Settings.Secure.AndroidId);

        public IList<IMenuItem> MainMenuItems => _mainMenu.Value;

        public IList<IMenuItem> HomeMenuItems => _homeMenu.Value;

        public IList<string> ErrorTags => _errorTags.Value;

        public void ApplyStyles()
        {
        }

        /// <summary>
        /// Each read returns a new list, so a caller can change it without affecting later reads.
        /// Its one entry is an OrderMode converted from a string.
        /// </summary>
        public virtual List<OrderMode> OrderModes => new List<OrderMode>
            {
                (OrderMode)"orderahead",
            };
    }
}
