namespace Valsara.Advantage.Controls
{
    public class CalcLabel : System.Windows.Forms.Control
    {
    }
}
