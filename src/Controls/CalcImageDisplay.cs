/*
 * Paints a calculator readout from a background image and draws the unit symbol, the
 * fraction/decimal check boxes, the Y value, the X value and the X remainder on top of it. When a
 * region is being pressed, that region's rectangle is copied from a second "pressed" image
 * instead. Mouse down hit-tests the point against fixed region rectangles, records the region and
 * raises CalcDisplayPressed. Mouse up raises CalcDisplayClicked only if the release lands in the
 * same region, then clears the pressed state. A context menu acts on the X or Y value picked by
 * the last clicked region: copy, paste, clear, convert through ConvertValue, and decimal or
 * fraction display.
 */
namespace Valsara.Advantage.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Valsara.Advantage.Enums;

    /// <summary>
    /// Event data for CalcDisplayPressed and CalcDisplayClicked: the region that was hit and the
    /// rectangle that GetRegionRectangle gives for it.
    /// </summary>
    public class CalcImageDisplayEventArgs : EventArgs 
    {
        private Valsara.Advantage.Enums.CalcImageDisplayRegions region;
        private System.Drawing.Rectangle regionRectangle;

        public CalcImageDisplayEventArgs(Valsara.Advantage.Enums.CalcImageDisplayRegions r, System.Drawing.Rectangle rRect)
        {
       		region = r;
            regionRectangle = rRect;
		}

        public Valsara.Advantage.Enums.CalcImageDisplayRegions Region
        {
            get { return region; }
            set { region = value; }
        }
        public System.Drawing.Rectangle RegionRectangle
        {
            get { return regionRectangle; }
            set { regionRectangle = value; }
        }
    }

    public partial class CalcImageDisplay : System.Windows.Forms.Panel
    {
        /// <summary>
        /// Raised by the Convert menu item with the chosen DimensionalValue as sender, not this
        /// control; dvSelected is assigned just before.
        /// </summary>
        public event System.EventHandler ConvertValue;

        /// <summary>
        /// Set by menu_Popup so that ForceRedraw owes one repaint without pressed artwork;
        /// ForceRedraw clears it once it has done that repaint.
        /// </summary>
        private bool popupWasDisplayed = false;
        /// <summary>
        /// The value the Convert menu item last acted on, public so ConvertValue handlers can read
        /// it.
        /// </summary>
        public  DimensionalValue dvSelected;
        /// <summary>
        /// Region under the pointer between mouse down and mouse up; None means nothing is pressed,
        /// and the whole normal image is painted.
        /// </summary>
        private Valsara.Advantage.Enums.CalcImageDisplayRegions lastRegionPressed = Valsara.Advantage.Enums.CalcImageDisplayRegions.None;
        /// <summary>
        /// Survives mouse up so the context menu knows which value to target; only OnMouseDown and
        /// menu_Popup change it.
        /// </summary>
        private Valsara.Advantage.Enums.CalcImageDisplayRegions lastRegionClicked = Valsara.Advantage.Enums.CalcImageDisplayRegions.None;
        /// <summary>
        /// Region rectangles in control pixels; drawing copies the same rectangle from displayImage
        /// or pressedImage, so both images must share this layout.
        /// </summary>
        private Rectangle yValueRectangle;
        private Rectangle xValueRectangle;
        private Rectangle remValueRectangle;
        private Rectangle uDropDownRectangle;
        private Rectangle uValueRectangle;
        private Rectangle convertButtonRectangle;
        private Rectangle stackRectangle;
        private Rectangle fisCheckRectangle;
        private Rectangle decCheckRectangle;

        /// <summary>
        /// Rectangle of lastRegionPressed, used to copy just that part of pressedImage and to
        /// repaint it on release.
        /// </summary>
        private Rectangle lastRegionRectangle;

        private DimensionalValue xDV;
        private DimensionalValue yDV;
        
        /// <summary>
        /// displayImage is the normal look and pressedImage the pressed look of the same layout;
        /// both are disposed in Dispose.
        /// </summary>
        private Image displayImage;
        private Image pressedImage;
        private SolidBrush displayBrush;
        private SolidBrush displayBrushEditable;

        /// <summary>
        /// InitDisplay runs before Parent is set. Size comes from displayImage when present, for
        /// example a 240x80 image gives bounds (0,0,240,80); otherwise the control takes the
        /// parent's width and is 60 pixels high.
        /// </summary>
        public CalcImageDisplay(Control parent)
        {
            InitDisplay();

            this.Parent = parent;
            if (displayImage == null)
            {
                this.Bounds = new Rectangle(0,0, parent.Width, 60);
            }
            else
            {
                this.Bounds = new Rectangle(0, 0, displayImage.Width, displayImage.Height);
            }
            // create a menu for copy, convert and paste
            InitContextMenu();
       }

        /// <summary>
        /// Creates an empty X value so that drawing and SelectedUnit have something to use; Y stays
        /// null, and DrawY skips it until YValue is set.
        /// </summary>
        private void InitDisplay()
        {
            displayBrush = App.Brushes.Black;
            displayBrushEditable = App.Brushes.Blue;

            xDV = new DimensionalValue();

            DrawGraphicsFromMainDisplay();

            InitRegions();
        }

        public event CalcImageDisplayEventHandler CalcDisplayPressed;

        public event CalcImageDisplayEventHandler CalcDisplayClicked;

        /// <summary>
        /// Repaints only the rectangle of the given region, and None repaints the whole control;
        /// any value without a case invalidates nothing.
        /// </summary>
        public void InvalidateRegion(CalcImageDisplayRegions region)
        {
            switch (region)
            {
                case CalcImageDisplayRegions.None:
                    this.Invalidate();
                    break;
                case CalcImageDisplayRegions.FIS:
                    this.Invalidate(fisCheckRectangle);
                    break;
                case CalcImageDisplayRegions.DEC:
                    this.Invalidate(decCheckRectangle);
                    break;
                case CalcImageDisplayRegions.YValue:
                    this.Invalidate(yValueRectangle);
                    break;
                case CalcImageDisplayRegions.XValue:
                    this.Invalidate(xValueRectangle);
                    break;
                case CalcImageDisplayRegions.Stack:
                    this.Invalidate(stackRectangle);
                    break;
                case CalcImageDisplayRegions.UnitType:
                    this.Invalidate(uDropDownRectangle);
                    break;
                case CalcImageDisplayRegions.ConvertUnits:
                    this.Invalidate(convertButtonRectangle);
                    break;
                default:
                    break;
            }
        }

        private void DrawDisplayBackground(Graphics graphics)
        {
            // While a region is pressed, only its rectangle is copied from pressedImage, at the
            // same source and target position; the rest of the surface is left as already painted.
            if (lastRegionPressed == CalcImageDisplayRegions.None)
                graphics.DrawImage(displayImage, 0, 0);
            else
                graphics.DrawImage(pressedImage, lastRegionRectangle, lastRegionRectangle, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Each paint also stores xDV's unit in App.lastUnit. The symbol is right-aligned in
        /// uValueRectangle, blue if the value is editable and black otherwise.
        /// </summary>
        private void DrawUnit(Graphics graphics)
        {
            UpdateCheckboxPartOfImage();

            if (xDV != null)
            {
                App.lastUnit = xDV.UnitDefinition;
                string sUnit = xDV.UnitDefinition.Symbol;
                if (xDV.Editable)  // it's an editable value
                {
                    DrawText.DrawString(graphics, sUnit, App.Fonts.Bold9, displayBrushEditable, uValueRectangle, Valsara.Advantage.Enums.ContentAlignment.MiddleRight, false, false);
                }
                else            // not editable, draw in black
                {
                    DrawText.DrawString(graphics, sUnit, App.Fonts.Bold9, displayBrush, uValueRectangle, Valsara.Advantage.Enums.ContentAlignment.MiddleRight, false, false);
                }
            }
        }

        /// <summary>
        /// X is drawn in black. The remainder is drawn in red with a "REM: " prefix, and only when
        /// a remainder exists and fraction display is on.
        /// </summary>
        private void DrawX(Graphics graphics)
        {
            UpdateCheckboxPartOfImage();

            if (xDV != null)
            {
                DrawValue.RenderDimensionalValue(xDV, xValueRectangle, graphics, false, false, true, App.Fonts.XNormal, App.Brushes.Black);
            }

            if (xDV.Remainder != null && !xDV.DisplayAsDecimal)
            {
                DrawValue.RenderDimensionalValue("REM: ", xDV.Remainder, remValueRectangle, graphics, false, true, false, App.Fonts.YNormal, App.Brushes.Red);
            }
        }

        private void DrawY(Graphics graphics)
        {
            if (yDV != null)
            {
                DrawValue.RenderDimensionalValue(yDV, yValueRectangle, graphics, true, false, false, App.Fonts.YNormal, App.Brushes.Black);
            }
        }

        /// <summary>
        /// The checked box comes from pressedImage and the other from displayImage, and
        /// DisplayAsDecimal picks which one is checked. Because this runs after the background, a
        /// pressed FIS or DEC box shows the real state, not the press; the pressed case only
        /// changes which box is drawn first.
        /// </summary>
        private void DrawChecks(Graphics graphics)
        {
            if (lastRegionPressed == CalcImageDisplayRegions.FIS || lastRegionPressed == CalcImageDisplayRegions.DEC)  // draw 'off' state first then on
                if (xDV.DisplayAsDecimal)  // draw fis off first
                {
                    graphics.DrawImage(displayImage, fisCheckRectangle, fisCheckRectangle, GraphicsUnit.Pixel);
                    graphics.DrawImage(pressedImage, decCheckRectangle, decCheckRectangle, GraphicsUnit.Pixel);
                }
                else	// draw decimal off first
                {
                    graphics.DrawImage(displayImage, decCheckRectangle, decCheckRectangle, GraphicsUnit.Pixel);
                    graphics.DrawImage(pressedImage, fisCheckRectangle, fisCheckRectangle, GraphicsUnit.Pixel);
                }
            else	// draw normally
                if (xDV.DisplayAsDecimal)
                {
                    graphics.DrawImage(pressedImage, decCheckRectangle, decCheckRectangle, GraphicsUnit.Pixel);
                    graphics.DrawImage(displayImage, fisCheckRectangle, fisCheckRectangle, GraphicsUnit.Pixel);
                }
                else
                {
                    graphics.DrawImage(pressedImage, fisCheckRectangle, fisCheckRectangle, GraphicsUnit.Pixel);
                    graphics.DrawImage(displayImage, decCheckRectangle, decCheckRectangle, GraphicsUnit.Pixel);
                }
        }

        /// <summary>
        /// The order matters: background first, then the unit, then the check boxes over their
        /// areas, then Y, and X last, so the X text and remainder sit on top.
        /// </summary>
        private void DrawDisplay(Graphics graphics)
        {
            DrawDisplayBackground(graphics);
            DrawUnit(graphics);
            DrawChecks(graphics);
            DrawY(graphics);
            DrawX(graphics);
        }

        /// <summary>
        /// Tests rectangles in a fixed priority, and the first match wins, so any overlap goes to
        /// the earlier one. A point outside every rectangle gives None; the unit-symbol and
        /// remainder rectangles are never hit-tested.
        /// </summary>
        private Valsara.Advantage.Enums.CalcImageDisplayRegions GetRegion(int x, int y)
        {
            Valsara.Advantage.Enums.CalcImageDisplayRegions region = Valsara.Advantage.Enums.CalcImageDisplayRegions.None;

            if (uDropDownRectangle.Contains(x, y))
                region = Valsara.Advantage.Enums.CalcImageDisplayRegions.UnitType;
            else if (convertButtonRectangle.Contains(x, y))
                region = Valsara.Advantage.Enums.CalcImageDisplayRegions.ConvertUnits;
            else if (fisCheckRectangle.Contains(x, y))
                region = Valsara.Advantage.Enums.CalcImageDisplayRegions.FIS;
            else if (decCheckRectangle.Contains(x, y))
                region = Valsara.Advantage.Enums.CalcImageDisplayRegions.DEC;
            else if (stackRectangle.Contains(x, y))
                region = Valsara.Advantage.Enums.CalcImageDisplayRegions.Stack;
            else if (xValueRectangle.Contains(x, y))
                region = Valsara.Advantage.Enums.CalcImageDisplayRegions.XValue;
            else if (yValueRectangle.Contains(x, y))
                region = Valsara.Advantage.Enums.CalcImageDisplayRegions.YValue;

            return region;
        }

        /// <summary>
        /// Reverse of GetRegion; None or any unlisted region falls back to this.Bounds, the
        /// control's bounds within its parent.
        /// </summary>
        private Rectangle GetRegionRectangle(Valsara.Advantage.Enums.CalcImageDisplayRegions r)
        {
            Rectangle region;

            switch (r)
            {
                case Valsara.Advantage.Enums.CalcImageDisplayRegions.FIS:
                    region = fisCheckRectangle;
                    break;
                case Valsara.Advantage.Enums.CalcImageDisplayRegions.DEC:
                    region = decCheckRectangle;
                    break;
                case Valsara.Advantage.Enums.CalcImageDisplayRegions.YValue:
                    region = yValueRectangle;
                    break;
                case Valsara.Advantage.Enums.CalcImageDisplayRegions.XValue:
                    region = xValueRectangle;
                    break;
                case Valsara.Advantage.Enums.CalcImageDisplayRegions.Stack:
                    region = stackRectangle;
                    break;
                case Valsara.Advantage.Enums.CalcImageDisplayRegions.UnitType:
                    region = uDropDownRectangle;
                    break;
                case Valsara.Advantage.Enums.CalcImageDisplayRegions.ConvertUnits:
                    region = convertButtonRectangle;
                    break;
                default:
                    region = this.Bounds;
                    break;
            }
            return region;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawDisplay(e.Graphics);

            base.OnPaint (e);
        }

        /// <summary>
        /// ForceRedraw first clears pressed artwork left from a context-menu popup. The control
        /// finds itself in its parent's Controls and takes focus if needed; a press is recorded
        /// only when it ends up focused.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            ForceRedraw();

            int index = Parent.Controls.IndexOf(this);
            bool ok = Parent.Controls[index].Focused;
            if (ok == false)
                ok = this.Focus();
            if (Parent.Controls[index].Focused)
            {
                lastRegionPressed = GetRegion(e.X, e.Y);
                lastRegionClicked = lastRegionPressed;
                // A press on an empty area leaves lastRegionClicked at None, which menu_Popup
                // later treats as X.
                if (lastRegionPressed != CalcImageDisplayRegions.None)
                {
                    lastRegionRectangle = GetRegionRectangle(lastRegionPressed);
                    CalcImageDisplayEventArgs args = new CalcImageDisplayEventArgs(lastRegionPressed, lastRegionRectangle);
                    OnDisplayPressed(args);
                }
            }
            base.OnMouseDown (e);
        }

        /// <summary>
        /// A click needs press and release in the same region. For example, a press on FIS released
        /// over DEC raises no click, but it still clears the pressed state and repaints the FIS
        /// rectangle.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            int index = Parent.Controls.IndexOf(this);
            if (Parent.Controls[index].Focused &&
                lastRegionPressed != CalcImageDisplayRegions.None)
            {
                if (lastRegionPressed == GetRegion(e.X, e.Y))
                {
                    CalcImageDisplayEventArgs args = new CalcImageDisplayEventArgs(lastRegionPressed, lastRegionRectangle);
                    OnDisplayClicked(args);
                }
                lastRegionPressed = CalcImageDisplayRegions.None;
                Invalidate(lastRegionRectangle);
            }
            base.OnMouseUp (e);
        }

        /// <summary>
        /// Raises CalcDisplayPressed with this control as sender, if any handler is attached.
        /// </summary>
        protected virtual void OnDisplayPressed(CalcImageDisplayEventArgs e)
		{
			if (CalcDisplayPressed != null)
			{
				CalcDisplayPressed(this, e);
			}
		}
        /// <summary>
        /// Raises CalcDisplayClicked with this control as sender, if any handler is attached.
        /// </summary>
        protected virtual void OnDisplayClicked(CalcImageDisplayEventArgs e)
		{
			if (CalcDisplayClicked != null)
			{
				CalcDisplayClicked(this, e);
			}
		}

        /// <summary>
        /// The getter reads the quantity from xDV's unit. The setter moves xDV to the default unit
        /// that App.Settings gives for that quantity, then repaints.
        /// </summary>
        public QuantityType SelectedQuantity
        {
            get { return this.xDV.UnitDefinition.QuantityType; }
            set
            {  
                this.xDV.SetUnitsForCurrentValue(App.Settings.GetDefaultUnit(value));
                this.Invalidate();
           }
        }

        public UnitDefinition SelectedUnit
        {
            get { return this.xDV.UnitDefinition; }
            set
            {  
                this.xDV.SetUnitsForCurrentValue(value);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Assigning either value repaints the whole control; a null Y is skipped when drawing.
        /// </summary>
        public DimensionalValue XValue
        {
            get { return xDV; }
            set {xDV = value; this.Invalidate();}
        }

        public DimensionalValue YValue
        {
            get { return yDV; }
            set { yDV = value; this.Invalidate(); }
        }

        /// <summary>
        /// The item order is part of the contract: menu_Click casts each item's Index to
        /// MainDisplayDVContextMenuItem, so positions 0 Copy, 1 Paste, 3 Clear, 5 Convert, 7
        /// Decimal and 8 Fraction must match that enum. The separators at 2, 4 and 6 have no
        /// handler.
        /// </summary>
        private void InitContextMenu()
        {
            ContextMenu menu = new ContextMenu();
            menu.Popup += new EventHandler(menu_Popup);
            MenuItem menuItem = new MenuItem();
            menuItem.Text = "Copy";
            menuItem.Click += new EventHandler(menu_Click);
            menu.MenuItems.Add(menuItem);
            menuItem = new MenuItem();
            menuItem.Text = "Paste";
            menuItem.Click += new EventHandler(menu_Click);
            menu.MenuItems.Add(menuItem);
            menuItem = new MenuItem();
            menuItem.Text = "-";
            menu.MenuItems.Add(menuItem);
            menuItem = new MenuItem();
            menuItem.Text = "Clear";
            menuItem.Click += new EventHandler(menu_Click);
            menu.MenuItems.Add(menuItem);
            menuItem = new MenuItem();
            menuItem.Text = "-";
            menu.MenuItems.Add(menuItem);
            menuItem = new MenuItem();
            menuItem.Text = "Convert";
            menuItem.Click += new EventHandler(menu_Click);
            menu.MenuItems.Add(menuItem);
            menuItem = new MenuItem();
            menuItem.Text = "-";
            menu.MenuItems.Add(menuItem);
            menuItem = new MenuItem();
            menuItem.Text = "Decimal";
            menuItem.Click += new EventHandler(menu_Click);
            menu.MenuItems.Add(menuItem);
            menuItem = new MenuItem();
            menuItem.Text = "Fraction";
            menuItem.Click += new EventHandler(menu_Click);
            menu.MenuItems.Add(menuItem);
            ContextMenu = menu;
        }

        private void menu_Popup(object sender, EventArgs e)
        {
            // get the value for the last clicked region
            if (lastRegionClicked == CalcImageDisplayRegions.None)
                lastRegionClicked = CalcImageDisplayRegions.XValue;
            // Regions other than X or Y leave dv null, and that null is passed to UpdateMenu.
            DimensionalValue dv = null;
            if (lastRegionClicked == CalcImageDisplayRegions.YValue)
                dv = yDV;
            else if (lastRegionClicked == CalcImageDisplayRegions.XValue)
                dv = xDV;
            // sets up the menu properly for give DV
            App.ContextMenuUtilities.UpdateMenu(this.ContextMenu, dv);

            // Set so that ForceRedraw repaints now without pressed artwork; ForceRedraw clears the
            // flag, so it is set again to force one more plain repaint at the next mouse down.
            popupWasDisplayed = true;
            ForceRedraw();
            popupWasDisplayed = true;
        }

        /// <summary>
        /// Clears lastRegionPressed for one synchronous Invalidate plus Refresh, so the normal
        /// image is painted, then restores it so mouse-up logic still sees the press. Does nothing
        /// unless popupWasDisplayed is set.
        /// </summary>
        private void ForceRedraw()
        {
            if (popupWasDisplayed)
            {
                Valsara.Advantage.Enums.CalcImageDisplayRegions oldRegionPressed = lastRegionPressed;
                lastRegionPressed = CalcImageDisplayRegions.None;
                Invalidate();
                Refresh();
                lastRegionPressed = oldRegionPressed;
                popupWasDisplayed = false;
            }
        }

        /// <summary>
        /// The target value comes from lastRegionClicked. For any other region no item acts, but
        /// the control is still refreshed.
        /// </summary>
        private void menu_Click(object sender, EventArgs e)
        {
			// get the value for the last clicked region
            DimensionalValue dv = null;
            if (lastRegionClicked == CalcImageDisplayRegions.YValue)
                dv = yDV;
            else if (lastRegionClicked == CalcImageDisplayRegions.XValue)
                dv = xDV;

            MenuItem miMenuItem = (MenuItem) sender;

            if (dv != null)
            {
            switch ((MainDisplayDVContextMenuItem) miMenuItem.Index)
            {
                case MainDisplayDVContextMenuItem.Copy:
                    // get dimensional value to copy
                    DataObject doCopy = new DataObject();
                    // Puts the display text in the clipboard as plain and Unicode text for other
                    // programs, and the whole serializable value under a custom format that Paste
                    // reads back.
                    SerializableDimensionalValue sdv = dv.GetSerializableDimensionalValue();
                    doCopy.SetData(DataFormats.Text, sdv.currentDisplay);
                    doCopy.SetData(DataFormats.UnicodeText, sdv.currentDisplay);
                    doCopy.SetData("SerializableDimensionalValue", sdv);
                    Clipboard.SetDataObject(doCopy);
                    break;
                case MainDisplayDVContextMenuItem.Paste:
                    // get dimensional value to paste
                    try
                    {
                        // Only the custom format is pasted, and plain text on the clipboard is
                        // ignored; any exception is shown in a message box titled App.Title.
                        IDataObject idocopy = Clipboard.GetDataObject();
                        if (idocopy.GetDataPresent("SerializableDimensionalValue"))
                        {
                            SerializableDimensionalValue sdvresult = (SerializableDimensionalValue)idocopy.GetData("SerializableDimensionalValue");
                            dv.CopyValues(sdvresult);
                        }
                    }
                    catch (Exception ex2)
                    {
                        MessageBox.Show(ex2.Message, App.Title);
                    }
                    break;
                case MainDisplayDVContextMenuItem.Clear:
                    // clear dimensional value
                    dv.ResetValue(true);
                    break;
                case MainDisplayDVContextMenuItem.Convert:
                    // invoke convert
                    dvSelected = dv;
                    if (null != ConvertValue)
                        ConvertValue(dv, e);
                    break;
				case MainDisplayDVContextMenuItem.Decimal:
					dv.DisplayAsDecimal = true;
					break;
				case MainDisplayDVContextMenuItem.Fraction:
					dv.DisplayAsDecimal = false;
					break;
                default:
                    break;
            }
            }
        // Repaints synchronously after every item, including when no value was targeted.
        this.Refresh();
        }

        /// <summary>
        /// Both images are disposed whether disposing is true or false, before the base class
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (displayImage != null)
                displayImage.Dispose();
            if (pressedImage != null)
                pressedImage.Dispose();
            base.Dispose (disposing);
        }
    }
}
