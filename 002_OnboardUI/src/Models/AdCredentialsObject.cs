/*
 * Holds credentials in one of two modes: the current Windows account, or an explicit domain, user
 * and password. The password is encrypted at construction with Windows DPAPI in current-user
 * scope, using a fixed entropy array, and only the encrypted bytes are stored and serialized.
 * GetPassword decrypts them on first use and caches the result as a SecureString.
 */
using System.Security.Cryptography;
using System.Text;
using System.Security;

namespace Onboard.UI.Models
{
    using System;

    /// <summary>
    /// Serialization keeps the flag, names and encrypted bytes; the SecureString cache is excluded
    /// and is rebuilt on the next GetPassword call.
    /// </summary>
    [Serializable]
    public class AdCredentialsObject
    {
        // These must be the same for both ProtectedData.Protect() and ProtectedData.Unprotect().
        [NonSerialized]
        private static byte[] compositeEntropy = Encoding.ASCII.GetBytes("<DPAPI_ENTROPY_PLACEHOLDER>");

        public AdCredentialsObject()
        {
            CurrentUser = true;
        }

        public AdCredentialsObject(string domainName, string userName, string password)
        {
            CurrentUser = false;
            DomainName = domainName;
            UserName = userName;

            // Encoded as UTF-8 to match the decoding in ConvertStringToSecureStringPassword; a
            // null password makes GetBytes throw.
            byte[] secretBytes = Encoding.UTF8.GetBytes(password);

            // With current-user scope, only a process running as the same Windows user can
            // unprotect these bytes.
            _encryptedPassword = ProtectedData.Protect(
                                            secretBytes,
                                            compositeEntropy,
                                            DataProtectionScope.CurrentUser);
        } // ctor

        private bool _currentUser;
        public bool CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; }
        }

        private string _domainName;
        public string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        [NonSerialized]
        private SecureString _password;

        private byte[] _encryptedPassword;

        public SecureString GetPassword()
        {
            return ConvertStringToSecureStringPassword();
        } // GetPassword

        private SecureString ConvertStringToSecureStringPassword()
        {
            // A cached password of length zero fails this check, so an empty password is decrypted
            // again on every call.
            if (_password != null && _password.Length > 0)
                return _password;

            byte[] secretBytes = ProtectedData.Unprotect(
                                            _encryptedPassword,
                                            compositeEntropy,
                                            DataProtectionScope.CurrentUser);

            var clearTextPassword = new string(Encoding.UTF8.GetChars(secretBytes));

            _password = new SecureString();
        
            foreach (char c in clearTextPassword)
                _password.AppendChar(c);

            // Callers receive the cached instance itself, so every call after the first returns
            // the same object.
            return _password;
        } // ConvertStringToSecureStringPassword()
    } // class AdCredentialsObject
} // namespace UI.Models
