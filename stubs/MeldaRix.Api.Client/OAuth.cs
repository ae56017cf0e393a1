// Stand-in for the cloud file-sharing service and its client library: sign-in. Any authorization code gives a token for
// its account, which stands for the account's administrator; client id and secret only have to be present.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;

namespace MeldaRix.Api.Client.Security.Authentication.OAuth2
{
    public class OAuthAuthorizationCode
    {
        public string Code { get; set; }
        public string Subdomain { get; set; }
        public string ApiControlPlane { get; set; }
        public string ApplicationControlPlane { get; set; }
    }

    [Serializable]
    public class OAuthToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string Subdomain { get; set; }
        public string ApiControlPlane { get; set; }
        public string ApplicationControlPlane { get; set; }
    }

    public class OAuthService
    {
        private readonly IMeldaRixClient _client;
        private readonly string _clientId;
        private readonly string _clientSecret;

        public OAuthService(IMeldaRixClient client, string clientId, string clientSecret)
        {
            _client = client;
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        public Task<OAuthToken> ExchangeAuthorizationCodeAsync(OAuthAuthorizationCode code, CancellationToken cancellationToken)
        {
            return Issue(account => account.Administrator(), code.Subdomain, code.ApiControlPlane, code.ApplicationControlPlane, cancellationToken);
        }

        /// <summary>
        /// A new token for the user of a token this account issued.
        /// </summary>
        public Task<OAuthToken> RefreshOAuthTokenAsync(OAuthToken token, CancellationToken cancellationToken)
        {
            return Issue(account => account.RedeemRefreshToken(token.RefreshToken), token.Subdomain, token.ApiControlPlane, token.ApplicationControlPlane, cancellationToken);
        }

        private Task<OAuthToken> Issue(Func<CloudAccount, CloudAccount.StoredUser> user, string subdomain, string apiControlPlane, string applicationControlPlane, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(_clientId) || string.IsNullOrEmpty(_clientSecret))
            {
                throw new ODataException(HttpStatusCode.Unauthorized, "Authorization failed: client id and secret are required");
            }
            CloudAccount account = CloudAccount.For(_client.BaseUri);
            lock (account)
            {
                return Task.FromResult(account.IssueToken(user(account), subdomain, apiControlPlane, applicationControlPlane));
            }
        }
    }
}

namespace MeldaRix.Api.Client.Extensions
{
    public static class OAuthTokenExtensions
    {
        /// <summary>
        /// The API address of the token's account.
        /// </summary>
        public static Uri GetUri(this OAuthToken token)
        {
            return new Uri("https://" + token.Subdomain + "." + token.ApiControlPlane + "/sf/v3");
        }
    }
}
