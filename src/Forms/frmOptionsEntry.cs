/*
 * Edits the entry options (entry mode, unit reset on clear, unit system and both fraction
 * denominators) straight on App.Settings as each control changes, and writes the settings file
 * when the form closes. The constructor builds the controls, hooks their events and then fills
 * them from the settings. While filling, the loadingDisplay flag stops the change handlers from
 * writing values back. Closing also copies the window position into App.WinSettings, and Escape
 * closes the form through the key preview.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valsara.Advantage.Enums;

namespace Valsara.Advantage.Forms
{
    public class frmOptionsEntry : Form
    {
        /// <summary>
        /// True only while LoadSettings sets the controls; every change handler checks it, so the
        /// events fired while the form is filled leave App.Settings as it was.
        /// </summary>
        bool loadingDisplay = false;
        RadioButton rbAlgebraic;
        RadioButton rbRPN;
        CheckBox chkResetUnit;
        RadioButton rbEnglish;
        RadioButton rbMetric;
        ComboBox cboFeetFraction;
        NumericUpDown nudOtherFraction;

        public frmOptionsEntry()
        {
            App.PushCursor();
            // LoadControls must run before LoadSettings, which sets the controls it creates;
            // KeyPreview lets the form see Escape before the focused control does.
            LoadControls();
            this.Closing += new CancelEventHandler(this.frmOptionsEntry_Closing);
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(this.frmOptionsEntry_KeyDown);
            LoadSettings();
            this.TopMost = App.WinSettings.TopMost;
            App.PopCursor();
        }

        private void frmOptionsEntry_Closing(object sender, CancelEventArgs e)
        {
            // Each change is already in App.Settings, so closing always saves them, Escape
            // included; there is no way to back out.
            App.Settings.SaveSettings(App.ApplicationSettingsPath + "\\Settings");
            // Only a normal window's position is kept, so a minimized or maximized window's
            // coordinates do not become the next start position.
            if (WindowState == FormWindowState.Normal)
            {
                App.WinSettings.OptionsFormLeft = this.Left;
                App.WinSettings.OptionsFormTop = this.Top;
            }
        }

        private void LoadControls()
        {
            Panel panMode = new Panel();
            panMode.Location = new Point(3, 17);
            panMode.Size = new Size(224, 32);
            rbAlgebraic = new RadioButton();
            rbAlgebraic.Location = new Point(8, 8);
            rbAlgebraic.Size = new Size(84, 16);
            rbAlgebraic.Text = "Algebraic";
            // Both radio buttons share one handler, which reads rbRPN.Checked whichever button
            // raised the event, so both events give the same result.
            rbAlgebraic.CheckedChanged += new EventHandler(this.rbRPN_CheckedChanged);
            rbRPN = new RadioButton();
            rbRPN.Location = new Point(112, 8);
            rbRPN.Size = new Size(84, 16);
            rbRPN.Text = "RPN";
            rbRPN.CheckedChanged += new EventHandler(this.rbRPN_CheckedChanged);
            panMode.Controls.Add(rbAlgebraic);
            panMode.Controls.Add(rbRPN);

            chkResetUnit = new CheckBox();
            chkResetUnit.Location = new Point(11, 79);
            chkResetUnit.Size = new Size(216, 16);
            chkResetUnit.Text = "Reset units to DEC on clear";
            chkResetUnit.CheckStateChanged += new EventHandler(this.chkResetUnit_CheckStateChanged);

            Panel panUnitSystem = new Panel();
            panUnitSystem.Location = new Point(3, 125);
            panUnitSystem.Size = new Size(224, 32);
            rbEnglish = new RadioButton();
            rbEnglish.Location = new Point(8, 8);
            rbEnglish.Size = new Size(84, 16);
            rbEnglish.Text = "English";
            rbEnglish.CheckedChanged += new EventHandler(this.rbMetric_CheckedChanged);
            rbMetric = new RadioButton();
            rbMetric.Location = new Point(112, 8);
            rbMetric.Size = new Size(84, 16);
            rbMetric.Text = "Metric";
            rbMetric.CheckedChanged += new EventHandler(this.rbMetric_CheckedChanged);
            panUnitSystem.Controls.Add(rbEnglish);
            panUnitSystem.Controls.Add(rbMetric);

            cboFeetFraction = new ComboBox();
            cboFeetFraction.Bounds = new Rectangle(11, 184, 100, 21);
            cboFeetFraction.DropDownStyle = ComboBoxStyle.DropDownList;
            // Adds the six items 1/2, 1/4, 1/8, 1/16, 1/32 and 1/64, so the item at index i has
            // denominator 2 << i; the handler below relies on this.
            for (int d = 2; d <= 64; d *= 2)
            {
                cboFeetFraction.Items.Add("1/" + d.ToString());
            }
            cboFeetFraction.SelectedIndexChanged += new EventHandler(this.cboFeetFraction_SelectedIndexChanged);

            nudOtherFraction = new NumericUpDown();
            nudOtherFraction.Bounds = new Rectangle(11, 238, 100, 21);
            nudOtherFraction.Minimum = 2;
            nudOtherFraction.Maximum = 1000;
            nudOtherFraction.ValueChanged += new EventHandler(this.nudOtherFraction_ValueChanged);

            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ClientSize = new Size(240, 295);
            this.Controls.Add(panMode);
            this.Controls.Add(chkResetUnit);
            this.Controls.Add(panUnitSystem);
            this.Controls.Add(cboFeetFraction);
            this.Controls.Add(nudOtherFraction);
            this.Text = "Entry Options";
            this.BackColor = Color.White;
            this.StartPosition = FormStartPosition.Manual;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Icon = App.Images.GetAppIcon();
            this.ShowInTaskbar = false;
            this.Location = new Point(App.WinSettings.OptionsFormLeft, App.WinSettings.OptionsFormTop);
        }

        private void LoadSettings()
        {
            loadingDisplay = true;
            if (App.Settings.RPNMode)
                rbRPN.Checked = true;
            else
                rbAlgebraic.Checked = true;

            chkResetUnit.Checked = App.Settings.ResetUnitToDefaultOnClear;

            if (App.Settings.UnitSystem == UnitSystems.Metric)
                rbMetric.Checked = true;
            else
                rbEnglish.Checked = true;

            // IndexOf gives -1 for a denominator not in the list, such as 10, which leaves no item
            // selected; the default 16 selects index 3.
            cboFeetFraction.SelectedIndex = cboFeetFraction.Items.IndexOf("1/" + App.Settings.FractionDenominator.ToString());
            // A stored value outside the range 2..1000 makes NumericUpDown throw here.
            nudOtherFraction.Value = App.Settings.OtherFractionDenominator;
            loadingDisplay = false;
        }

        private void rbRPN_CheckedChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
                App.Settings.RPNMode = rbRPN.Checked;
        }

        private void chkResetUnit_CheckStateChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
                App.Settings.ResetUnitToDefaultOnClear = chkResetUnit.Checked;
        }

        private void rbMetric_CheckedChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
                App.Settings.UnitSystem = rbMetric.Checked ? UnitSystems.Metric : UnitSystems.English;
        }

        private void cboFeetFraction_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
                App.Settings.FractionDenominator = 2 << cboFeetFraction.SelectedIndex;
        }

        private void nudOtherFraction_ValueChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay)
                App.Settings.OtherFractionDenominator = (int)nudOtherFraction.Value;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Frames start every 54 pixels and are 50 tall; each control above sits inside its
            // frame, below the caption.
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Entry Mode", 1, 1, 238, 50);
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Clear", 1, 55, 238, 50);
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Unit System", 1, 109, 238, 50);
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Feet and Inches Fraction", 1, 163, 238, 50);
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Other Values Fraction Denominator", 1, 217, 238, 50);
            base.OnPaint(e);
        }

        private void frmOptionsEntry_KeyDown(object sender, KeyEventArgs e)
        {
            // Close raises Closing, so Escape saves the settings like any other close.
            if (e.KeyCode == Keys.Escape)
                this.Close();
        }
    }
}
