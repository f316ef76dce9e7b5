namespace Valsara.Advantage
{
    public partial class DimensionalMath
    {
    }
}
