namespace Valsara.Advantage
{
    public class UnitDefinition
    {
    }
}
