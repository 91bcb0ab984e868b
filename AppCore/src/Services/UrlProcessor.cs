/*
 * Routes an incoming link string by its host: external-auth links finish a login on the main
 * thread, menu links open a vendor menu with the navigation stack cleared, and any other host is
 * tried as a FlyBuy curbside link on a background task. Host names are compared in lower case.
 * Each branch works on the presenter's current view model or shows a new request through the
 * presenter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppCore.ViewModels.Vendor;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.User;
using AppCore.Extensions;
using AppCore.Data.Entities;
using AppCore.Configuration;

namespace AppCore.Services
{
    public static class UrlProcessor
    {
        private static readonly string MenuHost = "menu";
        private static readonly string ExternalAuthHost = "externalauth";
        private static readonly string AuthTokenKey = "authtoken";
        private static readonly string ExternalTokenKey = "externaltoken";
        public static void HandleNavigationResult(string navigationString, IPresenter presenter)
        {
            if (string.IsNullOrEmpty(navigationString))
                return;

            // Uri parsing throws a UriFormatException for strings that are not absolute URIs.
            var uri = new Uri(navigationString);
            var host = uri.Host.ToLowerInvariant();

            if (host == ExternalAuthHost)
                Mvx.IoCProvider.Resolve<IThreadService>().BeginInvokeOnMainThread(async () => await ProcessExternalAuthUri(uri, presenter.CurrentViewModel));
            else if (host == MenuHost)
                ProcessMenuUrl(uri, presenter);
            else if (presenter.CurrentViewModel is ViewModelBase vm)
                Task.Run(async () => { await ProcessCurbsideUrl(vm, uri); });
        }

        public static async Task ProcessCurbsideUrl(ViewModelBase viewModel, Uri curbsideUri)
        {
            var host = curbsideUri.Host.ToLowerInvariant();
            // Acts only when the host matches the configured AppLinks value and FlyBuy is the
            // configured curbside provider; otherwise nothing happens.
            if (viewModel.Configuration.AppLinks == host && viewModel.Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy)
                await viewModel.ProcessFlyBuyRedemptionCodeAsync(curbsideUri);
        }
        
        public static Task ProcessExternalAuthUri(Uri uri, IMvxViewModel currentViewModel)
        {
            IDictionary<string, string> queryParameters = uri.GetQueryStringDictionary();
            queryParameters.TryGetValue(AuthTokenKey, out string authToken);
            queryParameters.TryGetValue(ExternalTokenKey, out string externalAuthToken);

            // Without an authtoken query value nothing is done; the external token may be absent
            // and is then passed on as null.
            if (authToken == null)
                return Task.CompletedTask;

            var loginViewModelBase = currentViewModel as LoginViewModelBase;

            // The login is completed only when the user is on a login screen, using that screen's
            // selected external provider.
            if (loginViewModelBase != null)
            {
                var externalAuthenticationData = new ExternalAuthenicationData
                {
                    AuthToken = authToken,
                    ExternalToken = externalAuthToken,
                    AuthenticationProvider = loginViewModelBase.ExternalProvider
                };

                return (loginViewModelBase?.CompleteExternalLoginCommand as MvxAsyncCommand<ExternalAuthenicationData>).ExecuteAsync(externalAuthenticationData);
            }

            return Task.CompletedTask;
        }

        static void ProcessMenuUrl(Uri uri, IPresenter presenter)
        {
            // The slug is the path with leading slashes removed; for example a menu link whose
            // path is "/downtown" gives the slug "downtown".
            var slug = uri.LocalPath.TrimStart(new char[] { '/' });

            if (string.IsNullOrWhiteSpace(slug))
                return;

            var menuRequest = new MvxViewModelRequest
            {
                ViewModelType = typeof(VendorMenuViewModel),
                ParameterValues = new VendorMenuViewModel.NavigationParameters { Slug = slug }.ToSimplePropertyDictionary(),
                PresentationValues = new Dictionary<string, string> { { "__CLEAR_STACK__", "" } }
            };

            presenter.Show(menuRequest);
        }

    }
}
