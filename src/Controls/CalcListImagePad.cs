namespace Valsara.Advantage.Controls
{
    public class CalcListImagePad : System.Windows.Forms.Control
    {
    }
}
namespace Valsara.Advantage.Controls
{
    public class ListImagePadEventArgs : System.EventArgs
    {
    }

    public delegate void ListImagePadEventHandler(object sender, ListImagePadEventArgs e);
}
