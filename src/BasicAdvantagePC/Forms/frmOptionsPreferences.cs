namespace Valsara.Advantage.Forms
{
    public class frmOptionsPreferences : System.Windows.Forms.Form
    {
    }
}
