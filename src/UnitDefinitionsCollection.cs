namespace Valsara.Advantage
{
    /// <summary>
    /// An ordered list of unit definitions, keyed by their symbols.
    /// </summary>
    public class UnitDefinitionsCollection : KeyedList
    {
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

            // Both flags may be set, as for DEC and s, which then serve as the default in both
            // systems.
            if (isDefaultSI)
                qt.DefaultSIUnitDefinition = ud;
            if (isDefaultEnglish)
                qt.DefaultEnglishUnitDefinition = ud;

            return ud;
        }

        public UnitDefinition this[string key]
        {
            get { return (UnitDefinition)ItemOf(key); }
        }

        public UnitDefinition this[int index]
        {
            get { return (UnitDefinition)ItemAt(index); }
        }

        public void Add(UnitDefinition value, string key)
        {
            AddItem(value, key);
        }
    }
}
