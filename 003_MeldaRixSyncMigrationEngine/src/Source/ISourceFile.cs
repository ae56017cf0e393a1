using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Source
{
    /// <summary>
    /// Explicit numeric values keep stored or serialized file types stable if members are
    /// reordered.
    /// </summary>
    public enum FileType
    {
        DiskFile = 0,
        MeldaRixFile = 1,
        BoxFile = 2,
    }

    /// <summary>
    /// A file item on the source, with content, size and timestamps.
    /// </summary>
    public interface ISourceFile : ISourceItem
    {
        FileType FileType { get; }

        /// <summary>
        /// Retrieves size of the file.
        /// </summary>
        long Size { get; }

        /// <summary>
        /// Returns content of the file in form of a stream.
        /// </summary>
        /// <returns>Returns the stream. </returns>
        Task<Stream> GetContent(CancellationToken cancellationToken);

        /// <summary>
        /// Deletes the underlying cached source file if exist. This is where API should delete any cache.
        /// </summary>
        /// <returns>Task of type Task.</returns>
        Task DeleteCachedFile();

        /// <summary>
        /// Null when the source does not report a creation time.
        /// </summary>
        DateTime? CreationTime { get; }

        /// <summary>
        /// Null when the source does not report a last modified time.
        /// </summary>
        DateTime? LastModifiedTime { get; }
    }
}
