using System.Drawing;
using System.Windows.Forms;
using ContentAlignment = Valsara.Advantage.Enums.ContentAlignment;

namespace Valsara.Advantage.Controls
{
	/// <summary>
	/// A label that draws its Text with ^superscript^ markup.
	/// </summary>
	public class CalcLabel : Control
	{
		protected override void OnPaint(PaintEventArgs e)
		{
			SolidBrush brush = new SolidBrush(ForeColor);
			DrawText.DrawString(e.Graphics, Text, Font, brush, ClientRectangle, ContentAlignment.MiddleLeft, false, false);
			brush.Dispose();

			base.OnPaint(e);
		}
	}
}
