using MeldaRix.Sync.MigrationEngine;
using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace Onboard.UI.ThirdPartySources.DiskFileSystem.ActiveDirectory
{
    /// <summary>
    /// The connection to Active Directory through which the source folders' accounts are looked up: as the current
    /// Windows user, or with a domain, user name and password.
    /// </summary>
    public class ActiveDirectoryWrapper
    {
        private DirectoryEntry _root;

        public bool IsConnectedToAD
        {
            get { return _root != null; }
        }

        public Task ConnectToADAsync()
        {
            return Task.Run(() => Connect(new DirectoryEntry()));
        }

        public Task ConnectToADAsync(string domain, string userName, SecureString password)
        {
            string plainPassword = ToPlainText(password);
            return Task.Run(() => Connect(new DirectoryEntry("LDAP://" + domain, userName, plainPassword)));
        }

        public void ResetADConnection()
        {
            _root?.Dispose();
            _root = null;
        }

        /// <summary>
        /// The email of the user account the domain id (DOMAIN\name) names, or "" when it names no user.
        /// </summary>
        public string GetUserEmailId(string domainId)
        {
            SearchResult user = FindOne("(&(objectCategory=person)(objectClass=user)(sAMAccountName=" + Escape(AccountName(domainId)) + "))", "mail");
            return user != null && user.Properties["mail"].Count > 0 ? (string)user.Properties["mail"][0] : string.Empty;
        }

        /// <summary>
        /// The GUID of the group the domain id (DOMAIN\name) names, or null when it names no group.
        /// </summary>
        public string GetGroupGuid(string domainId)
        {
            SearchResult group = FindOne("(&(objectClass=group)(sAMAccountName=" + Escape(AccountName(domainId)) + "))", "objectGUID");
            return group != null && group.Properties["objectGUID"].Count > 0 ? new Guid((byte[])group.Properties["objectGUID"][0]).ToString() : null;
        }

        /// <summary>
        /// Binding proves the credentials; a failed bind throws and leaves no connection.
        /// </summary>
        private void Connect(DirectoryEntry root)
        {
            ResetADConnection();
            try
            {
                root.RefreshCache();
            }
            catch
            {
                root.Dispose();
                throw;
            }
            _root = root;
            Logger.WriteAppLog("[ActiveDirectoryWrapper] connected to {0}", root.Path);
        }

        private SearchResult FindOne(string filter, string property)
        {
            if (_root == null)
            {
                return null;
            }
            using (var searcher = new DirectorySearcher(_root, filter, new[] { property }))
            {
                return searcher.FindOne();
            }
        }

        private static string AccountName(string domainId)
        {
            return domainId.Substring(domainId.IndexOf('\\') + 1);
        }

        /// <summary>
        /// Escapes the characters that have a meaning in an LDAP filter.
        /// </summary>
        private static string Escape(string value)
        {
            var escaped = new StringBuilder();
            foreach (char c in value)
            {
                escaped.Append("\\*()\0".IndexOf(c) >= 0 ? "\\" + ((int)c).ToString("x2") : c.ToString());
            }
            return escaped.ToString();
        }

        private static string ToPlainText(SecureString password)
        {
            IntPtr bstr = Marshal.SecureStringToBSTR(password);
            try
            {
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }
    }
}
