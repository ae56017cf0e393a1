/*
 * Sign-in tests that drive the shared UploadService.Uploader. The constructor registers the
 * encryption and credential-storage providers as container singletons, resolves the storage and
 * selects the Live environment. Each async test signs in with an authorization code carrying a
 * fresh random subdomain, works through the uploader's ApiClient and signs out with
 * DumpCredentials. The environment test saves and restores the registry value it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using Onboard.UI.Controls.ViewModels;
using Onboard.UI.Helpers;
using Onboard.UI.Helpers.SpeedTest;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Services;
using Onboard.UI.ViewModels;
using Onboard.Utils;
using Unity;
using Unity.Lifetime;
using Xunit;
using Environment = Onboard.UI.Helpers.Environment;

namespace Onboard.Tests
{
    /// <summary>
    /// Sign-in as the program does it: the environment, UploadService and the stored token, against the stand-in.
    /// </summary>
    public class SignInTests
    {
        /// <summary>
        /// The storage the tests read the saved token back from.
        /// </summary>
        private readonly ICredentialStorageProvider _storage;

        public SignInTests()
        {
            IUnityContainer container = UnityContainerProvider.Current.UnityContainer;
            container.RegisterType<IEncryptionProvider, EncryptionProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICredentialStorageProvider, CredentialStorageProvider>(new ContainerControlledLifetimeManager());
            _storage = container.Resolve<ICredentialStorageProvider>();
            // Live is selected so that every test starts from the same environment. The
            // environment test switches away and sets Live again in its finally block.
            EnvironmentManager.SetEnvironment(Environment.Live);
        }

        [Fact]
        public async Task ACodeSignsInAndTheStoredTokenSignsInAgainUntilSignOut()
        {
            // The letter "s" plus 10 hex characters of a GUID gives each run a new subdomain.
            string subdomain = "s" + Guid.NewGuid().ToString("N").Substring(0, 10);

            await UploadService.Uploader.ConfigureClientWithAuthCode(new OAuthAuthorizationCode { Code = "code", Subdomain = subdomain, ApiControlPlane = "example.test", ApplicationControlPlane = "example.app" });

            Assert.True(UploadService.Uploader.IsConfigured);
            Assert.True(UploadService.Uploader.IsUserAdmin);
            // The user's email is built from the subdomain and the API control plane given in the
            // code.
            Assert.Equal("admin@" + subdomain + ".example.test", UploadService.Uploader.User.Email);
            OAuthToken stored = _storage.GetOAuthToken();
            Assert.Equal(subdomain, stored.Subdomain);

            UploadService.Uploader.DumpCredentials();
            Assert.False(UploadService.Uploader.IsConfigured);
            await UploadService.Uploader.ConfigureClientWithOldAuthToken(stored);
            Assert.True(UploadService.Uploader.IsConfigured);
            // Signing in with a stored token saves a new refresh token in place of the one used.
            Assert.NotEqual(stored.RefreshToken, _storage.GetOAuthToken().RefreshToken);

            // A refresh token is good once.
            UploadService.Uploader.DumpCredentials();
            // This reuses the first, now spent, refresh token. Sign-in fails and the stored token
            // is removed as well.
            await UploadService.Uploader.ConfigureClientWithOldAuthToken(stored);
            Assert.False(UploadService.Uploader.IsConfigured);
            Assert.Null(_storage.GetOAuthToken());
        }

        [Fact]
        public async Task SessionLoginSetsTheHomeFolderWithThePersonalAndSharedFolders()
        {
            await UploadService.Uploader.ConfigureClientWithAuthCode(new OAuthAuthorizationCode { Subdomain = "h" + Guid.NewGuid().ToString("N").Substring(0, 10), ApiControlPlane = "example.test" });
            var received = new List<HomeFolderSetMessage>();
            // Registering before the login captures the message sent during it, and the handler is
            // unregistered in finally.
            Messenger.Default.Register<HomeFolderSetMessage>(this, received.Add);
            try
            {
                await UploadService.Uploader.MeldaRixLogin();
            }
            finally
            {
                Messenger.Default.Unregister<HomeFolderSetMessage>(this);
            }

            Assert.Single(received);
            var home = (Folder)await UploadService.Uploader.ApiClient.Items.Get(UploadService.Uploader.RootMeldaRixFolder.url).Expand("Children").ExecuteAsync();
            // The names are sorted so that the order the server lists the children in does not
            // matter.
            Assert.Equal(new[] { "My Files & Folders", "Shared Folders" }, home.Children.Select(c => c.Name).OrderBy(n => n));
            UploadService.Uploader.DumpCredentials();
        }

        [Fact]
        public async Task TheFolderTreeGivesAnEmptyFolderAnExpanderWhenARefreshFindsASubfolder()
        {
            await UploadService.Uploader.ConfigureClientWithAuthCode(new OAuthAuthorizationCode { Subdomain = "f" + Guid.NewGuid().ToString("N").Substring(0, 10), ApiControlPlane = "example.test" });
            await UploadService.Uploader.MeldaRixLogin();
            var tree = new FolderTreeViewModel(new MessagingService());
            await ((DelegateAsyncCommand)tree.InitializeTreeViewModelCommand).ExecuteAsync();
            FolderTreeViewModel personal = tree.Children.Single(node => node.FolderViewModel.Folder.Name == "My Files & Folders");
            Folder empty = await UploadService.Uploader.ApiClient.Items.CreateFolder(personal.FolderViewModel.Folder.url, new Folder { Name = "Empty" }, false, false).ExecuteAsync();
            // Polls every 50 ms up to 100 times, about 5 s, and returns either way. The assertions
            // after it decide pass or fail.
            Func<Func<bool>, Task> until = async done => { for (int i = 0; i < 100 && !done(); i++) await Task.Delay(50); };

            // Expanding loads children asynchronously, so the test waits for the one folder it
            // created to appear.
            personal.IsExpanded = true;
            await until(() => personal.Children.Count == 1);
            FolderTreeViewModel emptyNode = personal.Children.Single();
            emptyNode.IsExpanded = true;
            // Expanding a folder with no subfolders makes its expander go away.
            await until(() => !emptyNode.HasChildren);
            Assert.False(emptyNode.HasChildren);

            await UploadService.Uploader.ApiClient.Items.CreateFolder(empty.url, new Folder { Name = "Inner" }, false, false).ExecuteAsync();
            // A refresh message for the empty folder's id makes its node reload and find the new
            // subfolder.
            Messenger.Default.Send(new FolderActionMessage { FolderAction = FolderAction.Refresh, FolderId = empty.Id, DisplayError = false });
            await until(() => emptyNode.Children.Count == 1);
            Assert.True(emptyNode.HasChildren);
            UploadService.Uploader.DumpCredentials();
        }

        [Fact]
        public void TheChosenEnvironmentIsKeptAndSetsTheSignInClient()
        {
            string saved;
            RegistryHelper.GetValue("last_environment", out saved);
            try
            {
                // As SetupServerDialog keeps the choice.
                RegistryHelper.SetValue("last_environment", Environment.Stage.ToString());
                // The environment is kept as its enum name and parsed back from it.
                Assert.Equal(Environment.Stage, EnvironmentManager.GetLastSelectedEnv());

                EnvironmentManager.SetEnvironment(Environment.Stage);
                Assert.Equal(EnvironmentManager.MeldaRixBaseStageUrl, Globals.MeldaRixBaseUrl);
                Assert.False(string.IsNullOrEmpty(Constants.OAuthClientSecret));

                RegistryHelper.SetValue("last_environment", "elsewhere");
                // A stored name that matches no environment throws ArgumentException rather than
                // falling back to a default.
                Assert.Throws<ArgumentException>(() => EnvironmentManager.GetLastSelectedEnv());
            }
            finally
            {
                RegistryHelper.SetValue("last_environment", saved);
                EnvironmentManager.SetEnvironment(Environment.Live);
            }
        }

        [Fact]
        public async Task TheSpeedTestScalesAnUploadToTheTransferAndLeavesNothingBehind()
        {
            await UploadService.Uploader.ConfigureClientWithAuthCode(new OAuthAuthorizationCode { Subdomain = "p" + Guid.NewGuid().ToString("N").Substring(0, 10), ApiControlPlane = "example.test" });
            Uri home = (await UploadService.Uploader.ApiClient.Items.Get().ExecuteAsync()).url;

            // 100L × 1024³ is 107,374,182,400 bytes, so the estimate in whole seconds should be at
            // least 1.
            long seconds = await SpeedTestHelper.GetExpectedUploadTimeInSeconds(100L * 1024 * 1024 * 1024, home, CancellationToken.None);

            Assert.True(seconds >= 1);
            // The home folder has no children afterwards, so the speed test removed its upload.
            Assert.Empty((await UploadService.Uploader.ApiClient.Items.GetChildren(home).ExecuteAsync()).Feed);
            UploadService.Uploader.DumpCredentials();
        }
    }
}
