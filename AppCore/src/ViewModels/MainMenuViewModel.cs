/*
 * Builds the side menu from a login entry shown while no user is signed in and a profile entry
 * shown once one is, followed by the configured main menu items. It also exposes a version and
 * environment label: a command toggles its visibility, and a HideVersionInfoMessage hides it
 * again. The message subscription is taken in the constructor and released in OnDispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Repositories;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Annotations;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;
using Environment = AppCore.Configuration.Environment;

namespace AppCore.ViewModels
{
	[DoesNotRequireLoading]
	public class MainMenuViewModel : MenuViewModelBase
	{
		private readonly IEnumerable<IMenuItem> _allMenuItems;

		private bool _showsVersionInfo = false;

		public MainMenuViewModel(
			IMvxMessenger messenger,
			IBasketService basketService,
			IAppConfiguration configuration,
			IUserService userService,
			ILogger logger,
			IAnalyticsDispatcher analyticsEngine,
			IKeyValueStore keyValueStore) 
			: base(messenger, basketService, configuration, userService, logger, analyticsEngine, keyValueStore)
		{
			// Union removes duplicates by default equality, so a configured item equal to one of
			// these two would appear only once.
			_allMenuItems = new List<IMenuItem>{
				new ViewModelAsyncCommandMenuItem(
					() => CurrentUser,
					() => Language.GetText("Login_Title"),
					() => null,
					iconPath: "mainmenu_user.png",
					isVisible: () => CurrentUser == null,
					command: new MvxAsyncCommand(async () => {
						LogEvent("LoginView", "LoadedFromMainMenu", "");
						// The callback passed to the login sub view model does nothing, so nothing
						// here reacts to the login result.
						await ShowLoginSubViewModel(_ => { });
					})
				),
				new ViewModelAsyncCommandMenuItem(
					() => CurrentUser,
					() => CurrentUser == null ? "" : $"{CurrentUser.FirstName} {CurrentUser.LastName}",
					() => Language.GetText("MainMenuViewModel_ProfileAndSettings"),
					iconPath: "mainmenu_user.png",
					isVisible: () => CurrentUser != null,
					command: new MvxAsyncCommand(async () => {
						await NavigationService.Navigate<UserMenuViewModel>();
					})
				)
			}.Union(Configuration.MainMenuItems);

			// With a null messenger the token stays null, and OnDispose then skips the
			// unsubscribe.
			_hideVersionInfoToken = messenger?.Subscribe<HideVersionInfoMessage>(x => ShowsVersionInfo = false);
		}

		// hides the version info when a HideVersionInfoMessage is published
		private MvxSubscriptionToken _hideVersionInfoToken;

		public string VersionInfo
		{
			get
			{
				// For the OnDemand environment the label shows the configured URL instead of the
				// environment name.
				var environment = Configuration.CurrentEnvironment == Environment.OnDemand
					? Configuration.OnDemandUrl
					: Configuration.CurrentEnvironment.ToString();

				// The label is two lines: the version label, then the environment.
				return Configuration.VersionLabel + "\n" + environment;
			}
		}

		public bool ShowsVersionInfo
		{
			get { return _showsVersionInfo; }
			private set
			{
				_showsVersionInfo = value;
				RaisePropertyChanged(() => ShowsVersionInfo);
			}
		}

		public ICommand ToggleShowsVersionInfoCommand
		{
			// Each read creates a new command that flips the current value, so two executions
			// restore the original state.
			get { return new MvxCommand(() => ShowsVersionInfo = !ShowsVersionInfo); }
		}

		protected override IEnumerable<IMenuItem> AllMenuItems
		{
			get { return _allMenuItems; }
		}

		//we should always unsubscribe from messages we don't need anymore to avoid errors within the framework.
		protected override void OnDispose()
		{
			if (_hideVersionInfoToken != null) Messenger?.Unsubscribe<HideVersionInfoMessage>(_hideVersionInfoToken);
			base.OnDispose();
		}

	}
}
