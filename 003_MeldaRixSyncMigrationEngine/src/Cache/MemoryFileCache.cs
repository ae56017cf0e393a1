/*
 * Reads a source file's whole content into a pooled in-memory buffer sized to the file, and
 * returns it wrapped in a MemoryCachedFile, which takes ownership of the buffer.
 */
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Cache
{
    class MemoryFileCache : IFileCache
    {
        public ISynchronizedBytePool BytePool { get; set; }

        public async Task<CachedFile> Cache(ISourceFile file, CancellationToken cancellationToken)
        {
            // Waits until the byte pool can supply file.Size bytes or the token cancels.
            IPooledResource<ByteBuffer> buffer = await BytePool.Allocate(file.Size, cancellationToken);
            try
            {
                await ReadBytesIntoBuffer(file, buffer.Value, cancellationToken);
                return new MemoryCachedFile(file)
                {
                    Buffer = buffer
                };
            }
            catch
            {
                // Returns the buffer to the pool when reading fails, because no cached file will
                // hold it.
                buffer.Dispose();
                throw;
            }
        }

        private async Task<ByteBuffer> ReadBytesIntoBuffer(ISourceFile file, ByteBuffer buffer, CancellationToken cancellationToken)
        {
            using(Stream source = await file.GetContent(cancellationToken))
            using(Stream target = buffer.GetStream())
            {
                await source.CopyToAsync(target, 81920, cancellationToken);
            }

            return buffer;
        }
    }
}
