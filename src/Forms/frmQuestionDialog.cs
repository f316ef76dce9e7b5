/*
 * Shows a question and one button per caption, sizing the dialog from measured text and placing
 * the buttons in a grid. ButtonIndex reports the clicked button, or cancelButtonIndex when the
 * dialog is closed any other way. The constructor measures the widest caption and the wrapped
 * question, picks column and row counts, creates the buttons and marks the default one. With
 * unitButtons, each caption is painted through DrawText instead of being set as the button text.
 */
namespace Valsara.Advantage.Forms {
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class frmQuestionDialog : System.Windows.Forms.Form {

        private string question;
        private string[] buttonText;
        private int questionHeight;
        private int buttonIndex;

        public frmQuestionDialog(string question, string caption, int defaultButtonIndex,
            int cancelButtonIndex, bool unitButtons, string[] buttonText) {

            this.question = question;
            this.buttonText = buttonText;
            // Presetting the cancel index means Escape or the title-bar close button return it
            // without extra handling.
            buttonIndex = cancelButtonIndex;

            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            BackColor = Color.White;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            Icon = App.Images.GetAppIcon();
            ShowInTaskbar = false;
            KeyPreview = true;

            // all buttons get the width of the widest text
            Graphics g = CreateGraphics();
            // Buttons are at least 40 pixels wide; each caption adds 16 pixels of padding to its
            // measured width.
            int buttonWidth = 40;
            foreach (string text in buttonText) {
                buttonWidth = Math.Max(buttonWidth, (int)g.MeasureString(text, App.Fonts.Bold8).Width + 16);
            }
            // The question wraps at 228 pixels, and 4 pixels are added below it.
            questionHeight = (int)g.MeasureString(question, App.Fonts.Regular9, 228).Height + 4;
            g.Dispose();

            // as many columns as fit in the width of the calculator, more when the rows would not fit on the screen
            int columns = Math.Max(1, Math.Min(buttonText.Length, 234 / (buttonWidth + 4)));
            int maxRows = Math.Max(1, (Screen.PrimaryScreen.WorkingArea.Height - questionHeight - 100) / 26);
            // Ceiling division raises the column count when the rows would not fit on screen; for
            // example, 30 captions with maxRows 8 need 4 columns even if only 2 fit the width.
            columns = Math.Max(columns, (buttonText.Length + maxRows - 1) / maxRows);
            int rows = (buttonText.Length + columns - 1) / columns;
            // Spare width is shared out, so 2 columns of 100 become buttons 234 / 2 - 4 = 113
            // wide.
            if (columns * (buttonWidth + 4) < 234) {
                buttonWidth = 234 / columns - 4;
            }
            // Six pixels are added for the side margins, 12 around the question, and 26 for each
            // row of 22-pixel buttons.
            ClientSize = new Size(columns * (buttonWidth + 4) + 6, questionHeight + 12 + rows * 26);

            for (int i = 0; i < buttonText.Length; i++) {
                Button button = new Button();
                button.Bounds = new Rectangle(5 + (i % columns) * (buttonWidth + 4), questionHeight + 8 + (i / columns) * 26, buttonWidth, 22);
                button.Font = App.Fonts.Bold8;
                button.BackColor = SystemColors.Control;
                // Tag holds the caption index that both button_Click and unitButton_Paint read
                // back.
                button.Tag = i;
                if (unitButtons) {
                    button.Paint += new PaintEventHandler(this.unitButton_Paint);
                } else {
                    button.Text = buttonText[i];
                }
                button.Click += new EventHandler(this.button_Click);
                Controls.Add(button);
                // A defaultButtonIndex outside the range of captions leaves the dialog without an
                // accept button or an initial focus.
                if (i == defaultButtonIndex) {
                    AcceptButton = button;
                    ActiveControl = button;
                }
            }

            TopMost = App.WinSettings.TopMost;
        }

        public int ButtonIndex {
            get { return buttonIndex; }
        }

        protected override void OnPaint(PaintEventArgs e) {
            DrawText.DrawString(e.Graphics, question, App.Fonts.Regular9, App.Brushes.Black,
                new Rectangle(6, 6, ClientSize.Width - 12, questionHeight), Enums.ContentAlignment.TopLeft, true, false);
            base.OnPaint(e);
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.KeyCode == Keys.Escape) {
                Close();
            }
            base.OnKeyDown(e);
        }

        private void unitButton_Paint(object sender, PaintEventArgs e) {
            Button button = (Button)sender;
            // In unit mode, Text is never set, so this is the only place the caption is drawn.
            DrawText.DrawString(e.Graphics, buttonText[(int)button.Tag], button.Font, App.Brushes.Black,
                button.ClientRectangle, Enums.ContentAlignment.MiddleCenter, false, false);
        }

        private void button_Click(object sender, EventArgs e) {
            App.KeyClick();
            buttonIndex = (int)((Button)sender).Tag;
            Close();
        }
    }
}
