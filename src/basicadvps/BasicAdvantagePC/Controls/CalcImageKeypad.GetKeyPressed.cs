namespace Valsara.Advantage.Controls
{
    public partial class CalcImageKeypad
    {
    }
}
