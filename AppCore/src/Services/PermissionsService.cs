/*
 * Wraps platform permission checks and requests, shows an optional rationale dialog before a
 * request, and counts prompts per permission to decide whether asking again is worthwhile. A
 * separate app-settings prompt can send the user to the OS settings. Its first showing for a
 * permission offers only Settings and Deny. Later showings add a "don't ask again" button, and
 * choosing it suppresses the prompt until the permission is found granted. Three per-permission
 * dictionaries, keyed by permission full name, are loaded from the key-value store in the
 * constructor and written back after each change, so they persist across runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static AppCore.Data.Entities.KeyValuePair;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Logging;
using MvvmCross;
using MvvmCross.Localization;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace AppCore.Services
{
	public class PermissionsService : IPermissionsService
	{
		private readonly IKeyValueStore _keyValueStore;
		private readonly IPlatformPermissionsService _platformPermissionsService;
		private readonly IDialogInputService _dialogInputService;
		private readonly IMvxLanguageBinder _language;
		private readonly IAnalyticsDispatcher _analyticsEngine;

		/// <summary>
		/// The platform's rationale hint counts only when this is true, both for the rationale
		/// dialog and in ShouldRequestPermissionAsync.
		/// </summary>
		private readonly bool _platformPermissionRationaleEnabled;
		/// <summary>
		/// Counts are keyed by permission full name and capped at PromptLimit by
		/// IncrementPermissionPromptCount.
		/// </summary>
		private readonly IDictionary<string, int> _permissionRequestPromptCount;
		/// <summary>
		/// Set true for a permission once the user picks the neutral "don't ask again" button; a
		/// true entry stops the settings prompt from showing.
		/// </summary>
		private readonly IDictionary<string, bool> _disablePermissionsSettingsPrompt;
		/// <summary>
		/// Set true once the settings prompt has been shown for a permission, so later showings
		/// include the neutral button.
		/// </summary>
		private readonly IDictionary<string, bool> _enableDontAskAgainButtonOnPermissionSettingsPrompt;

		/// <summary>
		/// Example: after one completed request the stored count is 1, so
		/// ShouldRequestPermissionAsync no longer returns true on the count alone.
		/// </summary>
		private const int PromptLimit = 1;

		public PermissionsService(IKeyValueStore keyValueStore,
			IPlatformPermissionsService platformPermissionsServices,
			IDialogInputService dialogInputService,
			IMvxLanguageBinder language,
			IAnalyticsDispatcher analyticsDispatcher,
			bool platformPermissionRationalEnabled)
		{
			_keyValueStore = keyValueStore;
			_platformPermissionsService = platformPermissionsServices;
			_dialogInputService = dialogInputService;
			_language = language;
			_platformPermissionRationaleEnabled = platformPermissionRationalEnabled;
			_analyticsEngine = analyticsDispatcher;

			// A missing store entry gives a fresh empty dictionary, so the fields are non-null
			// after construction.
			_permissionRequestPromptCount = _keyValueStore.Get<Dictionary<string, int>>(StoreKey.PermissionRequestPromptCountV2) ?? new Dictionary<string, int>();
			_disablePermissionsSettingsPrompt = _keyValueStore.Get<Dictionary<string, bool>>(StoreKey.DisablePermissionsSettingV2) ?? new Dictionary<string, bool>();
			_enableDontAskAgainButtonOnPermissionSettingsPrompt = _keyValueStore.Get<Dictionary<string, bool>>(StoreKey.EnableDontAskAgainButtonOnSettingPromptV2) ?? new Dictionary<string, bool>();
		}

		public async Task<PermissionStatus> GetPermissionStatusAsync(BasePlatformPermission permission)
		{
			return await _platformPermissionsService.CheckPermissionStatusAsync(permission);
		}

		public async Task<bool> PermissionGrantedAsync(BasePlatformPermission permission)
		{
			return await GetPermissionStatusAsync(permission) == PermissionStatus.Granted;
		}

		public async Task<bool> PermissionDeniedAsync(BasePlatformPermission permission)
		{
			// Only an exact Denied status counts; any other status, including Unknown, gives
			// false.
			return await GetPermissionStatusAsync(permission) == PermissionStatus.Denied;
		}

		public async Task<bool> RequestPermissionAsync(BasePlatformPermission permission, string rationaleTitle = null, string rationaleMessage = null)
		{
			// Already granted returns early, so neither the rationale dialog nor the prompt count
			// is touched.
			if (await PermissionGrantedAsync(permission))
				return true;

			// The rationale dialog needs the feature flag, the platform's rationale hint, and at
			// least one of title or message. Its result is ignored; it only holds the system
			// request back until it is dismissed.
			var showRationale = _platformPermissionRationaleEnabled && _platformPermissionsService.ShouldShowRequestPermissionRationale(permission)
				&& (!string.IsNullOrEmpty(rationaleTitle) || !string.IsNullOrEmpty(rationaleMessage));
			if (showRationale)
			{
				await _dialogInputService.GetChoiceAsync(new DialogParameters
				{
					Title = rationaleTitle,
					Message = rationaleMessage,
					PositiveButton = _language.GetText("DefaultDialogOKText")
				});
			}

			var requestStatus = await _platformPermissionsService.RequestPermissionAsync(permission);

			// Counted after every completed request whatever the outcome, and persisted through
			// the store.
			IncrementPermissionPromptCount(permission);

			try
			{
				return requestStatus == PermissionStatus.Granted;
			}
			catch (Exception e)
			{
				var logger = Mvx.Resolve<ILogger>();
				logger.Error(e, new Dictionary<string, string> {
					{ "Requested Key", permission.ToString() },
					{ "Permission Data", requestStatus.ToString() }
				});
			}
			return false;
		}

		public async Task<bool> ShouldRequestPermissionAsync(BasePlatformPermission permission)
		{
			if (await PermissionGrantedAsync(permission))
				return false;

			// A permission never requested reads as 0, which is below PromptLimit, so the first
			// call returns true unless already granted.
			_permissionRequestPromptCount.TryGetValue(permission.GetFullName(), out int requestPermissionPromptCount);

			// Example: count 1, rationale flag off and status Denied gives false; the same with
			// status Unknown gives true.
			return requestPermissionPromptCount < PromptLimit
				|| (_platformPermissionRationaleEnabled && _platformPermissionsService.ShouldShowRequestPermissionRationale(permission))
				|| await GetPermissionStatusAsync(permission) == PermissionStatus.Unknown;
		}

		public async Task<bool> DisplayAppSettingsPromptAsync(BasePlatformPermission permission, string promptTitle, string promptMessage)
		{
			// No dialog is shown when the permission is granted (which also clears the settings
			// flags) or when the user earlier chose "don't ask again".
			if (!await ShouldDisplayAppSettingsPromptDialogAsync(permission))
				return false;

			var dialogParameters = new DialogParameters
			{
				Title = promptTitle,
				Message = promptMessage,
				PositiveButton = _language.GetText("PermissionService_AppSettingsPrompt_SettingsButton"),
				NegativeButton = _language.GetText("PermissionService_AppSettingsPrompt_DenyButton"),
				ApplyUniformNeutralButtonStyle = true
			};

			// enableDontAskAgainButton stays false when there is no entry, so the first showing
			// for a permission has only Settings and Deny buttons.
			if (_enableDontAskAgainButtonOnPermissionSettingsPrompt.TryGetValue(permission.GetFullName(), out var enableDontAskAgainButton) &&
				enableDontAskAgainButton)
					dialogParameters.NeutralButton = _language.GetText("PermissionService_AppSettingsPrompt_DontAskAgainButton");

			var selectedChoice = await _dialogInputService.GetChoiceAsync(dialogParameters);
			// After a showing without the neutral button the flag is set true and saved before the
			// choice is handled, so the next showing adds that button.
			if (!enableDontAskAgainButton)
			{
				if (!_enableDontAskAgainButtonOnPermissionSettingsPrompt.ContainsKey(permission.GetFullName()))
					_enableDontAskAgainButtonOnPermissionSettingsPrompt.Add(permission.GetFullName(), true);
				else
					_enableDontAskAgainButtonOnPermissionSettingsPrompt[permission.GetFullName()] = true;

				_keyValueStore.Store(StoreKey.EnableDontAskAgainButtonOnSettingPromptV2, _enableDontAskAgainButtonOnPermissionSettingsPrompt);
			}

			// Only the positive button opens the OS settings and returns true.
			if (selectedChoice == ButtonType.Positive)
			{
				LogEvent(permission, "OpenSettings");
				_platformPermissionsService.OpenAppSettings();
				return true;
			}

			// The saved suppression flag makes ShouldDisplayAppSettingsPromptDialogAsync return
			// false on later calls until the permission is found granted. This branch then falls
			// through and also logs PermissionDenied.
			if (selectedChoice == ButtonType.Neutral)
			{
				if (!_disablePermissionsSettingsPrompt.ContainsKey(permission.GetFullName()))
					_disablePermissionsSettingsPrompt.Add(permission.GetFullName(), true);
				else
					_disablePermissionsSettingsPrompt[permission.GetFullName()] = true;

				_keyValueStore.Store(StoreKey.DisablePermissionsSettingV2, _disablePermissionsSettingsPrompt);

				LogEvent(permission, "DontAskAgain");
			}

			// Reached for the negative button, the neutral button, or any other result.
			LogEvent(permission, "PermissionDenied");
			return false;
		}

		private async Task<bool> ShouldDisplayAppSettingsPromptDialogAsync(BasePlatformPermission permission)
		{
			if (await PermissionGrantedAsync(permission))
			{
				// Both settings flags are cleared, so if the permission is later revoked the
				// prompt shows again, starting without the neutral button.
				ResetPermissionsSettingsValues(permission);
				return false;
			}

			// A missing entry reads as false, which allows the prompt.
			_disablePermissionsSettingsPrompt.TryGetValue(permission.GetFullName(), out var disablePermissionsSettingsPrompt);
			return !disablePermissionsSettingsPrompt;
		}

		private void IncrementPermissionPromptCount(BasePlatformPermission permission)
		{
			if (_permissionRequestPromptCount == null)
				return;

			_permissionRequestPromptCount.TryGetValue(permission.GetFullName(), out var promptCount);
			// Once the cap is reached nothing is written, so later requests do not rewrite the
			// store.
			if (promptCount >= PromptLimit)
				return;

			_permissionRequestPromptCount[permission.GetFullName()] = ++promptCount;
			_keyValueStore.Store(StoreKey.PermissionRequestPromptCountV2, _permissionRequestPromptCount);
		}

		private void ResetPermissionsSettingsValues(BasePlatformPermission permission)
		{
			if (_disablePermissionsSettingsPrompt == null ||
				_enableDontAskAgainButtonOnPermissionSettingsPrompt == null)
					return;

			// Indexer assignment adds the entry or overwrites an existing one.
			_disablePermissionsSettingsPrompt[permission.GetFullName()] = false;
			_keyValueStore.Store(StoreKey.DisablePermissionsSettingV2, _disablePermissionsSettingsPrompt);

			_enableDontAskAgainButtonOnPermissionSettingsPrompt[permission.GetFullName()] = false;
			_keyValueStore.Store(StoreKey.EnableDontAskAgainButtonOnSettingPromptV2, _enableDontAskAgainButtonOnPermissionSettingsPrompt);
		}

		private void LogEvent(BasePlatformPermission permission, string action)
		{
			// The event name embeds the permission's ToString; nothing is logged when no analytics
			// dispatcher was supplied.
			_analyticsEngine?.LogEvent($"PermissionService-{permission.ToString()}", action, string.Empty, null);
		}

		/// <summary>
		/// True if LocationWhenInUse or LocationAlways is granted
		/// </summary>
		public async Task<bool> LocationPermissionIsGrantedAsync()
		{
			// Short-circuits: LocationWhenInUse is checked only when LocationAlways is not
			// granted.
			return (await PermissionGrantedAsync(PermissionsHolder.LocationAlways.Value) ||
				await PermissionGrantedAsync(PermissionsHolder.LocationWhenInUse.Value));
		}

		/// <summary>
		/// True if LocationWhenInUse and LocationAlways is denied
		/// </summary>
		public async Task<bool> LocationPermissionIsDeniedAsync()
		{
			// Short-circuits: LocationWhenInUse is checked only when LocationAlways is Denied.
			return (await PermissionDeniedAsync(PermissionsHolder.LocationAlways.Value) &&
				await PermissionDeniedAsync(PermissionsHolder.LocationWhenInUse.Value));
		}
	}
}
