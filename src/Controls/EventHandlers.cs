/*
 * Delegate types for the events of the image keypad and the image display.
 */
namespace Valsara.Advantage.Controls
{
    public delegate void ImageKeypadEventHandler(object sender, ImageKeypadEventArgs e);

    public delegate void CalcImageDisplayEventHandler(object sender, CalcImageDisplayEventArgs e);
}
