/*
 * Declares an asynchronous, cancellable operation that turns a source file into a CachedFile.
 */
using MeldaRix.Sync.MigrationEngine.Source;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Cache
{
    public interface IFileCache
    {
        Task<CachedFile> Cache(ISourceFile file, CancellationToken cancellationToken);
    }
}
