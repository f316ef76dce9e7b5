namespace Valsara.Advantage.Forms
{
    public class frmPopupMenu : System.Windows.Forms.Form
    {
    }
}
