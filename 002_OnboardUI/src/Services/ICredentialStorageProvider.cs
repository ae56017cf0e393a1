/*
 * Gets, stores and deletes the saved OAuth token behind one interface.
 */
using MeldaRix.Api.Client.Security.Authentication.OAuth2;

namespace Onboard.UI.Services
{
    public interface ICredentialStorageProvider
    {
        OAuthToken GetOAuthToken();

        void StoreOAuthToken(OAuthToken token);

        void DeleteOAuthCredentials();
    }
}
