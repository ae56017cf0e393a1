/*
 * Holds one app-wide upload session: it sets up the API client from an OAuth authorization code or
 * a saved token, stores the new token, and loads the user and their admin flag. It also keeps the
 * chosen destination folder and the caller's source selection, and caches the destination's remote
 * path. The configure methods must succeed before any client-based member is used, because they
 * create the client. DumpCredentials clears that state and deletes the stored credentials. Other
 * parts of the app are told about login and configuration through Messenger messages.
 */
using GalaSoft.MvvmLight.Messaging;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Enums;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Helpers;
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Onboard.UI.Controls.ViewModels;
using Onboard.UI.Messages;
using Onboard.UI.Models;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.ViewModels;
using Unity;
using SystemThread = System.Threading;

namespace Onboard.UI.Services
{
    public class UploadService
    {
        /// <summary>
        /// Backing field for SelectedFolderViewModel; DumpCredentials does not reset it.
        /// </summary>
        FolderTreeViewModel _selectedFolderViewModel;

        static UploadService _uploader;
        private ThrottledMeldaRixClient _meldaRixClient;
        private Folder _meldaRixRootFolder;
        bool _isConfigured;
        /// <summary>
        /// The static constructor creates the single instance before Uploader is first read, and
        /// the private constructor stops any other instance from being made.
        /// </summary>
        static UploadService()
        {
            _uploader = new UploadService();
        }

        public static UploadService Uploader
        {
            get { return _uploader; }
        }

        public ThrottledMeldaRixClient ApiClient => this._meldaRixClient;

        /// <summary>
        /// Created once in the constructor, so every client built by InitializeClient gets the same
        /// pause token.
        /// </summary>
        public PauseTokenSource PauseTokenSource { get; private set; }

        public Folder RootMeldaRixFolder
        {
            get { return _meldaRixRootFolder; }
            // A HomeFolderSetMessage goes out only when the reference really changes, so setting
            // the same folder again sends nothing.
            private set
            {
                if (_meldaRixRootFolder != value)
                {
                    _meldaRixRootFolder = value;
                    Messenger.Default.Send(new HomeFolderSetMessage());
                }
            }
        }


        /// <summary>
        /// Setup before upload
        /// </summary>
        #region Upload Config

        public IFileSource SelectedFileSource { get; set; }

        public IEnumerable<ISourceFolder> SourceFolderList { get; set; }

        public UploadJob CurrentUploadJob { get; set; }
        #endregion

        #region Selected Destination
        public FolderTreeViewModel SelectedFolderViewModel
        {

            get
            {
                return _selectedFolderViewModel;
            }
            // A non-null value copies the folder's id and name into the destination properties. A
            // null value clears only DestinationId, so DestinationName keeps its old text.
            set
            {
                _selectedFolderViewModel = value;
                if (value != null)
                {
                    DestinationId = _selectedFolderViewModel.FolderViewModel.Folder.Id;
                    DestinationName = _selectedFolderViewModel.FolderViewModel.Folder.Name;
                }
                else
                    DestinationId = string.Empty;

            }
        }

        private string _destinationId = string.Empty;
        public string DestinationId
        {
            get { return _destinationId; }
            // When the id changes, the cached path is emptied so the next GetDestinationPath call
            // fetches it again. Setting the same id keeps the cache.
            set
            {
                if (_destinationId != value)
                {
                    _destinationId = value;
                    _destinationPath = string.Empty;
                }
            }
        }
        private string _destinationPath = string.Empty;

        string _destinationName = string.Empty;
        public string DestinationName
        {
            get { return _destinationName; }
            set { _destinationName = value; }
        }
        #endregion

        #region Configuration
        public bool IsConfigured { get { return _isConfigured; } }

        public User User { get; private set; }
        public bool IsUserAdmin { get; private set; }
        #endregion

        private UploadService()
        {
            PauseTokenSource = new PauseTokenSource();
        }
        public async Task ConfigureClientWithAuthCode(MeldaRix.Api.Client.Security.Authentication.OAuth2.OAuthAuthorizationCode authCode)
        {
            try
            {
                // The client is rebuilt here before the code is exchanged. If the exchange fails,
                // the new client is left in place without a token and _isConfigured is not
                // changed.
                var authToken = await InitializeClient(authCode.Subdomain, authCode.ApiControlPlane)
                    .ExchangeAuthorizationCodeAsync(authCode, CancellationToken.None);
                UpdateAuthToken(authToken);
                await GetUserInfo();
                // This is set only after the token is stored and the user info is loaded, so any
                // failure in those steps leaves IsConfigured false.
                _isConfigured = true;
                Messenger.Default.Send(new ShowNotificationMessage { NotificationDetail = new NotificationDetail { Message = AppResources.StoreCredentials } });

            }
            catch(ODataException ex)
            {
                // An HTTP 429 from the API raises the Governor kill switch with 300 passed along.
                // Every ODataException is logged and not rethrown, and other exception types are
                // not caught here.
                if (ex.Code == (System.Net.HttpStatusCode)429)
                    Governor.RaiseKillSwitch(new KillSwitchEventArgs(ex.Message, 300));
                await Logger.WriteAppLog($"[ConfigureClientWithAuthCode] error: {ex}");
            }
        }

        public async Task ConfigureClientWithOldAuthToken(OAuthToken token)
        {
            try
            {
                // Works like ConfigureClientWithAuthCode, but it refreshes a saved token instead
                // of exchanging a code, and it shows no notification.
                var authToken = await InitializeClient(token.Subdomain, token.ApiControlPlane)
                    .RefreshOAuthTokenAsync(token, CancellationToken.None);
                UpdateAuthToken(authToken);
                await GetUserInfo();
                _isConfigured = true;

            }
            catch (ODataException ex)
            {
                if (ex.Code == (System.Net.HttpStatusCode)429)
                    Governor.RaiseKillSwitch(new KillSwitchEventArgs(ex.Message, 300));
                await Logger.WriteAppLog($"[ConfigureClientWithAuthCode] error: {ex}");
            }
        }

        OAuthService InitializeClient(string subDomain, string apiControlPlane)
        {
            OAuthService authService = null;
            _meldaRixClient = new ThrottledMeldaRixClient($"https://{subDomain}.{apiControlPlane}/sf/v3", PauseTokenSource.PauseToken, Config.UseConfig);
            // Config.UseConfig decides which key and secret the OAuth service gets: the ones in
            // this branch, or the ones from Constants.
            if (Config.UseConfig)
            {
                var key = "YOUR_OAUTH_CLIENT_ID";
                var secret = "YOUR_OAUTH_CLIENT_SECRET";

                authService = new OAuthService(_meldaRixClient, key, secret);
            }
            else
                authService = new OAuthService(_meldaRixClient, Constants.OAuthClientId, Constants.OAuthClientSecret);
            return authService;
        }

        void UpdateAuthToken(OAuthToken newToken)
        {
            // The token is saved to credential storage first, so ConfigureClientWithOldAuthToken
            // can use it later. After that, the client gets the credentials, a base URI taken from
            // the token, and the token itself.
            var credStorage = UnityContainerProvider.Current.UnityContainer.Resolve<ICredentialStorageProvider>();
            credStorage.StoreOAuthToken(newToken);
            _meldaRixClient.AddOAuthCredentials(newToken);
            _meldaRixClient.BaseUri = newToken.GetUri();
            _meldaRixClient.SetOAuthToken(newToken);
            // The returned task is not awaited.
            Logger.WriteAppLog("ApplicationControlPlane: " + newToken.ApplicationControlPlane);
            
        }

        /// <summary>
        /// The fields are cleared directly rather than through the setters, so no
        /// HomeFolderSetMessage is sent and SelectedFolderViewModel keeps its value.
        /// </summary>
        public void DumpCredentials()
        {
            _isConfigured = false;
            _meldaRixClient = null;
            _destinationId = string.Empty;
            _destinationName = string.Empty;
            _meldaRixRootFolder = null;
            _destinationPath = string.Empty;
            User = null;
            var credStorage = UnityContainerProvider.Current.UnityContainer.Resolve<ICredentialStorageProvider>();
            credStorage.DeleteOAuthCredentials();
        }

        /// <summary>
        /// This dereferences _meldaRixClient without a check, so calling it before configuration
        /// or after DumpCredentials throws.
        /// </summary>
        public Uri RetrieveMeldaRixFolderUri(string folderId)
        {
            return _meldaRixClient.Items.GetAlias(folderId);

        }

        /// <summary>
        /// The home folder is set only after a successful session login, which notifies listeners
        /// through RootMeldaRixFolder.
        /// </summary>
        public async Task MeldaRixLogin()
        {
            try
            {
                // The home alias is resolved only after the login request succeeds. On an
                // ODataException, RootMeldaRixFolder keeps its earlier value.
                await _meldaRixClient.Sessions.Login().ExecuteAsync();
                var url = _meldaRixClient.Items.GetAlias(ItemAlias.Home);
                RootMeldaRixFolder = new Folder { url = url };
            }
            catch (ODataException ex)
            {

                await Logger.WriteAppLog($"MeldaRixLogin failed: {ex}");
            }
        }

        public async Task<string> GetDestinationPath(CancellationToken token)
        {
            // An empty string is never cached, so a DestinationId that is blank or whitespace
            // gives string.Empty every time without a request. Once a path is fetched, later calls
            // return it until DestinationId changes.
            if (_destinationPath.Length > 0)
                return _destinationPath;
            if (string.IsNullOrWhiteSpace(DestinationId))
                return string.Empty;
            return _destinationPath = await MeldaRixApiHelper.GetRemoteFolderPath(ApiClient, DestinationId, token);
        }

        async Task GetUserInfo()
        {
            await Logger.WriteAppLog($"[GetUserInfo] >>>"); 
            // The user request and the admin check run at the same time. WhenAll rethrows a
            // failure of the user request to the configure methods.
            var getUserTask = _meldaRixClient.Users.Get().Expand("Account").ExecuteAsync();
            var isAdminCheckTask = CheckIfUserIsAdmin();

            await Task.WhenAll(getUserTask, isAdminCheckTask);

            User = getUserTask.Result;
            IsUserAdmin = isAdminCheckTask.Result;

            // Reading User.Email assumes the user request returned a user.
            await Logger.WriteAppLog("User: Email - {0}, IsUserAdmin - {1}, Domain - {2}, Company: {3}", User.Email, IsUserAdmin, User.Domain, User.Company);
            var sb = new StringBuilder();
            // Each role is followed by ", ", so the logged list ends with a trailing separator.
            foreach (var role in User.Roles)
            {
                sb.Append(role);
                sb.Append(", ");
            }
            await Logger.WriteAppLog("User Roles: " + sb.ToString());
        }

        private async Task<bool> CheckIfUserIsAdmin()
        {
            try
            {
                // An ODataException from the info request is treated as "not an admin", so this
                // check never makes GetUserInfo fail through that exception type.
                return (await this.ApiClient.Users.GetInfo().ExecuteAsync()).PlanFeatures.IsAdministrator;
            }
            catch (ODataException)
            {
                return false;
            }
        }
    }
}
