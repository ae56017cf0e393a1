using MeldaRix.Sync.MigrationEngine.Source;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Cache
{
    /// <summary>
    /// Keeps small files in memory and larger ones in temporary files. Files from a network share are read over the
    /// network once, so more of them are held in memory.
    /// </summary>
    public class TieredFileCache : IFileCache
    {
        private const long MB = 1024 * 1024;

        /// <summary>
        /// Where the larger files are copied.
        /// </summary>
        public static readonly string CacheDirectoryPath = Path.Combine(Path.GetTempPath(), "MeldaRix Migration Tool Cache");

        private readonly long _memoryTierMaxFileSize;
        private readonly MemoryFileCache _memoryCache;
        private readonly DiskFileCache _diskCache;

        public TieredFileCache(bool sourceIsNetworkShare)
        {
            _memoryTierMaxFileSize = sourceIsNetworkShare ? 64 * MB : MeldaRixUploader.STANDARD_UPLOADER_MAX_FILE_SIZE;
            _memoryCache = new MemoryFileCache { BytePool = new BytePool(sourceIsNetworkShare ? 1024 * MB : 256 * MB) };
            _diskCache = new DiskFileCache
            {
                CacheDirectoryPath = Directory.CreateDirectory(CacheDirectoryPath).FullName,
                ByteCountPool = new ByteCountPool(20 * 1024 * MB)
            };
        }

        public Task<CachedFile> Cache(ISourceFile file, CancellationToken cancellationToken)
        {
            return file.Size < _memoryTierMaxFileSize ? _memoryCache.Cache(file, cancellationToken) : _diskCache.Cache(file, cancellationToken);
        }
    }
}
