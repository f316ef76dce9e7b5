/*
 * Draws a column of numbered buttons, one for each memory slot, with the count taken from
 * App.Settings.MemoryStackSize, and turns a press and release on the same button into a
 * ListItemPressed event carrying the zero-based slot index. MouseDown records the button under the
 * pointer and repaints it with its pressed image. MouseUp raises the event only if the pointer is
 * still over that button, then clears the pressed state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ContentAlignment = Valsara.Advantage.Enums.ContentAlignment;

namespace Valsara.Advantage.Controls
{
	/// <summary>
	/// A column of numbered buttons, one per memory slot, drawn beside the list
	/// that holds the slots; pressing a button raises ListItemPressed with its index.
	/// </summary>
	public class CalcListImagePad : Control
	{
		private const int itemHeight = 18;	// the height of a DimensionalValueListBox item
		private const int padWidth = 24;

		private int itemCount;
		/// <summary>
		/// -1 means no button is down, so OnPaint draws every button unpressed.
		/// </summary>
		private int pressedItem = -1;
		private Bitmap buttonImage;
		private Bitmap buttonPressedImage;
		private SolidBrush buttonBrush = new SolidBrush(Color.FromArgb(0, 255, 0));

		public event ListImagePadEventHandler ListItemPressed;

		public CalcListImagePad(Control parent, string text)
		{
			Parent = parent;
			Text = text;
			itemCount = App.Settings.MemoryStackSize;
			Bounds = new Rectangle(0, 0, padWidth, itemHeight * itemCount);
			BackColor = Color.White;

			buttonImage = App.DrawUtilities.GetButtonImage(padWidth - 2, itemHeight - 2, buttonBrush, App.Brushes.White, false);
			buttonPressedImage = App.DrawUtilities.GetButtonImage(padWidth - 2, itemHeight - 2, App.Brushes.CaptionBlue, App.Brushes.White, false);
		}

		public int ItemHeight
		{
			get { return itemHeight; }
		}

		protected override void Dispose(bool disposing)
		{
			if (buttonImage != null)
				buttonImage.Dispose();
			if (buttonPressedImage != null)
				buttonPressedImage.Dispose();
			buttonBrush.Dispose();
			base.Dispose(disposing);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			for (int i = 0; i < itemCount; i++)
			{
				// Each button sits one pixel inside its 18-pixel row, so row 2 is drawn at y 37
				// with height 16.
				Rectangle r = new Rectangle(1, i * itemHeight + 1, padWidth - 2, itemHeight - 2);
				bool pressed = (i == pressedItem);

				e.Graphics.DrawImage(pressed ? buttonPressedImage : buttonImage, r);
				DrawText.DrawString(e.Graphics, (i + 1).ToString(), App.Fonts.Bold8, pressed ? App.Brushes.White : App.Brushes.Black,
					r, ContentAlignment.MiddleCenter, false, false);
			}

			base.OnPaint(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			pressedItem = GetItem(e.Y);
			Invalidate();

			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Because the index must match on release, dragging off the button before letting go
			// cancels the press; a release outside the pad gives -1, which never raises the event.
			if (pressedItem != -1 && pressedItem == GetItem(e.Y))
			{
				if (ListItemPressed != null)
					ListItemPressed(this, new ListImagePadEventArgs(pressedItem));
			}
			pressedItem = -1;
			Invalidate();

			base.OnMouseUp(e);
		}

		/// <summary>
		/// Maps y to a slot index by integer division: with 5 slots, y 40 gives 2, and y 95 gives
		/// 5, which is out of range and returns -1. The y &lt; 0 test is needed because division
		/// truncates toward zero, so y -5 would otherwise give slot 0.
		/// </summary>
		private int GetItem(int y)
		{
			int item = y / itemHeight;
			if (y < 0 || item >= itemCount)
				return -1;
			return item;
		}
	}

	public class ListImagePadEventArgs : EventArgs
	{
		private int selectedListItem;

		public ListImagePadEventArgs(int item)
		{
			selectedListItem = item;
		}

		public int SelectedListItem
		{
			get { return selectedListItem; }
		}
	}

	public delegate void ListImagePadEventHandler(object sender, ListImagePadEventArgs e);
}
