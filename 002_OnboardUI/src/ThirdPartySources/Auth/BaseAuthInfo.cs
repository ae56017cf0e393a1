/*
 * A serializable abstract base holding access and refresh tokens, the token type and an integer
 * ExpiresIn for derived auth types.
 */
using System;

namespace Onboard.UI.ThirdPartySources.Auth
{
    [Serializable]
    public abstract class BaseAuthInfo
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
        public string TokenType { get; set; }
    }
}
