using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Sync.MigrationEngine.Extensions;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// The client every transfer uses: each request waits while the transfer is paused, and a cancelled transfer
    /// stops waiting.
    /// </summary>
    public class ThrottledMeldaRixClient : MeldaRixClient
    {
        private readonly PauseToken _pauseToken;
        private OAuthToken _oAuthToken;

        /// <summary>
        /// useConfig marks the test mode of Config.UseConfig; the client works the same in it.
        /// </summary>
        public ThrottledMeldaRixClient(string baseUri, PauseToken pauseToken, bool useConfig) : base(baseUri)
        {
            _pauseToken = pauseToken;
        }

        public OAuthToken GetOAuthToken()
        {
            return _oAuthToken;
        }

        public void SetOAuthToken(OAuthToken token)
        {
            _oAuthToken = token;
        }

        protected override async Task BeforeRequestAsync(CancellationToken cancellationToken)
        {
            if (_pauseToken.IsPaused)
            {
                await Task.WhenAny(_pauseToken.WaitWhilePausedAsync(), cancellationToken.AsTask()).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
    }
}
