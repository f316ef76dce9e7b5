using System;
using System.Collections;

namespace Valsara.Advantage
{
    /// <summary>
    /// The calculator stack: an ordered list of dimensional values (oldest first), keyed by their keys.
    /// </summary>
    public class DimensionalValueCollection : IEnumerable
    {
        private ArrayList list = new ArrayList();
        private Hashtable hashTable = new Hashtable();

        public int Count
        {
            get { return list.Count; }
        }

        public DimensionalValue this[int index]
        {
            get { return (DimensionalValue)list[index]; }
        }

        public void Add(DimensionalValue value, string key)
        {
            if (key == null)
                throw new ArgumentNullException("key", "Key cannot be null.");

            if (hashTable.Contains(key) == true)
                throw new ArgumentException("List already contains the specified key.", "key");

            hashTable.Add(key, value);
            list.Add(value);
        }

        public void Clear()
        {
            hashTable.Clear();
            list.Clear();
        }

        public void Remove(string key)
        {
            if (key == null)
                throw new ArgumentNullException("key", "Key cannot be null.");

            if (hashTable.Contains(key) == false)
                throw new ArgumentException("List does not contain the specified key.", "key");

            list.Remove(hashTable[key]);
            hashTable.Remove(key);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
