/*
 * Copies a source file's content into a new file under a cache directory, after reserving the
 * file's size in a shared byte-count pool so that cached bytes stay within that pool's limit.
 * Cache waits for the reservation, writes the file through SaveBytes, and hands both the file and
 * the reservation to the returned DiskCachedFile, which then owns them.
 */
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Cache
{
    internal class DiskFileCache : IFileCache
    {
        public string CacheDirectoryPath { get; set; }
        public ISynchronizedByteCountPool ByteCountPool { get; set; }



        public async Task<CachedFile> Cache(ISourceFile file, CancellationToken cancellationToken)
        {
            // Awaits until the pool can grant file.Size bytes or the token cancels, so no file is
            // written before the reservation exists.
            IPooledResource<long> reservation = await ByteCountPool.Allocate(file.Size, cancellationToken);
            try
            {
                FileInfo cachedFile = await SaveBytes(file, cancellationToken);
                return new DiskCachedFile(cachedFile, file)
                {
                    ByteCountReservation = reservation
                };
            }
            catch
            {
                // Returns the reserved bytes when saving fails, since no cached file will own
                // them.
                reservation.Dispose();
                throw;
            }
        }

        private async Task<FileInfo> SaveBytes(ISourceFile file, CancellationToken cancellationToken)
        {
            // A fresh GUID name keeps concurrent caches of the same source from writing to the
            // same path.
            string filePath = Path.Combine(CacheDirectoryPath, Guid.NewGuid().ToString());
            int defaultBufferSize = 81920;
            try
            {
                using (Stream source = await file.GetContent(cancellationToken))
                using (FileStream target = System.IO.File.Create(filePath))
                {
                    await source.CopyToAsync(target, defaultBufferSize, cancellationToken);
                }
            }
            catch
            {
                // Removes a partly written file; a failed delete is only logged, so the original
                // exception still propagates.
                if(System.IO.File.Exists(filePath))
                {
                    try
                    {
                        System.IO.File.Delete(filePath);
                    }
                    catch(Exception e)
                    {
                        await Logger.WriteInfoLog("[SaveBytes] failed to delete cached file. Error: " + e.Message);
                    }
                }
                throw;
            }
            return new FileInfo(filePath);
        }
    }
}
