/*
 * Shows a list of DimensionalValue items as owner-drawn rows. Each row can start with a
 * right-aligned number label that counts from the top or, in stack mode, ends in Y: and X:. A
 * mouse press first selects the row under the pointer. A context menu, whose entries are
 * identified by position, then copies, pastes, clears, recalls, converts or switches the selected
 * value between decimal and fraction display. Some actions change the item directly and others
 * only raise an event for the host, as chosen by the boolean flags, and each flag setter repaints
 * the list.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Valsara.Advantage.Enums;

namespace Valsara.Advantage.Controls
{
	public class DimensionalValueListBox : ListBox
	{
		#region Events

		/// <summary>
		/// Raised by the Paste entry instead of reading the clipboard when AllowAutoPaste is false.
		/// </summary>
		public event System.EventHandler PasteValue;
		/// <summary>
		/// Raised by Recall Units when the selected value has no unit definition or when no row is
		/// selected.
		/// </summary>
		public event System.EventHandler RecallUnits;
		/// <summary>
		/// Raised by Convert with the selected DimensionalValue as sender, not the list box.
		/// </summary>
		public event System.EventHandler ConvertValue;
		/// <summary>
		/// Raised after the Clear entry has removed or reset the selected value; ClearSelectedItem
		/// does not raise it.
		/// </summary>
		public event System.EventHandler ClearValue;
		/// <summary>
		/// Raised after Clear All, whether or not a row is selected.
		/// </summary>
		public event System.EventHandler ClearAllValues;
		/// <summary>
		/// Raised at the end of every OnDrawItem call with the DrawItemEventArgs as argument, so
		/// handlers run once per painted row.
		/// </summary>
		public event EventHandler ScrollChanged;

		#endregion

		#region Fields

		private bool numberedList = true;
		private bool numberAsStack = false;

		private bool allowPastes = true;
		private bool allowAutoPaste = true;
		private bool showRecallUnits = true;
		private bool showRecallMenu = true;
		/// <summary>
		/// When true, clearing removes items from the list; when false, items stay as read-only
		/// rows with their value reset and no unit definition.
		/// </summary>
		private bool removeOnClear = true;
		
		#endregion

		public DimensionalValueListBox() : base()
		{
			// Rows are painted in OnDrawItem, and OnMouseDown's hit test assumes every row is
			// ItemHeight pixels tall.
			DrawMode = DrawMode.OwnerDrawVariable;

			BorderStyle = System.Windows.Forms.BorderStyle.None;

			// Also the row height that OnMouseDown divides by to find the clicked row.
			ItemHeight = 18;

			Font = App.Fonts.Regular9;
			
			// Builds the menu whose entry positions menu_Click depends on.
			InitContextMenu();
		}
		
		#region Properties

		public bool RemoveOnClear
		{
			get
			{
				return removeOnClear;
			}
			set
			{
				removeOnClear = value;

				Invalidate();
			}
		}

		public bool ShowRecallMenu
		{
			get
			{
				return showRecallMenu;
			}
			set
			{
				showRecallMenu = value;

				Invalidate();
			}
		}

		public bool AllowAutoPaste
		{
			get
			{
				return allowAutoPaste;
			}
			set
			{
				allowAutoPaste = value;

				Invalidate();
			}
		}

		public bool AllowPastes
		{
			get
			{
				return allowPastes;
			}
			set
			{
				allowPastes = value;

				Invalidate();
			}
		}

		public bool NumberedList
		{
			get
			{
				return numberedList;
			}
			set
			{
				numberedList = value;

				Invalidate();
			}
		}

		public bool NumberAsStack
		{
			get
			{
				return numberAsStack;
			}
			set
			{
				numberAsStack = value;

				Invalidate();
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Follows the same rule as the Clear menu entry: it removes the row or resets it in place
		/// according to RemoveOnClear, but raises no ClearValue event.
		/// </summary>
		public void ClearSelectedItem()
		{
			DimensionalValue dv = (DimensionalValue)SelectedItem;

			if (removeOnClear)
			{
				Items.Remove(dv);
			}
			else
			{
				dv.ResetValue(true);
				dv.Editable = false;
				dv.UnitDefinition = null;
			}
			
			Refresh();
		}

		/// <summary>
		/// Asks every item to rebuild its formatted display string; no Invalidate or Refresh is
		/// called here.
		/// </summary>
		public void UpdateFormats()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				DimensionalValue dv = (DimensionalValue)Items[i];
				dv.UpdateCurrentValueFormattedString();
			}
		}

		#endregion

		#region Overridden Methods
		
		/// <summary>
		/// Selects the row under the pointer before base handling, so a right click sets
		/// SelectedItem before the context menu acts on it. The row is TopIndex plus the pointer's
		/// Y divided by ItemHeight: with TopIndex 4 and Y 40, 4 + 40 / 18 = 6. Presses below the
		/// last row, or on an empty list, skip the base handler entirely.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (Items.Count > 0)
			{
				int index = TopIndex + e.Y / ItemHeight;				

				if (index > -1 && index < Items.Count)
				{
					SelectedIndex = index;
					base.OnMouseDown(e);
				}
			}
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			// A negative index paints nothing here; only the base handler and ScrollChanged run.
			if (e.Index > -1)
			{
				SolidBrush brush;

				// The highlight is drawn only when the row is both SelectedIndex and in the
				// Selected drawing state; otherwise the row is filled with BackColor.
				if (e.Index != SelectedIndex || (e.State & DrawItemState.Selected) != DrawItemState.Selected)
				{
					brush = new SolidBrush(BackColor);
					e.Graphics.FillRectangle(brush, e.Bounds);
					brush.Dispose();
				}
				else
				{
					e.Graphics.FillRectangle(App.Brushes.SelectedItemBackground, e.Bounds);
				}
				
				int left = 0;
				string listItemValue;
				
				if (numberedList)
				{
					// Stack mode labels the last item X: and the one before it Y:, and earlier
					// items count down to 1. With 5 items, indexes 0 to 4 read 3:, 2:, 1:, Y:, X:.
					if (numberAsStack)
					{
						if (e.Index == Items.Count - 1)
						{
							listItemValue = "X:";
						}
						else if (e.Index == Items.Count - 2)
						{
							listItemValue = "Y:";
						}
						else
						{
							listItemValue = (Items.Count - 2 - e.Index) + ":";
						}
					}
					else
					{
						// Plain numbering is one-based.
						listItemValue = (e.Index + 1) + ":";
					}
					
					SizeF stringsize = e.Graphics.MeasureString(listItemValue, Font);
					
					// Labels are right-aligned to x 17, or to x 31 when there are more than 9
					// items and two digits may be needed, and are centred vertically in the row.
					if (Items.Count > 9)
					{
						left = (int)(e.Bounds.Left + 31 - stringsize.Width);
					}
					else
					{
						left = (int)(e.Bounds.Left + 17 - stringsize.Width);
					}

					e.Graphics.DrawString(
						listItemValue, 
						Font, 
						App.Brushes.ListNumbers, 
						left, 
						e.Bounds.Top + (e.Bounds.Height - stringsize.Height) / 2);
					
					// The value text starts 2 pixels past this column edge, at 21 or 35 from the
					// row's left.
					if (Items.Count > 9)
					{
						left = e.Bounds.Left + 33;
					}
					else
					{
						left = e.Bounds.Left + 19;
					}
				}

				DimensionalValue dv = (DimensionalValue)Items[e.Index];
								
				// Values that are not editable, including rows reset by a clear with RemoveOnClear
				// off, are drawn in their ReadOnlyForeColor.
				if (!dv.Editable)
				{
					brush = new SolidBrush(dv.ReadOnlyForeColor);
				}
				else
				{
					brush = new SolidBrush(ForeColor);
				}

				if (numberedList)
				{
					Rectangle r = new Rectangle(left + 2, e.Bounds.Y, e.Bounds.Width - left, e.Bounds.Height);
				
					DrawValue.RenderDimensionalValue(dv, r, e.Graphics, true, true, false, Font, brush);
				}
				else
				{
					// Without numbers the value starts at x 2 and uses the full row width.
					Rectangle r = new Rectangle(2, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
				
					DrawValue.RenderDimensionalValue(dv, r, e.Graphics, true, true, false, Font, brush);
				}

				brush.Dispose();
				
				// The focus rectangle follows SelectedIndex rather than the drawing state.
				if (e.Index == SelectedIndex)
				{
					e.DrawFocusRectangle();
				}
			}
			
			base.OnDrawItem(e);

			if (ScrollChanged != null)
			{
				ScrollChanged(this, e);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// menu_Click identifies the clicked entry by casting its Index to DVContextMenuItem.
		/// Adding, removing or reordering entries, separators included, therefore changes which
		/// action each entry runs.
		/// </summary>
		private void InitContextMenu()
		{
			ContextMenu menu = new ContextMenu();
			
			menu.Popup += new EventHandler(menu_Popup);

			MenuItem MenuItem;

			// Copy
			MenuItem = new MenuItem();
			MenuItem.Text = "Copy";
			MenuItem.Click += new EventHandler(menu_Click);
			menu.MenuItems.Add(MenuItem);
			
			// Paste
			MenuItem = new MenuItem();
			MenuItem.Text = "Paste";
			MenuItem.Click += new EventHandler(menu_Click);
			menu.MenuItems.Add(MenuItem);

			// menu separator
			MenuItem = new MenuItem();
			MenuItem.Text = "-";
			menu.MenuItems.Add(MenuItem);

			// Clear
			MenuItem = new MenuItem();
			MenuItem.Text = "Clear";
			MenuItem.Click += new EventHandler(menu_Click);
			menu.MenuItems.Add(MenuItem);

			// Clear All
			MenuItem = new MenuItem();
			MenuItem.Text = "Clear All";
			MenuItem.Click += new EventHandler(menu_Click);
			menu.MenuItems.Add(MenuItem);

			// menu separator
			MenuItem = new MenuItem();
			MenuItem.Text = "-";
			menu.MenuItems.Add(MenuItem);

			// Recall
			MenuItem = new MenuItem();
			MenuItem.Text = "Recall";
			MenuItem.Click += new EventHandler(menu_Click);
			menu.MenuItems.Add(MenuItem);

			// Recall Units
			MenuItem = new MenuItem();
			MenuItem.Text = "Recall Units";
			MenuItem.Click += new EventHandler(menu_Click);
			menu.MenuItems.Add(MenuItem);

			// menu separator
			MenuItem = new MenuItem();
			MenuItem.Text = "-";
			menu.MenuItems.Add(MenuItem);

			// Convert
			MenuItem = new MenuItem();
			MenuItem.Text = "Convert";
			MenuItem.Click += new EventHandler(menu_Click);
			menu.MenuItems.Add(MenuItem);

			// menu separator
			MenuItem = new MenuItem();
			MenuItem.Text = "-";
			menu.MenuItems.Add(MenuItem);

			// Decimal display
			MenuItem = new MenuItem();
			MenuItem.Text = "Decimal";
			MenuItem.Click += new EventHandler(menu_Click);
			menu.MenuItems.Add(MenuItem);
			
			// Fraction display
			MenuItem = new MenuItem();
			MenuItem.Text = "Fraction";
			MenuItem.Click += new EventHandler(menu_Click);
			menu.MenuItems.Add(MenuItem);

			ContextMenu = menu;
		}

		/// <summary>
		/// Enabling and visibility of entries are left to App.ContextMenuUtilities, given the
		/// selected value (null when no row is selected) and the current flags.
		/// </summary>
		private void menu_Popup(object sender, System.EventArgs e)
		{
			App.ContextMenuUtilities.UpdateMenu(this.ContextMenu, (DimensionalValue)SelectedItem, showRecallMenu, allowPastes, showRecallUnits);
		}

		private void menu_Click(object sender, System.EventArgs e)
		{
			// Null when no row is selected; in that case only Clear All and Recall Units act.
			DimensionalValue dv = (DimensionalValue)SelectedItem;
			
			MenuItem item = (MenuItem)sender;

			if (dv != null)
			{
				// right menu option, selected list box item
				switch ((DVContextMenuItem)item.Index)
				{
					case DVContextMenuItem.Copy:
					{
						// The clipboard gets the display text as both Text and UnicodeText, plus
						// the full SerializableDimensionalValue under a named format that the
						// Paste case reads back.
						DataObject oData = new DataObject();
						
						SerializableDimensionalValue sdv = dv.GetSerializableDimensionalValue();
						
						// WinForm controls and editboxes won't know what to do with all the crap we get back out of it when pasting.
						oData.SetData(DataFormats.Text, sdv.currentDisplay);
						
						// Some WinForm controls however will not accept any type of Text to paste unless the clipboard is Unicode text.
						oData.SetData(DataFormats.UnicodeText, sdv.currentDisplay);
						
						// Our own controls are of course smart enough to deserialize our object and paste the right values.
						oData.SetData("SerializableDimensionalValue", sdv);
				
						Clipboard.SetDataObject(oData);
					} 
						break;

					case DVContextMenuItem.Paste:
						// With auto paste on, only the named SerializableDimensionalValue format
						// is used: plain text on the clipboard is ignored, and any failure is
						// shown in a message box titled App.Title. With it off, the host handles
						// the paste through PasteValue.
						if (allowAutoPaste)
						{
							try
							{
								IDataObject localData = Clipboard.GetDataObject();
				
								if ( localData.GetDataPresent("SerializableDimensionalValue") )
								{
									SerializableDimensionalValue sdv = (SerializableDimensionalValue)localData.GetData("SerializableDimensionalValue");
									
									dv.CopyValues(sdv);
								}
							}
							catch (Exception exc)
							{
								MessageBox.Show(exc.Message, App.Title);
							}
						}
						else if (PasteValue != null)
						{
							PasteValue(this, e);
						}
						break;
					case DVContextMenuItem.Clear:
						// Same removal-or-reset rule as ClearSelectedItem, followed by the
						// ClearValue event.
						if (removeOnClear)
						{
							Items.Remove(dv);
						}
						else
						{
							dv.ResetValue(true);
							dv.Editable = false;
							dv.UnitDefinition = null;
						}
						
						Refresh();
						
						if (ClearValue != null)
						{
							ClearValue(this, e);
						}
						break;
					case DVContextMenuItem.ClearAll:
						// The list is repainted by the Refresh after the switch.
						if (removeOnClear)
						{
							Items.Clear();
						}
						else
						{
							foreach (DimensionalValue value in Items)
							{
								value.ResetValue(true);
								value.Editable = false;
								value.UnitDefinition = null;
							}
						}

						if (ClearAllValues != null)
						{
							ClearAllValues(this, e);
						}
						break;
					case DVContextMenuItem.Recall:
						App.RecallValue(dv);
						break;
					case DVContextMenuItem.RecallUnits:
						// Without a unit definition the host is asked through RecallUnits;
						// otherwise the units are recalled directly.
						if (dv.UnitDefinition == null)
						{
							if (RecallUnits != null)
							{
								RecallUnits(this, e);
							}
						}
						else
						{
							App.RecallUnits(dv);
						}
						break;
					case DVContextMenuItem.Convert:
						if (ConvertValue != null)
						{
							ConvertValue(dv, e);
						}
						break;
					case DVContextMenuItem.Decimal:
						// The Refresh at the end repaints the row in the new format.
						dv.DisplayAsDecimal = true;
						break;
					case DVContextMenuItem.Fraction:
						dv.DisplayAsDecimal = false;
						break;
				}
			}
			else
			{
				// right menu option, not selected list box item
				switch ((DVContextMenuItem)item.Index)
				{
					case DVContextMenuItem.ClearAll:
						if (removeOnClear)
						{
							Items.Clear();
						}
						else
						{
							foreach (DimensionalValue value in Items)
							{
								value.ResetValue(true);
								value.Editable = false;
								value.UnitDefinition = null;
							}
						}

						if (ClearAllValues != null)
						{
							ClearAllValues(this, e);
						}
						break;
					case DVContextMenuItem.RecallUnits:
						if (RecallUnits != null)
						{
							RecallUnits(this, e);
						}
						break;
				}
			}
					
			// Runs for every entry, whether or not anything changed.
			Refresh();
		}

		#endregion
	}
}
