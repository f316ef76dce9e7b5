namespace Valsara.Advantage.Controls
{
    public class DrawTabs
    {
    }
}
