/*
 * Sign-in window that either reuses a stored OAuth token or hosts a browser on the sign-in page.
 * LoginUsingUI builds the authorize URL, puts a WebView2 or a WebBrowser, chosen by
 * Config.UseWebView2, into BrowserHost and watches every navigation. HandleNavigation cancels the
 * navigation to the redirect path and passes its code to SignInWithCode. Both ways end in
 * OnSignedIn, which makes Main the main window, sends LoginSucceeded, starts an analytics session
 * and closes this window. If the code exchange fails, an error is shown and the browser is rebuilt
 * from the start.
 */
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Sync.MigrationEngine;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using Onboard.UI.Helpers;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Services;
using Onboard.UI.ViewModels;
using Onboard.Utils;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace Onboard.UI.Views
{
    /// <summary>
    /// Signs in through the service's web sign-in page (OAuth authorization code), or silently with the stored token.
    /// On success Main becomes the application's main window.
    /// </summary>
    public partial class LoginWindow : Window, ILoginWindow
    {
        /// <summary>
        /// Matched only as a path suffix, ignoring case, so the redirect is caught whatever host
        /// serves it.
        /// </summary>
        private const string RedirectPath = "/oauth/oauthcomplete.aspx";

        private readonly WebView2Service _webView2Service;
        private readonly MessagingService _messagingService;

        public LoginWindow(WebView2Service webView2Service, MessagingService messagingService)
        {
            InitializeComponent();
            _webView2Service = webView2Service;
            _messagingService = messagingService;
        }

        public void LoginUsingUI()
        {
            Logger.WriteAppLog("[LoginUsingUI] showing the sign-in page, WebView2: {0}", Config.UseWebView2);
            if (Config.UseWebView2)
            {
                // The browser profile lives in WebView2Service.UserDataFolder; ClearData deletes
                // that folder to force a fresh sign-in.
                var webView = new WebView2 { CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = _webView2Service.UserDataFolder } };
                // Cancel takes HandleNavigation's result, so only the redirect is stopped and
                // every other page loads normally.
                webView.NavigationStarting += (sender, args) => args.Cancel = HandleNavigation(new Uri(args.Uri));
                BrowserHost.Children.Add(webView);
                // Source is set after the handler is attached, so the first navigation is already
                // watched.
                webView.Source = GetSignInUri();
            }
            else
            {
                SetBrowserEmulation();
                var browser = new WebBrowser();
                // Navigating can report a null Uri; such a navigation is let through.
                browser.Navigating += (sender, args) => args.Cancel = args.Uri != null && HandleNavigation(args.Uri);
                BrowserHost.Children.Add(browser);
                browser.Navigate(GetSignInUri());
            }
            Show();
        }

        /// <summary>
        /// Returns false, leaving the caller to show the page, when no token is stored or the
        /// uploader is still not configured after trying it. Returns true only after OnSignedIn has
        /// closed this window.
        /// </summary>
        public async Task<bool> TryAutoLoginWithoutUI()
        {
            OAuthToken token = UnityContainerProvider.Current.UnityContainer.Resolve<ICredentialStorageProvider>().GetOAuthToken();
            if (token == null)
            {
                return false;
            }
            await UploadService.Uploader.ConfigureClientWithOldAuthToken(token);
            if (!UploadService.Uploader.IsConfigured)
            {
                return false;
            }
            // The control planes come from the stored token, because this path has no redirect
            // query.
            OnSignedIn(token.ApplicationControlPlane, token.ApiControlPlane);
            return true;
        }

        /// <summary>
        /// The authorization-code sign-in page of the selected environment, or in test mode of the configured account.
        /// </summary>
        private static Uri GetSignInUri()
        {
            // In test mode the host is the configured subdomain on the configured control plane;
            // for example, SubDomain team and AppControlPlane example.com give team.example.com.
            // The redirect always points at the default secure host.
            string host = Config.UseConfig ? Config.SubDomain + "." + Config.AppControlPlane : "secure." + Globals.MeldaRixBaseUrl;
            string redirectUri = "https://secure." + Globals.MeldaRixBaseUrl + RedirectPath;
            // The client id and the redirect are escaped as query values; a null client id is sent
            // empty.
            string uri = $"https://{host}/oauth/authorize?response_type=code&client_id={Uri.EscapeDataString(Constants.OAuthClientId ?? string.Empty)}&redirect_uri={Uri.EscapeDataString(redirectUri)}";
            // The username hint is added only in test mode and only when a name is set.
            if (Config.UseConfig && !string.IsNullOrEmpty(Config.Username))
            {
                uri += "&username=" + Uri.EscapeDataString(Config.Username);
            }
            return new Uri(uri);
        }

        /// <summary>
        /// The sign-in page redirects with the code and the account's subdomain and control planes; that navigation is
        /// stopped and the code signs in.
        /// </summary>
        private bool HandleNavigation(Uri uri)
        {
            if (!uri.AbsolutePath.EndsWith(RedirectPath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // The code, subdomain, apicp and appcp values are read from the query; a missing key
            // gives null.
            var query = HttpUtility.ParseQueryString(uri.Query);
            SignInWithCode(new OAuthAuthorizationCode
            {
                Code = query["code"],
                Subdomain = query["subdomain"],
                ApiControlPlane = query["apicp"],
                ApplicationControlPlane = query["appcp"]
            });
            // Returning true cancels the navigation, so the redirect page never loads.
            // SignInWithCode has already run up to its first await by this point.
            return true;
        }

        /// <summary>
        /// If configuring fails, the browser is removed and LoginUsingUI builds a new one, so the
        /// user starts again at the sign-in page.
        /// </summary>
        private async void SignInWithCode(OAuthAuthorizationCode code)
        {
            await UploadService.Uploader.ConfigureClientWithAuthCode(code);
            if (UploadService.Uploader.IsConfigured)
            {
                OnSignedIn(code.ApplicationControlPlane, code.ApiControlPlane);
                return;
            }
            new DialogBox(DialogType.Error, AppResources.ErrorText, AppResources.SignInFailed).ShowDialog();
            // Clearing first stops the old browser from staying next to the new one in
            // BrowserHost.
            BrowserHost.Children.Clear();
            LoginUsingUI();
        }

        private void OnSignedIn(string applicationControlPlane, string apiControlPlane)
        {
            Logger.WriteAppLog("[LoginWindow] signed in");
            // Main is resolved and made the application's main window before this window closes.
            Application.Current.MainWindow = UnityContainerProvider.Current.UnityContainer.Resolve<Main>();
            _messagingService.SendMessage(new SessionMessage(SessionMessageType.LoginSucceeded));
            AnalyticsService.NewSession(UploadService.Uploader.User, applicationControlPlane, apiControlPlane);
            Close();
        }

        /// <summary>
        /// Lets the WebBrowser control render the sign-in page as the newest Internet Explorer does.
        /// </summary>
        private static void SetBrowserEmulation()
        {
            // CreateSubKey opens the key if it already exists, so the value is written again on
            // every run. It is keyed by this process's executable name and applies only to the
            // current user.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
            {
                key.SetValue(Process.GetCurrentProcess().ProcessName + ".exe", (int)InternetExplorerVersion.IE11_Edge, RegistryValueKind.DWord);
            }
        }
    }
}
