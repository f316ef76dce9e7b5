/*
 * Draws a strip of bottom-aligned icon tabs whose order is loaded from, and saved to, a
 * MainTabsOrder file in the application settings folder. At most six tabs are shown, and the rest
 * are reached through a pop-out slot and a popup menu. DrawTabImages builds two cached bitmaps,
 * one with every tab unselected and one with every tab selected; painting draws the first and
 * copies the selected tab's column from the second. Clicking a tab, choosing from the popup,
 * setting SelectedTab or reordering through the tab order dialog updates selectedTabIndex and
 * raises SelectedIndexChanged. Any change to tabTypes must be followed by DrawTabImages so the
 * cached icons match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Valsara.Advantage.Enums;
using Valsara.Advantage.Forms;

namespace Valsara.Advantage.Controls
{
	internal class DummyMainTabs
	{
		public DummyMainTabs()
		{
		}
	}

	internal class MainTabs : Control
    {

		#region Constants

		/// <summary>
		/// Pixel sizes of one tab; popWidth is the extra width added after the visible tabs when
		/// some tabs do not fit.
		/// </summary>
		const byte tabWidth = 29;
		const byte tabHeight = 21;
		const byte popWidth = 14;
		const byte maxVisibleTabs = 6;
		
		#endregion
		
		#region Properties
		
		/// <summary>
		/// Setting searches tabTypes for the given type. When found, it selects that index,
		/// repaints and raises SelectedIndexChanged; a type not in the array is ignored and leaves
		/// the selection unchanged.
		/// </summary>
		public MainTabTypes SelectedTab
		{
			get { return tabTypes[selectedTabIndex]; }
			set 
			{
				for (int i = 0; i < tabTypes.Length; i++)
				{
					if (tabTypes[i] == value)
					{
						selectedTabIndex = (byte)i;

						Invalidate();

						OnSelectedIndexChanged(new EventArgs());
						
						return;
					}
				}
			}
		}

		#endregion

		#region Events

		public event System.EventHandler SelectedIndexChanged;

		#endregion
		
		#region Fields
		
		/// <summary>
		/// A position in tabTypes, not a MainTabTypes value; OnPaint uses it to pick the column
		/// copied from bitmapSelected.
		/// </summary>
		private byte selectedTabIndex = 0;
		
		private MainTabTypes[] tabTypes;
		
		/// <summary>
		/// Caches built by DrawTabImages at the control's size; null until the first paint or
		/// redraw.
		/// </summary>
		private Bitmap bitmap;
		private Bitmap bitmapSelected;
		
		/// <summary>
		/// Set in the constructor. With up to 6 tabs, all are shown and visibleWidth is Length *
		/// 29; with more, 6 are shown and visibleWidth is 6 * 29 + 14 = 188.
		/// </summary>
		private byte visibleTabCount;
		private short visibleWidth;

		private frmPopupMenu popupMenuForm;

		#endregion

		#region Init / Dispose

		internal MainTabs()
		{			
			// Make sure we hace valid tapOrder Data
			SetDefaultTabOrder();
			// The default order is set first so tabTypes has a length for the read loop. The file
			// then supplies one integer per line for that many entries, and extra lines are
			// ignored.
			bool tabOrderIsValid = true;

			StreamReader reader = null;
		
			try
			{
				reader = new StreamReader(App.ApplicationSettingsPath + @"\MainTabsOrder");

				for (int i = 0; i < tabTypes.Length; i++)
				{
					string line = reader.ReadLine();
					
					if (line == null)
					{
						tabOrderIsValid = false;
						break;
					}
					
					tabTypes[i] = (MainTabTypes) Convert.ToInt32(line);
				}
			}
			catch
			{
				tabOrderIsValid = false;
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}

			// A missing file, a non-numeric line or too few lines all fall back to the default
			// order.
			if (!tabOrderIsValid)
			{
				SetDefaultTabOrder();
			}

			if (tabTypes.Length <= maxVisibleTabs)
			{
				visibleTabCount = (byte)tabTypes.Length;
				visibleWidth = (short)(visibleTabCount * tabWidth);
			}
			else
			{
				visibleTabCount = maxVisibleTabs;
				visibleWidth = (short)(visibleTabCount * tabWidth + popWidth);
			}
        }

		private void SetDefaultTabOrder()
		{
			this.tabTypes = new MainTabTypes[3] {
													MainTabTypes.Keypad,
													MainTabTypes.Memory,
													MainTabTypes.Tape
												};

		}

		/// <summary>
		/// Releases the cached tab bitmaps before the base control is disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.bitmap != null)
			{
				this.bitmap.Dispose();
			}
			if (this.bitmapSelected != null)
			{
				this.bitmapSelected.Dispose();
			}
			
			base.Dispose(disposing);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Writes tabTypes as one integer per line in display order, the format the constructor
		/// reads back; any old file is deleted first.
		/// </summary>
		public void SaveTabOrder()
		{
			string filename = App.ApplicationSettingsPath + @"\MainTabsOrder";
			
			if (File.Exists(filename))
			{
				File.Delete(filename);
			}

			StreamWriter writer;

			writer = new StreamWriter(filename);

			for (int i = 0; i < tabTypes.Length; i++)
			{
				writer.WriteLine((int)tabTypes[i]);
			}

			writer.Close();
		}

		public void ShowTabOrderDialog()
		{
			frmTabOrder dlg = new frmTabOrder(tabTypes);
			dlg.ShowDialog(); // modal

			// Captured by type before tabTypes is replaced, so SelectedTab can find the same tab
			// at its new position.
			MainTabTypes selectedTab = tabTypes[selectedTabIndex];
			
			tabTypes = dlg.TabArray;

			DrawTabImages();

			Invalidate();

			SelectedTab = selectedTab;

			dlg.Dispose();
		}

		public void RedrawTabImages()
		{
			DrawTabImages();

			Invalidate();			
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Builds the bitmaps on first paint, then overlays only the selected tab's column from
		/// bitmapSelected. With selectedTabIndex 2, the copied source and destination span x 58 to
		/// 87 at full tab height.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{			
			if (bitmap == null)
			{
				DrawTabImages();
			}

			e.Graphics.DrawImage(bitmap, 0, 0);

			Rectangle src = new Rectangle(selectedTabIndex * tabWidth, 0, tabWidth, tabHeight);
			
			e.Graphics.DrawImage(bitmapSelected, src, src, GraphicsUnit.Pixel);

			base.OnPaint(e);
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{			
			// Presses to the right of the tabs and the pop-out slot do nothing.
			if (e.X >= visibleWidth)
			{
				// clicked outside all tabs
				return;
			}
			
			// get the tab index relative to 0.
			byte index = (byte) System.Math.Floor((double) e.X / tabWidth);

			// if this is the last visible tab we need to do some special stuff.
			if (index == visibleTabCount)
			{
				// handle the popup menu here

				App.KeyClick();

				// An index equal to visibleTabCount means the pop-out slot: with 6 visible tabs, x
				// 180 gives floor(180 / 29) = 6. The popup lists every tab from index
				// visibleTabCount - 1 onward, so its first item is the last visible tab.
				popupMenuForm = new frmPopupMenu();
				popupMenuForm.Closing += new System.ComponentModel.CancelEventHandler(popupMenuForm_Closing);

				for (int i = visibleTabCount - 1; i < tabTypes.Length; i++)
				{
					popupMenuForm.AddMenuItem(Names.GetMainTabBitmap(tabTypes[i]), Names.GetName(tabTypes[i]));
				}

				popupMenuForm.Init(tabWidth, 85);

				Rectangle position = this.Parent.RectangleToScreen(this.Bounds);

				// Placed in screen coordinates at the last visible tab's left edge, directly above
				// this control.
				popupMenuForm.Location = new Point(position.Left + (visibleTabCount - 1) * tabWidth + 1, position.Top - popupMenuForm.Height);

				popupMenuForm.Show();
			}
			else
			{
				App.KeyClick();

				// if they clicked the currently selected tab, no need to do anything, just exit
				if (index == selectedTabIndex)
				{
					// Pressing the already selected tab raises nothing, and the base handler is
					// skipped.
					return;
				}
				
				// set current selected index to the one they've clicked
				selectedTabIndex = index;

				// Only the index changes; tabTypes keeps its order.
				Invalidate();

				OnSelectedIndexChanged(new EventArgs());
			}
			
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Swaps the chosen overflow tab into the last visible slot and selects it. Popup item 0 is
		/// the tab already in that slot, so only a positive SelectedIndex acts. With 6 visible tabs
		/// and SelectedIndex 2, i = 6 + 2 - 1 = 7, tabTypes[7] and tabTypes[5] swap, and index 5
		/// becomes selected. The popup is disposed whether or not a choice was made.
		/// </summary>
		private void popupMenuForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!popupMenuForm.Canceled && popupMenuForm.SelectedIndex > 0)
			{
				int i = visibleTabCount + popupMenuForm.SelectedIndex - 1;

				MainTabTypes temp = tabTypes[i];
				tabTypes[i] = tabTypes[visibleTabCount - 1];
				tabTypes[visibleTabCount - 1] = temp;

				selectedTabIndex = (byte)(visibleTabCount - 1);

				DrawTabImages();
				Invalidate();
				OnSelectedIndexChanged(new EventArgs());
			}

			popupMenuForm.Dispose();
		}

		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if (SelectedIndexChanged != null)
			{
				SelectedIndexChanged(this, e);
			}
		}

		#endregion
		
		#region Private Methods

		/// <summary>
		/// Rebuilds both cached bitmaps at the control's current size, drawing the tab image once
		/// per visible slot. When tabs overflow, one extra tab is drawn first, shifted right by
		/// popWidth, behind the last visible one. Its uncovered right part forms the pop-out slot,
		/// and small patches copied from the tab image close the seams at the slot edge.
		/// </summary>
		private void DrawTabImages()
		{
			if (bitmap != null) { bitmap.Dispose(); bitmapSelected.Dispose(); }
			bitmap = new Bitmap(this.Width, this.Height);
			Graphics g = Graphics.FromImage(bitmap);

			bitmapSelected = new Bitmap(this.Width, this.Height);
			Graphics gs = Graphics.FromImage(bitmapSelected);

			Bitmap tabBitmap;
			
			// Grab the entire tab button
			tabBitmap = DrawTabs.DrawSingleTab(tabWidth, tabHeight, TabAlignment.Bottom, App.Brushes.White, false); 
			
			//background
			g.FillRectangle(App.Brushes.White, new Rectangle(0, 0, Width, Height));

			// Row 0 of the tab image is skipped; the black top line drawn after the tabs fills it
			// instead.
			Rectangle src = new Rectangle(0, 1, tabWidth, tabHeight - 1);
			
			Rectangle dest;
			
			if (tabTypes.Length > visibleTabCount)
			{
				// pop out the out of tab range tab
				dest = new Rectangle((visibleTabCount - 1) * tabWidth + popWidth, 1, tabWidth, tabHeight - 1);
				g.DrawImage(tabBitmap, dest, src, GraphicsUnit.Pixel);
			}

			for (int i = 0; i < visibleTabCount; i++)
		    {
				dest = new Rectangle(i * tabWidth, 1, tabWidth, tabHeight - 1);
				g.DrawImage(tabBitmap, dest, src, GraphicsUnit.Pixel);
			}
			
			// this line is drawn after the tabs so they don't cover it.
			g.FillRectangle(App.Brushes.Black, new Rectangle(0, 0, Width, 1));

			if (tabTypes.Length > visibleTabCount)
			{
				// Stitch up the gaps we've lefthere and there
				//vertical
				// top
				src = new Rectangle(3, 3, 2, 2);
				dest = new Rectangle(visibleTabCount * tabWidth - 2, 1, 2, 2);
				g.DrawImage(tabBitmap, dest, src, GraphicsUnit.Pixel);
				
				// bottom
				dest = new Rectangle(visibleTabCount * tabWidth - 2, 17, 2, 2);
				g.DrawImage(tabBitmap, dest, src, GraphicsUnit.Pixel);
				
				//horizontal
				src = new Rectangle(3, 19, 2, 1);
				dest = new Rectangle(visibleTabCount * tabWidth - 2, 19, 2, 1);
				g.DrawImage(tabBitmap, dest, src, GraphicsUnit.Pixel);
				
				Pen p = Pens.Black;
			
				// Draw our little black popup arrow
				bitmap.SetPixel(visibleWidth - 8, 8, Color.Black);
				// With the single pixel above, these lines form a triangle widening from 1 to 7
				// pixels over rows 8 to 11, centred on visibleWidth - 8 inside the pop-out slot.
				g.DrawLine(p, visibleWidth - 9, 9, visibleWidth - 7, 9);
				g.DrawLine(p, visibleWidth - 10, 10, visibleWidth - 6, 10);
				g.DrawLine(p, visibleWidth - 11, 11, visibleWidth - 5, 11);
			}

			tabBitmap.Dispose();

			// Draw the selected bitmap
			tabBitmap = DrawTabs.DrawSingleTab(tabWidth, tabHeight, TabAlignment.Bottom, App.Brushes.White, true);
			
			// background
			gs.FillRectangle(App.Brushes.White, 0, 0, visibleWidth, tabHeight);
			// The selected bitmap is filled only across visibleWidth, since OnPaint copies just
			// one tab column from it.
			gs.FillRectangle(App.Brushes.Black, 0, 0, visibleWidth, 1);
			
			src = new Rectangle(0, 0, tabWidth, tabHeight);
			
			if (tabTypes.Length > visibleTabCount)
			{
				dest = new Rectangle((visibleTabCount - 1) * tabWidth + popWidth, 0, tabWidth, tabHeight);
				gs.DrawImage(tabBitmap, dest, src, GraphicsUnit.Pixel);
			}
			
			for (int i = 0; i < visibleTabCount; i++)
			{
				dest = new Rectangle(i * tabWidth, 0, tabWidth, tabHeight);
				gs.DrawImage(tabBitmap, dest, src, GraphicsUnit.Pixel);
			}
			
			if (tabTypes.Length > visibleTabCount)
			{
				// Stitch up the edge we've left here
				src = new Rectangle(5, 3, 2, 2);
				dest = new Rectangle(visibleTabCount * tabWidth - 2, 0, 2, 2);
				gs.DrawImage(tabBitmap, dest, src, GraphicsUnit.Pixel);
				
				src = new Rectangle(5, tabHeight - 5, 5, 5);
				dest = new Rectangle(visibleTabCount * tabWidth - 3, tabHeight - 5, 5, 5);
				gs.DrawImage(tabBitmap, dest, src, GraphicsUnit.Pixel);
			
				Pen p = Pens.Black;
			
				// Draw our little black popup arrow graphic
				bitmapSelected.SetPixel(visibleWidth - 8, 8, Color.Black);
				gs.DrawLine(p, visibleWidth - 9, 9, visibleWidth - 7, 9);
				gs.DrawLine(p, visibleWidth - 10, 10, visibleWidth - 6, 10);
				gs.DrawLine(p, visibleWidth - 11, 11, visibleWidth - 5, 11);
			}

			tabBitmap.Dispose();
			
			// Draw the Icon
			for (int i = 0; i < visibleTabCount; i++)
			{
				Bitmap b = Names.GetMainTabBitmap(tabTypes[i]);

				// Icons are centred in each tab, rounding the horizontal gap up and adding 1. A
				// 16-pixel icon sits at x = i * 29 + 8 and, if 16 high, at y = (21 - 16 - 1) / 2 =
				// 2; each icon goes into both bitmaps at the same spot.
				int y = (tabHeight - b.Height - 1) / 2;
				int x = (int)(i * tabWidth + Math.Ceiling((double)(tabWidth - b.Width) / 2) + 1);

				g.DrawImage(b, 
					new Rectangle(x, y, b.Width, b.Height), 
					0, 0, b.Width, b.Height, 
					GraphicsUnit.Pixel,
					App.ImageAttributes.Transparent);

				gs.DrawImage(b, 
					new Rectangle(x, y, b.Width, b.Height), 
					0, 0, b.Width, b.Height, 
					GraphicsUnit.Pixel, 
					App.ImageAttributes.Transparent);
			}

			g.Dispose();
			gs.Dispose();
		}
		#endregion
	}
}
