namespace Valsara.Advantage
{
    public class UnitDefinitionsCollection
    {
    }
}
