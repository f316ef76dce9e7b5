/*
 * Draws each list item itself at a fixed 14-pixel row height. The background is filled with either
 * the control's back colour or the shared selected-item brush. Text containing '^' or '|' is
 * passed to DrawText.DrawString; any other text is drawn directly and centred vertically.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Valsara.Advantage.Controls
{
	public class SuperscriptListBox : ListBox
	{
		private static char[] charsSuperSub = new char[] {'^', '|'};

		public SuperscriptListBox( ) : base()
		{
			DrawMode = DrawMode.OwnerDrawFixed;
			ItemHeight = 14;
			this.Font = App.Fonts.Regular8;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if (e.Index > -1)
			{
				// The selected background is used only when this row is the SelectedIndex and the
				// draw state also carries Selected.
				if ((e.Index != this.SelectedIndex) || ((e.State & DrawItemState.Selected) == 0))
				{
					SolidBrush bkgB = new SolidBrush(BackColor);
					e.Graphics.FillRectangle(bkgB, e.Bounds);
					bkgB.Dispose();
				}
				else
				{
					e.Graphics.FillRectangle(App.Brushes.SelectedItemBackground, e.Bounds);
				}
				
				string textValue = this.Items[e.Index].ToString();
				if (textValue.IndexOfAny(charsSuperSub) > -1)
				{
					DrawText.DrawString(e.Graphics, textValue, this.Font, App.Brushes.Black, e.Bounds, Enums.ContentAlignment.MiddleLeft, false, true);
				}
				else
				{
					Rectangle r = e.Bounds;
					SizeF sizF = e.Graphics.MeasureString(textValue, this.Font);
                    // The text is centred vertically: for a 14-pixel row and text measured at 12
                    // high, y is the row top plus 1.
                    e.Graphics.DrawString(textValue, this.Font, App.Brushes.Black, r.Left, r.Y + (r.Height - sizF.Height) / 2);
				}
				if (e.Index == this.SelectedIndex)
					e.DrawFocusRectangle();
			}
			
			base.OnDrawItem (e);
		}
	}
}
