// Stand-in for the Nolics ORMapper library (which can't be had here): a map that keeps its entries
// in insertion order and enumerates its values.
using System.Collections;
using System.Collections.Generic;

namespace Nolics.ORMapper.Collection
{
    public class Map<K, V> : IEnumerable<V>
    {
        private readonly List<K> keys = new List<K>();
        private readonly List<V> values = new List<V>();

        public int Count
        {
            get { return keys.Count; }
        }

        /// <summary>The value at a position, in insertion order.</summary>
        public V this[int index]
        {
            get { return values[index]; }
        }

        /// <summary>The position of the key, or -1.</summary>
        public int KeyPos(K key)
        {
            return keys.IndexOf(key);
        }

        /// <summary>Replaces the key's value where it stands, or adds the key at the end.</summary>
        public void SetAt(K key, V value)
        {
            int position = KeyPos(key);
            if (position < 0)
            {
                keys.Add(key);
                values.Add(value);
            }
            else
            {
                values[position] = value;
            }
        }

        /// <summary>The key's value, or the default value when the key is missing.</summary>
        public V Lookup(K key)
        {
            int position = KeyPos(key);
            return position < 0 ? default(V) : values[position];
        }

        public IEnumerator<V> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
