/*
 * A pool that checks, allocates and releases resources per request, without waiting.
 */
namespace MeldaRix.Sync.MigrationEngine.Cache
{
    internal interface IResourcePool<Resource, ResourceRequest>
    {
        bool CanAllocate(ResourceRequest request);
        Resource Allocate(ResourceRequest request);
        void Release(Resource resource);
    }
}
