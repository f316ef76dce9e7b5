namespace Valsara.Advantage
{
    /// <summary>
    /// The calculator stack: an ordered list of dimensional values (oldest first), keyed by their keys.
    /// </summary>
    public class DimensionalValueCollection : KeyedList
    {
        public DimensionalValue this[int index]
        {
            // Items are added only as DimensionalValue here, which this cast relies on.
            get { return (DimensionalValue)ItemAt(index); }
        }

        public void Add(DimensionalValue value, string key)
        {
            AddItem(value, key);
        }
    }
}
