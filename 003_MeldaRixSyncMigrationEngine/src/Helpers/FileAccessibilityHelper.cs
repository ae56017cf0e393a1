/*
 * Checks whether a file can be opened for reading, and whether a folder's access rules contain any
 * deny entry. Both methods first convert the path to its long-path form. GetFileReadAccess does
 * not inspect permissions: it tries a real open and maps the exception it gets to a FileReadAccess
 * value. IsFolderReadable only reads the folder's access rules.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace MeldaRix.Sync.MigrationEngine.Helpers
{
    public static class FileAccessibilityHelper
    {
        public static FileReadAccess GetFileReadAccess(string path)
        {
            try
            {
                path = LongFilePathHelper.AddLongFilePathPrefix(path);
                FileInfo fileInfo = new FileInfo(path);
                // Opening the file and disposing the stream at once is the whole test; nothing is
                // read.
                using (fileInfo.OpenRead())
                {
                    return FileReadAccess.Readable;
                }
            }
            catch (UnauthorizedAccessException)
            {
                return FileReadAccess.NoReadPermission;
            }
            catch (FileNotFoundException)
            {
                return FileReadAccess.FileNotFound;
            }
            catch (IOException ioe)
            {
                // A file in use is recognised only by matching the exception message text, so this
                // depends on that wording. Any other IOException counts as inaccessible.
                if (ioe.Message.Contains("it is being used by another process"))
                {
                    return FileReadAccess.BeingUsedByAnotherProcesss;
                }
                return FileReadAccess.Inaccessible;
            }
            catch (Exception)
            {
                return FileReadAccess.Inaccessible;
            }
        }

        public static bool IsFolderReadable(string path)
        {
            path = LongFilePathHelper.AddLongFilePathPrefix(path);
            DirectorySecurity ds = Directory.GetAccessControl(path);
            if (ds == null)
            {
                return false;
            }

            AuthorizationRuleCollection rules = ds.GetAccessRules(true, true, typeof(SecurityIdentifier));
            if (rules == null)
            {
                return false;
            }

            // The first deny rule of any kind, for any identity, whether inherited or explicit,
            // makes the folder unreadable. Allow rules are never checked, and exceptions from
            // GetAccessControl reach the caller.
            foreach (FileSystemAccessRule rule in rules)
            {
                if (rule.AccessControlType == AccessControlType.Deny)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
