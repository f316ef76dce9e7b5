namespace Valsara.Advantage.Controls
{
    public class CalcImageTabs : System.Windows.Forms.Control
    {
    }
}
