using System;
using System.Collections;

namespace Valsara.Advantage
{
    /// <summary>
    /// An ordered list of unit definitions, keyed by their symbols.
    /// </summary>
    public class UnitDefinitionsCollection : IEnumerable
    {
        private ArrayList list = new ArrayList();
        private Hashtable hashTable = new Hashtable();

        public UnitDefinition CreateUnitDefinition(QuantityType qt, string symbol, double factor)
        {
            return CreateUnitDefinition(qt, symbol, factor, false, false);
        }

        /// <summary>
        /// Creates a unit of the quantity type, adds it to this collection and to App.UnitDefinitions,
        /// and makes it the quantity type's default SI and/or English unit when asked.
        /// </summary>
        public UnitDefinition CreateUnitDefinition(QuantityType qt, string symbol, double factor,
            bool isDefaultSI, bool isDefaultEnglish)
        {
            UnitDefinition ud = new UnitDefinition(qt, symbol, factor);
            this.Add(ud, symbol);
            App.UnitDefinitions.Add(ud, symbol);

            if (isDefaultSI)
                qt.DefaultSIUnitDefinition = ud;
            if (isDefaultEnglish)
                qt.DefaultEnglishUnitDefinition = ud;

            return ud;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public UnitDefinition this[string key]
        {
            get
            {
                if (this.Contains(key) == false)
                    throw new ArgumentException("List does not contain the specified key.", "key");

                return (UnitDefinition)hashTable[key];
            }
        }

        public UnitDefinition this[int index]
        {
            get { return (UnitDefinition)list[index]; }
        }

        public void Add(UnitDefinition value, string key)
        {
            if (key == null)
                throw new ArgumentNullException("key", "Key cannot be null.");

            if (this.Contains(key) == true)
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

            if (this.Contains(key) == false)
                throw new ArgumentException("List does not contain the specified key.", "key");

            list.Remove(hashTable[key]);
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
