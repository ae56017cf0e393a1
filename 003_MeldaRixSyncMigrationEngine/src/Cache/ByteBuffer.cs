using System.IO;

namespace MeldaRix.Sync.MigrationEngine.Cache
{
    /// <summary>
    /// Memory for one cached file. The first stream it gives is written into; every later one reads what was written.
    /// </summary>
    internal class ByteBuffer
    {
        private MemoryStream _written;
        private byte[] _bytes;

        public ByteBuffer(long capacity)
        {
            Capacity = capacity;
        }

        public long Capacity { get; }

        public Stream GetStream()
        {
            lock (this)
            {
                if (_written == null)
                {
                    _written = new MemoryStream((int)Capacity);
                    return _written;
                }
                // ToArray works on a closed stream too, so the writer may be disposed first.
                _bytes = _bytes ?? _written.ToArray();
                return new MemoryStream(_bytes, false);
            }
        }
    }
}
