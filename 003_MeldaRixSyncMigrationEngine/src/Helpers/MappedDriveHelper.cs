using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace MeldaRix.Sync.MigrationEngine.Helpers
{
    /// <summary>
    /// Tells whether a local path lives on a network share, either as a UNC path or through a
    /// mapped drive letter.
    /// </summary>
    static class MappedDriveHelper
    {
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        public static bool IsPathNetworkShare(string path)
        {
            if (string.IsNullOrEmpty(path)) { return false; }

            // Files/Directories on UNC path -> network shares
            if (path.StartsWith(@"\\")) { return true; }

            // GetDriveLetterFromPath returns null when the full path does not start with a letter
            // A-Z.
            string driveLetter = GetDriveLetterFromPath(path);
            return driveLetter != null && IsDriveNetworkShare(driveLetter);
        }

        public static string GetDriveLetterFromPath(string path)
        {
            // make path absolute for correct handling of relative paths
            char driveLetter = Path.GetFullPath(path)[0];
            // "c:\x" becomes "c:"; the letter keeps its original case.
            return IsLetterA_Z(driveLetter) ? string.Format("{0}:", driveLetter) : null;
        }
        // checks char case insensitively whether it is the letter a-z (internal)
        private static bool IsLetterA_Z(char ch) { return (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z'); }

        private static bool IsDriveNetworkShare(string driveLetter)
        {
            // ensure valid form of driveName:
            if (!driveLetter.EndsWith(":")) { driveLetter += ":"; }

            // The size is in characters, and WNetGetConnection may update it on return.
            int bufferSize = 520; // defined in Windows API
            StringBuilder networkShare = new StringBuilder(bufferSize);

            // Zero means success, and only a remote name starting with two backslashes counts as a
            // network share.
            return WNetGetConnection(driveLetter, networkShare, ref bufferSize) == 0 &&
                networkShare.ToString().StartsWith(@"\\");
        }
    }
}
