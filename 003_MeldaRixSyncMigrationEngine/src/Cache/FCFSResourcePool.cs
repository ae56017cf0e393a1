/*
 * Wraps a resource pool so that callers get resources strictly first-come, first-served. Allocate
 * grants at once only when the queue is empty and the inner pool can satisfy the request;
 * otherwise it queues an FCFSRequest and returns that request's pending task. Disposing the
 * returned FCFSReleaser calls Release, which gives the resource back to the inner pool and then
 * grants queued requests in order until the head one no longer fits. Every access to the inner
 * pool and the queue happens under a lock on the queue.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Cache
{
    class FCFSResourcePool<Resource, ResourceRequest> : ISynchronizedResourcePool<Resource, ResourceRequest>
    {
        private IResourcePool<Resource, ResourceRequest> pool;
        private Queue<FCFSRequest> queue;

        public FCFSResourcePool(IResourcePool<Resource, ResourceRequest> pool)
        {
            this.pool = pool;
            this.queue = new Queue<FCFSRequest>();
        }

        public Task<IPooledResource<Resource>> Allocate(ResourceRequest resourceRequest, CancellationToken cancellationToken)
        {
            lock (queue)
            {
                // An immediate grant happens only when nobody is queued, so a new request never
                // overtakes a waiting one.
                if (queue.Count == 0 && pool.CanAllocate(resourceRequest))
                {
                    Resource allocated = pool.Allocate(resourceRequest);
                    return Task.FromResult((IPooledResource<Resource>)new FCFSReleaser(this, allocated));
                }
                else
                {
                    FCFSRequest request = new FCFSRequest(resourceRequest, cancellationToken);
                    queue.Enqueue(request);
                    return request.GetAwaitable();
                }
            }
        }

        private void Release(Resource releasedResource)
        {
            lock (queue)
            {
                pool.Release(releasedResource);

                // Stops at the first request that does not fit, even if later ones would fit,
                // which keeps arrival order.
                while (queue.Count > 0 && pool.CanAllocate(queue.Peek().ResourceRequest))
                {
                    FCFSRequest request = queue.Dequeue();
                    Resource allocatedResource = pool.Allocate(request.ResourceRequest);
                    // Complete returns false when the waiter was already cancelled; the resource
                    // just taken then goes straight back to the pool, and the loop tries the next
                    // request.
                    if (!request.Complete(new FCFSReleaser(this, allocatedResource)))
                    {
                        pool.Release(allocatedResource);
                    }
                }
            }
        }

        private class FCFSRequest
        {
            public ResourceRequest ResourceRequest { get; private set; }

            private TaskCompletionSource<IPooledResource<Resource>> tcs;
            private CancellationTokenRegistration _cancellationTokenRegistration;

            public FCFSRequest(ResourceRequest resourceRequest, CancellationToken cancellationToken)
            {
                ResourceRequest = resourceRequest;
                tcs = new TaskCompletionSource<IPooledResource<Resource>>();
                // On cancellation the pending task is cancelled, but the request stays in the
                // queue until Release reaches and dequeues it.
                _cancellationTokenRegistration = cancellationToken.Register(() =>
                {
                    tcs.TrySetCanceled();
                    this._cancellationTokenRegistration.Dispose();
                });
            }

            public Task<IPooledResource<Resource>> GetAwaitable()
            {
                return tcs.Task;
            }

            public bool Complete(IPooledResource<Resource> pooledResource)
            {
                bool completed = tcs.TrySetResult(pooledResource);
                // Disposing the registration after completion stops a later cancellation from
                // touching the finished request.
                this._cancellationTokenRegistration.Dispose();
                return completed;
            }
        }

        private class FCFSReleaser : IPooledResource<Resource>
        {
            public Resource Value { get; private set; }

            private FCFSResourcePool<Resource, ResourceRequest> pool;

            public FCFSReleaser(FCFSResourcePool<Resource, ResourceRequest> pool, Resource allocatedResource)
            {
                Value = allocatedResource;
                this.pool = pool;
            }

            /// <summary>
            /// Releasing runs the queue-draining loop, so disposing one reservation can complete
            /// other callers' pending tasks.
            /// </summary>
            public void Dispose()
            {
                pool.Release(Value);
            }
        }
    }
}
