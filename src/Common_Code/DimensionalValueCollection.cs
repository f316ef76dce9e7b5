namespace Valsara.Advantage
{
    public class DimensionalValueCollection
    {
    }
}
