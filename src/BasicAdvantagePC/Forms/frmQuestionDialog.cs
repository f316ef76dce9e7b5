namespace Valsara.Advantage.Forms
{
    public class frmQuestionDialog : System.Windows.Forms.Form
    {
    }
}
