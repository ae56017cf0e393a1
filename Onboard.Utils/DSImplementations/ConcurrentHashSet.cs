using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Onboard.Utils.DSImplementations
{
    /// <summary>
    /// A set that many threads may add to at once. Serializable, so the transfer details that hold it can be saved.
    /// </summary>
    [Serializable]
    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        private readonly ConcurrentDictionary<T, byte> _items;

        public ConcurrentHashSet(IEqualityComparer<T> comparer)
        {
            _items = new ConcurrentDictionary<T, byte>(comparer);
        }

        /// <summary>
        /// Adds the item; false when the set already holds an equal one.
        /// </summary>
        public bool Add(T item)
        {
            return _items.TryAdd(item, 0);
        }

        public bool Contains(T item)
        {
            return _items.ContainsKey(item);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
