/*
 * Keeps the same items in an ArrayList, in the order they were added, and in a Hashtable by string
 * key, so subclasses can offer both indexed and keyed lookup. AddItem, Remove and Clear always
 * change both stores together, and enumeration follows the order of adding.
 */
using System;
using System.Collections;

namespace Valsara.Advantage
{
    /// <summary>
    /// An ordered list of items keyed by strings, with the exceptions of QuantityTypesCollection
    /// for a missing or repeated key.
    /// </summary>
    public class KeyedList : IEnumerable
    {
        private ArrayList list = new ArrayList();
        private Hashtable hashTable = new Hashtable();

        public int Count
        {
            get { return list.Count; }
        }

        protected object ItemAt(int index)
        {
            return list[index];
        }

        protected object ItemOf(string key)
        {
            // Checks first so that a missing key raises an ArgumentException instead of giving the
            // null the Hashtable returns.
            if (this.Contains(key) == false)
                throw new ArgumentException("List does not contain the specified key.", "key");

            return hashTable[key];
        }

        protected void AddItem(object value, string key)
        {
            if (key == null)
                throw new ArgumentNullException("key", "Key cannot be null.");

            if (this.Contains(key) == true)
                throw new ArgumentException("List already contains the specified key.", "key");

            // Both checks above have passed, so adding to both stores keeps them the same size.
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

            // ItemOf throws for a missing key before anything is removed, so neither store
            // changes.
            list.Remove(ItemOf(key));
            hashTable.Remove(key);
        }

        public bool Contains(string key)
        {
            return hashTable.Contains(key);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
