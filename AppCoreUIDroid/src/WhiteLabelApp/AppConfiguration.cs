/*
 * Supplies the fixed settings for one app build by overriding AppConfigBase members: names,
 * feature switches, error-report tags, the keys object and the main and home menus. Most members
 * return constants. The keys and the loyalty configuration are built lazily, once per instance.
 * The menu factories and the handoff-mode list create new objects on every call.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AppCore.Configuration;
using AppCore.ViewModels.Feedback;
using AppCoreUI.Droid.Configuration;
using MibeRex.Entities;

namespace WhiteLabelApp
{
	public class AppConfiguration : AppConfigBase
	{
		/// <summary>
		/// Takes the Android context only to pass it on to the base class.
		/// </summary>
		public AppConfiguration(Context context) : base(context)
		{
		}


		public override string ApplicationName => "RalmeVel";
		public override string StoreNamePrefix => "RalmeVel";
		public override string FBApplicationId => "";
		public override string FBApplicationDisplayName => "";

		public override bool ForceWebViewLogin => false;

		/// <summary>
		/// Built on the first read of Keys and reused for the life of this instance; Lazy's default
		/// mode lets only one thread run the factory.
		/// </summary>
		readonly Lazy<EnvironmentKeys> _keys = new Lazy<EnvironmentKeys>(() =>
			{
				return new EnvironmentKeys("YOUR_API_KEY");
			});

		protected override IList<IMenuItem> CreateMainMenu()
		{
			return new List<IMenuItem>{
				new StartOrderMenuItem ("Find Locations", "menu_search.png", (OrderMode)"orderahead"),
                new StandardMenuItem ("Feedback", "menu_feedback.png",typeof(FeedbackTargetViewModel)),
				new SubMenuItem ("Privacy & Agreements", "menu_info.png", new List<IMenuItem>{
					new WebViewMenuItem("User Agreement", "", "https://ordering.example/user-agreement?restrictedFlow=true"),
					new WebViewMenuItem("Privacy Policy", "", "https://ordering.example/privacy-policy?restrictedFlow=true"),
					new WebViewMenuItem("Online Tracking Opt Out Guide", "", "https://vendor.example/on-line-tracking-opt-out-guide/"),
					new WebViewMenuItem("Open Source Licenses", "", "local://LicenseInfo.txt"), //local works!
					}),
			};
		}

		protected override IList<IMenuItem> CreateHomeMenu()
		{
			// Both recent-orders entries share one label and icon and differ only in item type.
			return new List<IMenuItem> {
				new StartOrderMenuItem ("Start new order", "menu_startorder.png", (OrderMode)"orderahead"),
                new RecentOrdersMenuItem ("Your recent orders", "menu_recentorders.png"),
                new ViewMostRecentGuestOrderMenuItem("Your recent orders", "menu_recentorders.png"),
				new FavoritesMenuItem ("Your favorites", "menu_favorites.png"),
			};
		}
		/// <summary>
		/// The release number and commit in these tags also appear in VersionLabel, so update both
		/// together.
		/// </summary>
		public override IList<string> GetErrorTags()
		{
			return new List<string> {"app:RalmeVel", "release:67", "commit:5a90fe1d4"};
		}


		/// <summary>
		/// Same lazy pattern as _keys: one instance, created on first access through the property
		/// below.
		/// </summary>
		readonly Lazy<LevelUpConfiguration> _levelUpConfig = new Lazy<LevelUpConfiguration>(() => new LevelUpConfiguration("", "", "", true));
		public override LevelUpConfiguration LevelUpConfiguration => _levelUpConfig.Value;

		public override bool PrimarilyOrderingEnabled => true;
		public override string FeedbackUrl => "";
		public override string ExternalLoyaltySiteUrl => "";
		public override string UrlScheme => "ralmevel";
		public override string AccountUrl => "";
		public override bool DisableContactPreferences => false;
		public override bool ShowLegend => true;
		public override bool SupportsOffersInbox => false;
		public override bool SupportsQRCode => false;
		public override bool SupportsAppleSignin => false;

		public override EnvironmentKeys Keys => _keys.Value;
		public override string OnDemandUrl => ""; //not supported?
		public override string VersionLabel => "v67 #5a90fe1d4"; //not supported on Android
		public override string CurbsideToken => ""; //not supported
		public override string CurbsideAccountName => ""; //not supported
		/// <summary>
		/// Expression body: each read returns a fresh empty list, so adding to it changes nothing
		/// stored here.
		/// </summary>
		public override List<DeliveryMode> CurbsideSupportedHandoffModes => new List<DeliveryMode>(); // not supported
		public override CurbsideTrackingProvider CurbsideTrackingProvider => CurbsideTrackingProvider.None; //not supported
		public override string AppLinks => "";
		public override bool DisplayRewardPoints => true;
		public override bool EnableFirebaseAnalytics => true;
		public override string DisplayGroupStyle => "default";
	}
}
