namespace Valsara.Advantage.Controls
{
    using System.Drawing;
    using ContentAlignment = Valsara.Advantage.Enums.ContentAlignment;

    public partial class CalcImageDisplay
    {
        /// <summary>
        /// Size of both display images; the constructor sizes the control from the display image.
        /// </summary>
        private const int displayWidth = 240;
        private const int displayHeight = 59;

        // the label last drawn on the fraction check box; null until it is first drawn
        private string fractionLabel;

        /// <summary>
        /// The areas of the display: the Y value on top, the X value with its units
        /// drop-down below it, and a row of stack button, FIS and DEC check boxes and
        /// Convert button at the bottom (the mini tabs sit right under the display).
        /// </summary>
        private void InitRegions()
        {
            yValueRectangle = new Rectangle(3, 1, 234, 15);
            xValueRectangle = new Rectangle(3, 16, 156, 28);
            remValueRectangle = new Rectangle(4, 17, 110, 14);
            uDropDownRectangle = new Rectangle(164, 20, 74, 20);
            uValueRectangle = new Rectangle(166, 21, 52, 18);
            stackRectangle = new Rectangle(2, 44, 36, 14);
            fisCheckRectangle = new Rectangle(42, 44, 64, 14);
            decCheckRectangle = new Rectangle(108, 44, 40, 14);
            convertButtonRectangle = new Rectangle(188, 44, 50, 14);
        }

        /// <summary>
        /// Builds the display image and the same image with every region pressed or checked.
        /// </summary>
        private void DrawGraphicsFromMainDisplay()
        {
            // The regions must be set before drawing, as every drawing step takes its position
            // from them.
            InitRegions();

            displayImage = DrawDisplayImage(false);
            pressedImage = DrawDisplayImage(true);

            // The fraction box isn't part of DrawDisplayImage. This call adds it, unchecked to the
            // display image and checked to the pressed image.
            UpdateCheckboxPartOfImage();
        }

        /// <summary>
        /// When pressed is true, every region is drawn in its pressed look; DrawDisplayBackground
        /// later copies only the held region from that image.
        /// </summary>
        private Bitmap DrawDisplayImage(bool pressed)
        {
            Bitmap bitmap = new Bitmap(displayWidth, displayHeight);
            Graphics g = Graphics.FromImage(bitmap);

            // the Y, X and REM value areas on white, the buttons on the bottom row
            g.FillRectangle(App.Brushes.TabBackground, 0, 0, displayWidth, displayHeight);
            // The gray frame is 44 pixels tall, ending where the bottom row of buttons starts at y
            // 44. The white fill insets it by one pixel, leaving 238 by 42.
            g.FillRectangle(App.Brushes.Gray159, 0, 0, displayWidth, 44);
            g.FillRectangle(App.Brushes.White, 1, 1, displayWidth - 2, 42);

            // units drop-down: the symbol area and the arrow right of it
            DrawFace(g, uDropDownRectangle, pressed ? App.Brushes.CaptionBlue : App.Brushes.DDBackground, App.Brushes.White);
            // uValueRectangle ends at x 218, so the divider sits at x 222 and the arrow is centred
            // in the 16 pixels up to the drop-down's right edge at 238.
            int arrowLeft = uValueRectangle.Right + 4;
            g.FillRectangle(App.Brushes.Gray159, arrowLeft, uDropDownRectangle.Top + 3, 1, uDropDownRectangle.Height - 6);
            Image arrow = pressed ? App.Images.ArrowDDWhite : App.Images.ArrowDDBlack;
            DrawImage(g, arrow, arrowLeft + (uDropDownRectangle.Right - arrowLeft - arrow.Width) / 2,
                uDropDownRectangle.Top + (uDropDownRectangle.Height - arrow.Height) / 2);

            DrawButton(g, stackRectangle, "Stack", pressed);
            DrawButton(g, convertButtonRectangle, "Convert", pressed);
            DrawCheck(g, decCheckRectangle, "DEC", pressed);

            g.Dispose();
            return bitmap;
        }

        private void DrawButton(Graphics g, Rectangle r, string text, bool pressed)
        {
            DrawFace(g, r, pressed ? App.Brushes.CaptionBlue : App.Brushes.White, App.Brushes.TabBackground);
            DrawText.DrawString(g, text, App.Fonts.Regular8, pressed ? App.Brushes.White : App.Brushes.Black, r, ContentAlignment.MiddleCenter, false, false);
        }

        private static void DrawFace(Graphics g, Rectangle r, SolidBrush face, SolidBrush background)
        {
            Bitmap button = App.DrawUtilities.GetButtonImage(r.Width, r.Height, face, background, false);
            g.DrawImage(button, r);
            button.Dispose();
        }

        // an option button with its label; an empty label leaves the box out
        private static void DrawCheck(Graphics g, Rectangle r, string text, bool check)
        {
            // The background is filled first so that a shorter or empty label leaves nothing of
            // the previous one.
            g.FillRectangle(App.Brushes.TabBackground, r);
            if (text.Length == 0)
                return;

            Image option = check ? App.Images.OptionButtonPressed : App.Images.OptionButton;
            DrawImage(g, option, r.Left, r.Top + (r.Height - option.Height) / 2);
            Rectangle label = new Rectangle(r.Left + option.Width + 2, r.Top, r.Width - option.Width - 2, r.Height);
            DrawText.DrawString(g, text, App.Fonts.Regular8, App.Brushes.Black, label, ContentAlignment.MiddleLeft, false, false);
        }

        private static void DrawImage(Graphics g, Image image, int x, int y)
        {
            g.DrawImage(image, new Rectangle(x, y, image.Width, image.Height), 0, 0, image.Width, image.Height,
                GraphicsUnit.Pixel, App.ImageAttributes.Transparent);
        }

        /// <summary>
        /// Labels the fraction check box for the X value's unit, as the context menu
        /// names that option; bin, oct and hex values have none.
        /// </summary>
        public void UpdateCheckboxPartOfImage()
        {
            string label = "Fraction";
            // Lower-cased, so unlike GetInitDecimalDisplayForNewDV this matches any casing. Units
            // not listed keep "Fraction".
            switch (xDV.UnitDefinition.Symbol.ToLower())
            {
                case "bin":
                case "oct":
                case "hex":
                    label = "";
                    break;
                case "deg":
                    label = "D.M.S";
                    break;
                case "hr":
                    label = "H:M:S";
                    break;
                case "min":
                    label = "M:S";
                    break;
                case "s":
                    label = "S";
                    break;
                case "ft":
                    label = "F I F";
                    break;
                case "in":
                    label = "I F";
                    break;
            }

            // Called on every paint by DrawUnit and DrawX, so both images are redrawn only when
            // the label changes. fractionLabel starts null, so the first call always draws.
            if (label == fractionLabel)
                return;
            fractionLabel = label;

            Graphics g = Graphics.FromImage(displayImage);
            DrawCheck(g, fisCheckRectangle, label, false);
            g.Dispose();
            g = Graphics.FromImage(pressedImage);
            DrawCheck(g, fisCheckRectangle, label, true);
            g.Dispose();

            // Only the box area has changed.
            Invalidate(fisCheckRectangle);
        }
    }
}
