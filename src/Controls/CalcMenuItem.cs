namespace Valsara.Advantage.Controls
{
    public class CalcMenuItem : System.Windows.Forms.MenuItem
    {
    }
}
