namespace Valsara.Advantage.Controls
{
    public class CalcRegister : System.Windows.Forms.Control
    {
    }
}
