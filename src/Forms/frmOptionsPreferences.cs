/*
 * Builds a fixed-size preferences dialog in code and ties each control to a field of App.Settings,
 * writing every change into the settings as soon as the user makes it. The constructor lays out
 * the controls, wires close and Escape handling, then fills the controls from App.Settings while
 * loadingDisplay is raised, so the change handlers ignore those updates. The two precision
 * spinners are shared by both precision methods: the radio buttons decide whether nudDigits and
 * nudThreshold show and edit the significant-figure values or the decimal-place values. Closing
 * saves the settings to a file under the application settings path and stores the dialog position
 * that the other option dialogs also use.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valsara.Advantage.Enums;

namespace Valsara.Advantage.Forms
{
    public class frmOptionsPreferences : Form
    {
        /// <summary>
        /// While true, every change handler skips writing to App.Settings; it is raised whenever
        /// the code itself sets control values, so those values are not written back or mixed
        /// between precision methods.
        /// </summary>
        bool loadingDisplay = false;
        RadioButton rbDecimalPlaces;
        RadioButton rbSigFigs;
        NumericUpDown nudDigits;
        NumericUpDown nudThreshold;
        CheckBox chkUseLCD;
        CheckBox chkRemoveZeroInches;
        CheckBox chkKeyclick;
        CheckBox chkConfirmClears;
        CheckBox chkAppendToTop;
        NumericUpDown nudTapeSize;

        public frmOptionsPreferences()
        {
            App.PushCursor();
            // LoadControls must run before LoadSettings, because LoadSettings assigns to the
            // control fields that LoadControls creates.
            LoadControls();
            this.Closing += new CancelEventHandler(this.frmOptionsPreferences_Closing);
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(this.frmOptionsPreferences_KeyDown);
            LoadSettings();
            this.TopMost = App.WinSettings.TopMost;
            App.PopCursor();
        }

        private void frmOptionsPreferences_Closing(object sender, CancelEventArgs e)
        {
            // Settings are saved on every close, Escape included, because edits were already
            // applied to App.Settings as they were made and there is no cancel path.
            App.Settings.SaveSettings(App.ApplicationSettingsPath + "\\Settings");
            // The position is stored only in the Normal state, so a minimized or maximized
            // position is not kept as the place to reopen the dialog.
            if (WindowState == FormWindowState.Normal)
            {
                App.WinSettings.OptionsFormLeft = this.Left;
                App.WinSettings.OptionsFormTop = this.Top;
            }
        }

        private void LoadControls()
        {
            // The panel origin (3, 17) places the precision controls inside the "Precision" frame
            // that OnPaint draws at (1, 1, 238, 96).
            Panel panPrecision = new Panel();
            panPrecision.Location = new Point(3, 17);
            panPrecision.Size = new Size(234, 78);
            rbDecimalPlaces = new RadioButton();
            rbDecimalPlaces.Location = new Point(8, 4);
            rbDecimalPlaces.Size = new Size(104, 16);
            rbDecimalPlaces.Text = "Decimal places";
            // Both radio buttons share one handler; they sit in the same panel, so switching fires
            // CheckedChanged on both, and the handler reads rbSigFigs.Checked rather than the
            // sender.
            rbDecimalPlaces.CheckedChanged += new EventHandler(this.rbSigFigs_CheckedChanged);
            rbSigFigs = new RadioButton();
            rbSigFigs.Location = new Point(112, 4);
            rbSigFigs.Size = new Size(116, 16);
            rbSigFigs.Text = "Significant figures";
            rbSigFigs.CheckedChanged += new EventHandler(this.rbSigFigs_CheckedChanged);
            Label lblDigits = new Label();
            lblDigits.Location = new Point(8, 30);
            lblDigits.Size = new Size(150, 16);
            lblDigits.Text = "Digits";
            nudDigits = new NumericUpDown();
            nudDigits.Bounds = new Rectangle(164, 28, 60, 20);
            // The maximum of 15 holds for both methods; LoadPrecision sets the minimum, 1 for
            // significant figures and 0 for decimal places.
            nudDigits.Maximum = 15;
            nudDigits.ValueChanged += new EventHandler(this.nudDigits_ValueChanged);
            Label lblThreshold = new Label();
            lblThreshold.Location = new Point(8, 54);
            lblThreshold.Size = new Size(150, 16);
            lblThreshold.Text = "Scientific at 10^n, n =";
            nudThreshold = new NumericUpDown();
            nudThreshold.Bounds = new Rectangle(164, 52, 60, 20);
            // The threshold is the exponent n in the label text, kept between 1 and 15.
            nudThreshold.Minimum = 1;
            nudThreshold.Maximum = 15;
            nudThreshold.ValueChanged += new EventHandler(this.nudThreshold_ValueChanged);
            panPrecision.Controls.Add(rbDecimalPlaces);
            panPrecision.Controls.Add(rbSigFigs);
            panPrecision.Controls.Add(lblDigits);
            panPrecision.Controls.Add(nudDigits);
            panPrecision.Controls.Add(lblThreshold);
            panPrecision.Controls.Add(nudThreshold);

            chkUseLCD = new CheckBox();
            chkUseLCD.Location = new Point(11, 117);
            chkUseLCD.Size = new Size(216, 16);
            chkUseLCD.Text = "Reduce fractions to lowest terms";
            chkUseLCD.CheckStateChanged += new EventHandler(this.chkUseLCD_CheckStateChanged);
            chkRemoveZeroInches = new CheckBox();
            chkRemoveZeroInches.Location = new Point(11, 135);
            chkRemoveZeroInches.Size = new Size(216, 16);
            chkRemoveZeroInches.Text = "Hide zero inches";
            chkRemoveZeroInches.CheckStateChanged += new EventHandler(this.chkRemoveZeroInches_CheckStateChanged);

            chkKeyclick = new CheckBox();
            chkKeyclick.Location = new Point(11, 177);
            chkKeyclick.Size = new Size(216, 16);
            chkKeyclick.Text = "Key click";
            chkKeyclick.CheckStateChanged += new EventHandler(this.chkKeyclick_CheckStateChanged);
            chkConfirmClears = new CheckBox();
            chkConfirmClears.Location = new Point(11, 195);
            chkConfirmClears.Size = new Size(216, 16);
            chkConfirmClears.Text = "Confirm clears";
            chkConfirmClears.CheckStateChanged += new EventHandler(this.chkConfirmClears_CheckStateChanged);

            chkAppendToTop = new CheckBox();
            chkAppendToTop.Location = new Point(11, 237);
            chkAppendToTop.Size = new Size(216, 16);
            chkAppendToTop.Text = "Add new entries at the top";
            chkAppendToTop.CheckStateChanged += new EventHandler(this.chkAppendToTop_CheckStateChanged);
            Label lblTapeSize = new Label();
            lblTapeSize.Location = new Point(11, 263);
            lblTapeSize.Size = new Size(150, 16);
            lblTapeSize.Text = "Entries kept on the tape";
            nudTapeSize = new NumericUpDown();
            nudTapeSize.Bounds = new Rectangle(167, 261, 60, 20);
            // NumericUpDown.Value throws when it is assigned a value outside Minimum..Maximum, so
            // a stored TapeStackSize must lie in 1..999 for LoadSettings to succeed.
            nudTapeSize.Minimum = 1;
            nudTapeSize.Maximum = 999;
            nudTapeSize.ValueChanged += new EventHandler(this.nudTapeSize_ValueChanged);

            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ClientSize = new Size(240, 295);
            this.Controls.Add(panPrecision);
            this.Controls.Add(chkUseLCD);
            this.Controls.Add(chkRemoveZeroInches);
            this.Controls.Add(chkKeyclick);
            this.Controls.Add(chkConfirmClears);
            this.Controls.Add(chkAppendToTop);
            this.Controls.Add(lblTapeSize);
            this.Controls.Add(nudTapeSize);
            this.Text = "Preferences";
            this.BackColor = Color.White;
            // Manual placement makes the form use the Location read from WinSettings below instead
            // of a system-chosen position.
            this.StartPosition = FormStartPosition.Manual;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Icon = App.Images.GetAppIcon();
            this.ShowInTaskbar = false;
            this.Location = new Point(App.WinSettings.OptionsFormLeft, App.WinSettings.OptionsFormTop);
        }

        private void LoadSettings()
        {
            // Without the flag, setting rbSigFigs.Checked would run rbSigFigs_CheckedChanged, and
            // each control assignment would be written straight back into App.Settings.
            loadingDisplay = true;
            // Any method other than SignificantFigures is shown as decimal places.
            if (App.Settings.PrecisionMethod == PrecisionMethods.SignificantFigures)
                rbSigFigs.Checked = true;
            else
                rbDecimalPlaces.Checked = true;
            // LoadPrecision must follow the radio assignment, because it picks which stored pair
            // to show from rbSigFigs.Checked.
            LoadPrecision();

            chkUseLCD.Checked = App.Settings.UseLCD;
            chkRemoveZeroInches.Checked = App.Settings.RemoveZeroInches;
            chkKeyclick.Checked = App.Settings.Keyclick;
            chkConfirmClears.Checked = App.Settings.ConfirmClears;
            chkAppendToTop.Checked = App.Settings.AppendToTopOfTape;
            nudTapeSize.Value = App.Settings.TapeStackSize;
            loadingDisplay = false;
        }

        // shows the digits and threshold of the chosen precision method
        private void LoadPrecision()
        {
            // Minimum is changed before Value because NumericUpDown rejects a value below Minimum.
            // For example, a stored count of 0 decimal places can only be shown after Minimum
            // drops from 1 to 0.
            if (rbSigFigs.Checked)
            {
                // If nudDigits shows 0 decimal places, raising Minimum to 1 moves the shown value
                // up to 1 before the stored significant-figure count replaces it.
                nudDigits.Minimum = 1;
                nudDigits.Value = App.Settings.PrecisionSigFigs;
                nudThreshold.Value = App.Settings.PrecisionSigFigThreshold;
            }
            else
            {
                nudDigits.Minimum = 0;
                nudDigits.Value = App.Settings.PrecisionDecimalPlaces;
                nudThreshold.Value = App.Settings.PrecisionDecimalThreshold;
            }
        }

        private void rbSigFigs_CheckedChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
            {
                // The method comes from rbSigFigs regardless of which button raised the event, so
                // both events of one switch store the same value.
                App.Settings.PrecisionMethod = rbSigFigs.Checked ? PrecisionMethods.SignificantFigures : PrecisionMethods.DecimalPlaces;
                // The guard is needed while LoadPrecision swaps values. Otherwise, raising Minimum
                // from 0 to 1 could run nudDigits_ValueChanged and overwrite the stored
                // significant-figure count with 1 before LoadPrecision reads it.
                loadingDisplay = true;
                LoadPrecision();
                loadingDisplay = false;
            }
        }

        private void nudDigits_ValueChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
            {
                // The value goes to the method that is currently shown, so each method keeps its
                // own digit count between switches.
                if (rbSigFigs.Checked)
                    App.Settings.PrecisionSigFigs = (int)nudDigits.Value;
                else
                    App.Settings.PrecisionDecimalPlaces = (int)nudDigits.Value;
            }
        }

        private void nudThreshold_ValueChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
            {
                // The same split as for digits: each method keeps its own threshold.
                if (rbSigFigs.Checked)
                    App.Settings.PrecisionSigFigThreshold = (int)nudThreshold.Value;
                else
                    App.Settings.PrecisionDecimalThreshold = (int)nudThreshold.Value;
            }
        }

        /// <summary>
        /// The checkbox handlers below each copy their state straight into the matching setting
        /// once loading is over.
        /// </summary>
        private void chkUseLCD_CheckStateChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
                App.Settings.UseLCD = chkUseLCD.Checked;
        }

        private void chkRemoveZeroInches_CheckStateChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
                App.Settings.RemoveZeroInches = chkRemoveZeroInches.Checked;
        }

        private void chkKeyclick_CheckStateChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
                App.Settings.Keyclick = chkKeyclick.Checked;
        }

        private void chkConfirmClears_CheckStateChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
                App.Settings.ConfirmClears = chkConfirmClears.Checked;
        }

        private void chkAppendToTop_CheckStateChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
                App.Settings.AppendToTopOfTape = chkAppendToTop.Checked;
        }

        private void nudTapeSize_ValueChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
                App.Settings.TapeStackSize = (int)nudTapeSize.Value;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // These frame rectangles must match the control positions set in LoadControls; for
            // example, the Display frame spans y 100 to 156 and holds the checkboxes at y 117 and
            // 135.
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Precision", 1, 1, 238, 96);
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Display", 1, 100, 238, 56);
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Keys", 1, 160, 238, 56);
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Tape", 1, 220, 238, 68);
            base.OnPaint(e);
        }

        private void frmOptionsPreferences_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview, set in the constructor, lets the form see Escape before the focused
            // control; closing still runs the save in frmOptionsPreferences_Closing.
            if (e.KeyCode == Keys.Escape)
                this.Close();
        }
    }
}
