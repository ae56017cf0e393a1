/*
 * Awaiting EnterAsync takes one semaphore slot and returns a Releaser whose Dispose releases it,
 * so a using block holds the slot for its body.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine
{
    public class ThrottledSemaphore : SemaphoreSlim
    {
        public ThrottledSemaphore(int initialCount) : base(initialCount) { }

        public async Task<Releaser> EnterAsync(CancellationToken cancellation = default(CancellationToken)) {
            // If cancellation fires first, this throws before any slot is taken, so there is
            // nothing to release.
            await WaitAsync(cancellation);
            return new Releaser(this);
        }

        public struct Releaser : IDisposable
        {
            private ThrottledSemaphore _semaphore;

            public Releaser(ThrottledSemaphore sema) => _semaphore = sema;

            public void Dispose() => _semaphore.Release();
        }
    }
}
