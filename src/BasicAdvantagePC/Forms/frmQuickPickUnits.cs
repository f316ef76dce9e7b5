namespace Valsara.Advantage.Forms
{
    public class frmQuickPickUnits : System.Windows.Forms.Form
    {
    }
}
