namespace Valsara.Advantage
{
    public class CalculatorSettings
    {
    }
}
