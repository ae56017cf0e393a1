using MeldaRix.Sync.MigrationEngine.Extensions;
using Onboard.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// The app log and the logs of the current transfer, all files in GlobalInfo.AppLogsFolder. Every write appends
    /// whole lines under one lock, so the parallel upload steps never interleave or lose a line. Writes to a log that
    /// is not open are dropped.
    /// </summary>
    public static class Logger
    {
        private static readonly object _writeLock = new object();
        private static string _appLogPath;
        private static string _transferLogKey;
        private static string _transferLogFolderName;

        public static string AppName { get; private set; }

        public static string AppNameShort { get; private set; }

        /// <summary>
        /// The app log's path, for messages that tell the user where to look.
        /// </summary>
        public static string LogPathForDisplay
        {
            get { return _appLogPath ?? GlobalInfo.AppLogsFolder; }
        }

        /// <summary>
        /// Opens a new app log, named after the short app name and the start time.
        /// </summary>
        public static void InitializeAppLogger(string appName, string appNameShort)
        {
            AppName = appName;
            AppNameShort = appNameShort;
            _appLogPath = Path.Combine(GlobalInfo.AppLogsFolder, $"{appNameShort} {DateTimeOffset.Now.ToFileNameDateTimeString()}.log");
        }

        public static void CloseAppLog()
        {
            _appLogPath = null;
        }

        public static Task WriteAppLog(string format, params object[] args)
        {
            return WriteLine(_appLogPath, format, args);
        }

        /// <summary>
        /// Detail for the app log, written only while Config.VerboseLogging is on.
        /// </summary>
        public static Task WriteInfoLog(string format, params object[] args)
        {
            return Config.VerboseLogging ? WriteLine(_appLogPath, format, args) : Task.FromResult(0);
        }

        /// <summary>
        /// Opens the logs of a transfer; the key and the first source folder's name name its files.
        /// </summary>
        public static void InitializeTransferLogger(string key, string firstFolderName)
        {
            _transferLogKey = key;
            _transferLogFolderName = firstFolderName;
        }

        public static Task CloseTransferLogs()
        {
            _transferLogKey = null;
            return Task.FromResult(0);
        }

        /// <summary>
        /// A failed result goes to the failure log, or to the cancelled-failure log when it was cancelled; a
        /// successful one to the app log, since the transferred list gets its line from WriteUploadedFilePath.
        /// </summary>
        public static Task WriteLog(MeldaRixSyncResult result)
        {
            if (result.Succeeded)
            {
                return WriteInfoLog(result.ToLogString());
            }
            string path = result.Exception.Unwrap() is OperationCanceledException
                ? TransferLogPath(GetFailureCancelledLogFilePath)
                : TransferLogPath(GetFailureLogFilePath);
            return WriteLine(path, result.ToLogString());
        }

        public static Task WriteUploadedFilePath(string path)
        {
            return WriteLine(TransferLogPath(GetTransferedListLogFilePath), path);
        }

        public static Task WriteFailureLog(string message)
        {
            return WriteLine(TransferLogPath(GetFailureLogFilePath), message);
        }

        public static Task WritePermissionFailureLog(string format, params object[] args)
        {
            return WriteLine(TransferLogPath(GetPermissionFailureLogFilePath), format, args);
        }

        public static string GetTransferedListLogFilePath(string key, string folderName)
        {
            return TransferLogFilePath(key, folderName, "Transferred");
        }

        public static string GetFailureLogFilePath(string key, string folderName)
        {
            return TransferLogFilePath(key, folderName, "Failed");
        }

        public static string GetFailureCancelledLogFilePath(string key, string folderName)
        {
            return TransferLogFilePath(key, folderName, "Cancelled");
        }

        public static string GetPermissionFailureLogFilePath(string key, string folderName)
        {
            return TransferLogFilePath(key, folderName, "PermissionFailed");
        }

        private static string TransferLogFilePath(string key, string folderName, string kind)
        {
            // A root folder's name such as "C:\" cannot stand in a file name as it is.
            string safeFolderName = new string(folderName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(GlobalInfo.AppLogsFolder, $"{key} {safeFolderName} {kind}.log");
        }

        private static string TransferLogPath(Func<string, string, string> pathOf)
        {
            string key = _transferLogKey;
            return key == null ? null : pathOf(key, _transferLogFolderName);
        }

        private static Task WriteLine(string path, string format, params object[] args)
        {
            if (path != null)
            {
                // Messages often hold braces (exceptions, JSON), so only a call with arguments is formatted.
                string message = args.Length == 0 ? format : string.Format(format, args);
                string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {message}{Environment.NewLine}";
                lock (_writeLock)
                {
                    File.AppendAllText(path, line);
                }
            }
            return Task.FromResult(0);
        }
    }
}
