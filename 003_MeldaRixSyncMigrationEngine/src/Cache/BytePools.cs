namespace MeldaRix.Sync.MigrationEngine.Cache
{
    internal interface ISynchronizedBytePool : ISynchronizedResourcePool<ByteBuffer, long>
    {
    }

    internal interface ISynchronizedByteCountPool : ISynchronizedResourcePool<long, long>
    {
    }

    /// <summary>
    /// Hands out buffers of the requested size while their total stays within the capacity.
    /// </summary>
    internal class BytePool : FCFSResourcePool<ByteBuffer, long>, ISynchronizedBytePool
    {
        public BytePool(long capacity) : base(new ByteBufferPool(capacity))
        {
        }

        private class ByteBufferPool : IResourcePool<ByteBuffer, long>
        {
            private readonly ByteCountPool.Counter _counter;

            public ByteBufferPool(long capacity)
            {
                _counter = new ByteCountPool.Counter(capacity);
            }

            public bool CanAllocate(long size) => _counter.CanAllocate(size);
            public ByteBuffer Allocate(long size) => new ByteBuffer(_counter.Allocate(size));
            public void Release(ByteBuffer buffer) => _counter.Release(buffer.Capacity);
        }
    }

    /// <summary>
    /// Hands out byte counts while their total stays within the capacity.
    /// </summary>
    internal class ByteCountPool : FCFSResourcePool<long, long>, ISynchronizedByteCountPool
    {
        public ByteCountPool(long capacity) : base(new Counter(capacity))
        {
        }

        /// <summary>
        /// A request larger than the whole capacity is granted when nothing else is held, so no file waits forever.
        /// </summary>
        internal class Counter : IResourcePool<long, long>
        {
            private readonly long _capacity;
            private long _allocated;

            public Counter(long capacity)
            {
                _capacity = capacity;
            }

            public bool CanAllocate(long size) => _allocated == 0 || _allocated + size <= _capacity;

            public long Allocate(long size)
            {
                _allocated += size;
                return size;
            }

            public void Release(long size)
            {
                _allocated -= size;
            }
        }
    }
}
