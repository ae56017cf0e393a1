/*
 * Awaitable, cancellable allocation that yields a disposable pooled handle instead of the bare
 * resource.
 */
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Cache
{
    internal interface ISynchronizedResourcePool<Resource, ResourceRequest>
    {
        Task<IPooledResource<Resource>> Allocate(ResourceRequest request, CancellationToken cancellationToken);
    }
}
