namespace Valsara.Advantage
{
    public class RandomNumbers
    {
    }
}
