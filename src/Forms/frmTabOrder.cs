/*
 * Lets the user reorder the main tabs. It edits a copy of the array passed in by swapping
 * neighbours with Up and Down, and replaces TabArray with the edited order only when OK is
 * clicked. After Cancel or Escape, TabArray still returns the array that was passed in. Every
 * close stores the dialog position in the location shared with the other option dialogs.
 */
namespace Valsara.Advantage.Forms {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Valsara.Advantage.Enums;

    public class frmTabOrder : System.Windows.Forms.Form {

        private MainTabTypes[] tabArray;
        private MainTabTypes[] newOrder;
        private ListBox lstTabs;

        public frmTabOrder(MainTabTypes[] tabArray) {

            this.tabArray = tabArray;
            // Cloning keeps swaps away from the caller's array until OK; the elements are enum
            // values, so the copy is independent.
            newOrder = (MainTabTypes[])tabArray.Clone();

            Text = "Tab Order";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(240, 295);
            BackColor = Color.White;
            StartPosition = FormStartPosition.Manual;
            MaximizeBox = false;
            MinimizeBox = false;
            Icon = App.Images.GetAppIcon();
            this.ShowInTaskbar = false;
            this.Location = new Point(App.WinSettings.OptionsFormLeft, App.WinSettings.OptionsFormTop);
            KeyPreview = true;

            lstTabs = new ListBox();
            lstTabs.Bounds = new Rectangle(4, 18, 156, 244);
            lstTabs.BorderStyle = BorderStyle.None;
            lstTabs.IntegralHeight = false;
            lstTabs.Font = App.Fonts.Regular9;
            // List rows match newOrder index for index, which MoveSelectedTab relies on when it
            // rewrites two rows.
            foreach (MainTabTypes tab in newOrder) {
                lstTabs.Items.Add(Names.GetName(tab));
            }
            // Assigning index 0 to an empty ListBox throws, so tabArray must hold at least one
            // tab.
            lstTabs.SelectedIndex = 0;
            Controls.Add(lstTabs);

            AddButton("Up", new Rectangle(164, 18, 72, 22), new EventHandler(this.btnUp_Click));
            AddButton("Down", new Rectangle(164, 44, 72, 22), new EventHandler(this.btnDown_Click));
            AddButton("OK", new Rectangle(82, 270, 76, 19), new EventHandler(this.btnOK_Click));
            AddButton("Cancel", new Rectangle(160, 270, 76, 19), new EventHandler(this.btnCancel_Click));

            TopMost = App.WinSettings.TopMost;
        }

        public MainTabTypes[] TabArray {
            get { return tabArray; }
        }

        protected override void OnPaint(PaintEventArgs e) {
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Main Tab Order", 1, 1, 238, 265);
            base.OnPaint(e);
        }

        protected override void OnClosing(CancelEventArgs e) {
            // The position is stored only in the Normal state, so a minimized position is not kept
            // as the place to reopen.
            if (WindowState == FormWindowState.Normal) {
                App.WinSettings.OptionsFormLeft = this.Left;
                App.WinSettings.OptionsFormTop = this.Top;
            }
            base.OnClosing(e);
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            // Escape closes like Cancel and leaves TabArray unchanged.
            if (e.KeyCode == Keys.Escape) {
                Close();
            }
            base.OnKeyDown(e);
        }

        private void AddButton(string text, Rectangle bounds, EventHandler click) {
            Button button = new Button();
            button.Bounds = bounds;
            button.Text = text;
            button.Font = App.Fonts.Bold8;
            button.BackColor = SystemColors.Control;
            button.Click += click;
            Controls.Add(button);
        }

        private void MoveSelectedTab(int offset) {
            int i = lstTabs.SelectedIndex;
            int j = i + offset;
            // A move past either end does nothing; with 5 tabs and the last one selected, Down
            // gives j = 5, so the method returns.
            if (i < 0 || j < 0 || j >= newOrder.Length) {
                return;
            }
            MainTabTypes temp = newOrder[i];
            newOrder[i] = newOrder[j];
            newOrder[j] = temp;
            // Both rows are rewritten so the list mirrors the swapped array, and the selection
            // follows the moved tab so repeated clicks keep moving it.
            lstTabs.Items[i] = Names.GetName(newOrder[i]);
            lstTabs.Items[j] = Names.GetName(newOrder[j]);
            lstTabs.SelectedIndex = j;
        }

        private void btnUp_Click(object sender, EventArgs e) {
            App.KeyClick();
            MoveSelectedTab(-1);
        }

        private void btnDown_Click(object sender, EventArgs e) {
            App.KeyClick();
            MoveSelectedTab(1);
        }

        private void btnOK_Click(object sender, EventArgs e) {
            App.KeyClick();
            // OK hands over newOrder itself, and TabArray then returns that array.
            tabArray = newOrder;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            App.KeyClick();
            Close();
        }
    }
}
