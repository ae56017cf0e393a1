/*
 * Holds the outcome of syncing one file or folder and turns it into a single log line. The base
 * class carries success, exception and timestamp, while the file and folder subclasses add the
 * source and destination items and override ToLogString, which picks a SUCCESS or FAILED layout
 * from Succeeded.
 */
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine.Source;
using System;

namespace MeldaRix.Sync.MigrationEngine
{
    public class MeldaRixSyncResult
    {
        // Indicates if the operation has been succeeded or not
        public bool Succeeded { get; set; }

        // the exception on failure
        public Exception Exception { get; set; }

        // the processed time
        public DateTimeOffset ProcessedAt { get; set; }

        public virtual string ToLogString(bool includeExceptionDetails = false)
        {
            // Calling this on the base type always throws, so only the subclasses produce log
            // text.
            throw new NotSupportedException();
        }
    }

    public class SfFileSyncResult : MeldaRixSyncResult
    {
        public ISourceFile SourceFile { get; set; }

        public Api.Client.Models.File SfFile { get; set; }

        public Api.Client.Models.Folder SfParent { get; set; }

        public ProgressValue Progress { get; set; }

        public string SourceFileHash { get; set; } = string.Empty;

        public Api.Client.Models.UploadMethod UploadMethod { get; set; }

        public override string ToLogString(bool includeExceptionDetails = false)
        {
            // Read with ?. because the parent may be unset on failure, and a null url renders as
            // nothing in the interpolated string.
            var folderUri = SfParent?.url;
            if (Succeeded)
            {
                // log format: [date][time] [type] [creator] [source] [size] [destnation]
                return $"{ProcessedAt} SUCCESS {SourceFile.Creator} {SourceFile.FullName} {SourceFile.Size.ToFileSizeString()} {SfFile.url} {UploadMethod}";
            }

            var inner = this.Exception.Unwrap();
            // With details, ToString adds the exception type and stack trace; otherwise only the
            // message text is logged.
            var message = includeExceptionDetails ? inner.ToString() : inner.Message;
            return $"{ProcessedAt} FAILED {SourceFile.Creator} {SourceFile.FullName} {SourceFile.Size.ToFileSizeString()} {folderUri} {UploadMethod} {message}";
        }
    }

    public class SfFolderSyncResult : MeldaRixSyncResult
    {
        public ISourceFolder Folder { get; set; }

        public Api.Client.Models.Folder SfFolder { get; set; }

        public override string ToLogString(bool includeExceptionDetails = false)
        {
            // The folder url only goes into the success line; failure lines carry the error
            // message in place of a destination.
            var url = SfFolder?.url;
            if (Succeeded)
            {
                // log format: [date][time] [type] [creator] [source] [destnation]
                return $"{ProcessedAt} SUCCESS {Folder.Creator} {Folder.DisplayName} {url}";
            }

            var inner = this.Exception.Unwrap();
            var message = includeExceptionDetails ? inner.ToString() : inner.Message;
            return $"{ProcessedAt} FAILED {Folder.Creator} {Folder.DisplayName} {message}";
        }
    }
}
