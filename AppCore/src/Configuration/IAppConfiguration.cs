/*
 * Declares the read-only settings the app core reads from its configuration. These cover
 * environment and keys, identity strings such as name, version and device id, menu item lists,
 * feature flags, external URLs, and curbside and Facebook settings. Every member is a getter
 * except ApplyStyles, which takes no input, so implementations decide what styling it applies.
 */
using System.Collections.Generic;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using MibeRex.Entities;

namespace AppCore.Configuration
{
    public interface IAppConfiguration
    {
        Environment CurrentEnvironment { get; }

        EnvironmentKeys Keys { get; }

        string ApplicationName { get; }

        string ApplicationVersion { get; }

        string DeviceId { get; }

        string StoreNamePrefix { get; }

        /// <summary>
        /// Menu lists hold IMenuItem entries, each deciding its own visibility for a given user and
        /// key-value store.
        /// </summary>
        IList<IMenuItem> MainMenuItems { get; }

        IList<IMenuItem> HomeMenuItems { get; }

        LevelUpConfiguration LevelUpConfiguration { get; }

        bool PrimarilyOrderingEnabled { get; }

        string FeedbackUrl { get; }

        string ExternalLoyaltySiteUrl { get; }

        string AccountUrl { get; }

        bool DisableContactPreferences { get; }

        bool ShowLegend { get; }

        bool SupportsOffersInbox { get; }

        bool SupportsQRCode { get; }

        bool SupportsAppleSignin { get; }

        string OnDemandUrl { get; }

        string VersionLabel { get; }

        string UrlScheme { get; }

        string CurbsideToken { get; }

        string CurbsideAccountName { get; }

        string AppLinks { get; }

        List<DeliveryMode> CurbsideSupportedHandoffModes { get; }

        CurbsideTrackingProvider CurbsideTrackingProvider { get; }

        string FBApplicationId { get; }

        string FBApplicationDisplayName { get; }

        bool ForceWebViewLogin { get; }

        bool DisplayRewardPoints { get; }

        string DisplayGroupStyle { get; }

        void ApplyStyles();
    }
}
