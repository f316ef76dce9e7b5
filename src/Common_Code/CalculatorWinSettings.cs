namespace Valsara.Advantage
{
    public class CalculatorWinSettings
    {
    }
}
