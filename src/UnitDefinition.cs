namespace Valsara.Advantage
{
    /// <summary>
    /// A unit of a quantity type. A value in this unit times Factor is its SI value
    /// (temperatures, which have an offset, are handled by DimensionalValue).
    /// </summary>
    public class UnitDefinition
    {
        public QuantityType QuantityType;

        public string Symbol;

        /// <summary>
        /// SI value = value × Factor, e.g. 2 ft × 0.3048 = 0.6096 m. Currency factors are rewritten
        /// whenever rates are loaded.
        /// </summary>
        public double Factor;

        public UnitDefinition(QuantityType quantityType, string symbol, double factor)
        {
            QuantityType = quantityType;
            Symbol = symbol;
            Factor = factor;
        }

        public override string ToString()
        {
            return Symbol;
        }
    }
}
