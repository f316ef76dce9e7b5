/*
 * Shows a borderless, topmost, owner-drawn menu of image-and-text rows, each 20 pixels high.
 * Callers add items, call Init to size the menu and show it, then read Canceled and SelectedIndex
 * after it closes. A mouse-up on a row records that row and closes the menu. A press on another
 * window of the program, a loss of activation, or a mouse-up outside the rows closes it with
 * Canceled still true. The form registers itself as an application message filter when constructed
 * and removes the filter when it closes.
 */
namespace Valsara.Advantage.Forms {
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;

    public class frmPopupMenu : System.Windows.Forms.Form, IMessageFilter {

        private const int itemHeight = 20;

        private ArrayList images = new ArrayList();
        private ArrayList texts = new ArrayList();
        private int imageWidth;
        private int hotIndex = -1;
        private int selectedIndex = -1;
        /// <summary>
        /// Starts true, so every close path except choosing a row reports a cancel.
        /// </summary>
        private bool canceled = true;

        public frmPopupMenu() {
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Color.White;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            Application.AddMessageFilter(this);
        }

        public bool Canceled {
            get { return canceled; }
        }

        public int SelectedIndex {
            get { return selectedIndex; }
        }

        public void AddMenuItem(Bitmap image, string text) {
            images.Add(image);
            texts.Add(text);
        }

        /// <summary>
        /// Call Init after all AddMenuItem calls: the height is the item count times 20 plus 2 for
        /// the border, so 3 items give 62.
        /// </summary>
        public void Init(int imageWidth, int textWidth) {
            this.imageWidth = imageWidth;
            ClientSize = new Size(imageWidth + textWidth, images.Count * itemHeight + 2);
        }

        protected override void OnPaint(PaintEventArgs e) {
            e.Graphics.DrawRectangle(Pens.Black, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            for (int i = 0; i < images.Count; i++) {
                // The 1 skips the black border line, so row i starts at y = 1 + 20i.
                int top = 1 + i * itemHeight;
                if (i == hotIndex) {
                    e.Graphics.FillRectangle(App.Brushes.SelectedItemBackground, 1, top, ClientSize.Width - 2, itemHeight);
                }
                Bitmap b = (Bitmap)images[i];
                e.Graphics.DrawImage(b,
                    new Rectangle((imageWidth - b.Width) / 2, top + (itemHeight - b.Height) / 2, b.Width, b.Height),
                    0, 0, b.Width, b.Height,
                    GraphicsUnit.Pixel,
                    App.ImageAttributes.Transparent);
                e.Graphics.DrawString((string)texts[i], App.Fonts.Regular8, App.Brushes.Black, imageWidth, top + 3);
            }
            base.OnPaint(e);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            // Maps the mouse Y to a row; for example, Y = 45 gives 44 / 20 = 2. Nothing checks the
            // range here, and an index past the last row simply highlights nothing in OnPaint.
            int index = (e.Y - 1) / itemHeight;
            if (index != hotIndex) {
                hotIndex = index;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            int index = (e.Y - 1) / itemHeight;
            // A mouse-up below the last row leaves the menu cancelled but still closes it.
            if (index >= 0 && index < images.Count) {
                App.KeyClick();
                selectedIndex = index;
                canceled = false;
            }
            Close();
        }

        // a mouse button pressed on any other window of the program closes the menu
        public bool PreFilterMessage(ref Message m) {
            // Returning false lets every message go on to its target, so the filter only watches.
            // Comparing HWnd with Handle keeps presses on the menu itself from closing it.
            if ((m.Msg == 0x201 || m.Msg == 0x204 || m.Msg == 0xA1 || m.Msg == 0xA4) && m.HWnd != Handle) {
                Close();
            }
            return false;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            // Removing the filter here pairs with the registration in the constructor; without it,
            // the closed form would keep receiving the whole application's messages.
            Application.RemoveMessageFilter(this);
            base.OnClosing(e);
        }

        protected override void OnDeactivate(EventArgs e) {
            base.OnDeactivate(e);
            // Losing activation, for example by switching to another program, closes the menu as
            // cancelled.
            Close();
        }
    }
}
