namespace Valsara.Advantage.Forms
{
    public class frmOptionsEntry : System.Windows.Forms.Form
    {
    }
}
