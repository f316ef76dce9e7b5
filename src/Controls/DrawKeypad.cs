namespace Valsara.Advantage.Controls
{
    public class DrawKeypad
    {
    }
}
