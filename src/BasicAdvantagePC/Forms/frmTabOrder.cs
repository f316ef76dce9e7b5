namespace Valsara.Advantage.Forms
{
    public class frmTabOrder : System.Windows.Forms.Form
    {
    }
}
