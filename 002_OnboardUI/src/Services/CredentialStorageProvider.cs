/*
 * Stores, reads and removes the OAuth token under one fixed key through the given
 * IEncryptionProvider, which does the serializing, encrypting and file work.
 */
using MeldaRix.Api.Client.Security.Authentication.OAuth2;

namespace Onboard.UI.Services
{
    /// <summary>
    /// Keeps the OAuth token between runs, encrypted.
    /// </summary>
    public class CredentialStorageProvider : ICredentialStorageProvider
    {
        /// <summary>
        /// The same key is used by all three operations, so they act on one stored entry.
        /// </summary>
        private const string OAuthTokenKey = "OAuthToken";
        private readonly IEncryptionProvider _encryptionProvider;

        public CredentialStorageProvider(IEncryptionProvider encryptionProvider)
        {
            _encryptionProvider = encryptionProvider;
        }

        /// <summary>
        /// The stored token, or null.
        /// </summary>
        public OAuthToken GetOAuthToken()
        {
            return _encryptionProvider.UnprotectSettings<OAuthToken>(OAuthTokenKey);
        }

        public void StoreOAuthToken(OAuthToken token)
        {
            _encryptionProvider.ProtectSettings(OAuthTokenKey, token);
        }

        public void DeleteOAuthCredentials()
        {
            // The cast selects the byte[] overload. With EncryptionProvider, a null there deletes
            // the key's file rather than saving an empty token.
            _encryptionProvider.ProtectSettings(OAuthTokenKey, (byte[])null);
        }
    }
}
