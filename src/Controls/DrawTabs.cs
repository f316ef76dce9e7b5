namespace Valsara.Advantage.Controls
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Draws the tab images of the tab controls.
	/// </summary>
	public class DrawTabs
	{
		private DrawTabs() {}

		/// <summary>
		/// Draws one tab on a background of faceBrush. A tab opens toward the
		/// panel it belongs to (a tab aligned at the bottom opens at its top).
		/// The selected tab has the panel's face (faceBrush), fills its whole
		/// image and has a highlight along its outer edge; the other tabs are
		/// grey and a pixel smaller on every closed side.
		/// </summary>
		public static Bitmap DrawSingleTab(int width, int height, TabAlignment alignment, SolidBrush faceBrush, 
			bool selected)
		{
			// draw it as a bottom tab, then turn it to its side
			bool sideways = (alignment == TabAlignment.Left || alignment == TabAlignment.Right);
			int w = sideways ? height : width;
			int h = sideways ? width : height;

			Bitmap bitmap = new Bitmap(w, h);
			Graphics g = Graphics.FromImage(bitmap);
			Pen outline = new Pen(App.Brushes.TabOutline.Color);

			g.FillRectangle(faceBrush, 0, 0, w, h);

			if(selected)
			{
				g.FillRectangle(App.Brushes.TabHighlightPressed, 1, h - 4, w - 2, 3);
				g.DrawLine(outline, 0, 0, 0, h - 2);
				g.DrawLine(outline, w - 1, 0, w - 1, h - 2);
				g.DrawLine(outline, 1, h - 1, w - 2, h - 1);
			}
			else
			{
				g.FillRectangle(App.Brushes.TabBackground, 2, 0, w - 4, h - 2);
				g.DrawLine(outline, 1, 0, 1, h - 3);
				g.DrawLine(outline, w - 2, 0, w - 2, h - 3);
				g.DrawLine(outline, 2, h - 2, w - 3, h - 2);
			}

			outline.Dispose();
			g.Dispose();

			switch(alignment)
			{
				case TabAlignment.Top:
					bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);
					break;
				case TabAlignment.Left:
					bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
					break;
				case TabAlignment.Right:
					bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
					break;
			}

			return bitmap;
		}
	}
}
