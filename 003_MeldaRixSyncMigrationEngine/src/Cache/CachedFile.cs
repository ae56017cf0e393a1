using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Cache
{
    /// <summary>
    /// A local copy of a source file. Disposing it (once or more) frees the copy and what it holds of its pool.
    /// </summary>
    public abstract class CachedFile : IDisposable
    {
        private int _disposed;

        protected CachedFile(ISourceFile sourceFile)
        {
            SourceFile = sourceFile;
        }

        public ISourceFile SourceFile { get; }

        public abstract long Size { get; }

        /// <summary>
        /// A new stream over the copy, from its start.
        /// </summary>
        public abstract Task<Stream> GetContent(CancellationToken cancellationToken);

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
            {
                Release();
            }
        }

        protected abstract void Release();
    }

    /// <summary>
    /// A copy in a temporary file, holding its size of the disk cache's byte count.
    /// </summary>
    internal class DiskCachedFile : CachedFile
    {
        private readonly FileInfo _cachedCopy;

        public DiskCachedFile(FileInfo cachedCopy, ISourceFile source) : base(source)
        {
            _cachedCopy = cachedCopy;
        }

        public IPooledResource<long> ByteCountReservation { get; set; }

        public override long Size => _cachedCopy.Length;

        public override Task<Stream> GetContent(CancellationToken cancellationToken)
        {
            return Task.FromResult<Stream>(_cachedCopy.OpenRead());
        }

        protected override void Release()
        {
            try
            {
                _cachedCopy.Delete();
            }
            catch (Exception e)
            {
                Logger.WriteInfoLog("[DiskCachedFile] failed to delete cached file. Error: " + e.Message);
            }
            ByteCountReservation?.Dispose();
        }
    }

    /// <summary>
    /// A copy in a buffer of the memory cache's pool.
    /// </summary>
    internal class MemoryCachedFile : CachedFile
    {
        public MemoryCachedFile(ISourceFile source) : base(source)
        {
        }

        public IPooledResource<ByteBuffer> Buffer { get; set; }

        public override long Size => SourceFile.Size;

        public override Task<Stream> GetContent(CancellationToken cancellationToken)
        {
            return Task.FromResult(Buffer.Value.GetStream());
        }

        protected override void Release()
        {
            Buffer?.Dispose();
        }
    }
}
