/*
 * An options dialog that sets, for five kinds of value, whether display defaults to decimal or to
 * an alternate form, plus whether time and degree values show milliseconds. The constructor builds
 * the controls, wires up closing and Escape handling, then loads current values from App.Settings.
 * While it loads, the loadingDisplay flag keeps the change handlers quiet. After that, each radio
 * button or check box writes its choice straight into App.Settings as it changes, and the settings
 * file is saved when the form closes. The frames and captions around each group are painted in
 * OnPaint rather than built from controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valsara.Advantage.Controls;
using Valsara.Advantage.Enums;

namespace Valsara.Advantage.Forms
{
	/// <summary>
	/// An empty type with only a default constructor.
	/// </summary>
	public class DummyDefaultDecimalDisplayClass
	{
		public DummyDefaultDecimalDisplayClass()
		{
		}
	}

	public class frmDefaultDecimalDisplay : Form
	{
		/// <summary>
		/// True while LoadSettings sets controls from the stored settings, so the change handlers
		/// don't write those same values back.
		/// </summary>
		bool loadingDisplay = false;
		#region Designer fields
		System.Windows.Forms.RadioButton rbFeetDecimal;
		System.Windows.Forms.Panel panFeet;
		System.Windows.Forms.RadioButton rbFeetOther;
		System.Windows.Forms.Panel panHours;
		System.Windows.Forms.RadioButton rbHoursOther;
		System.Windows.Forms.RadioButton rbHoursDecimal;
		System.Windows.Forms.Panel panDegrees;
		System.Windows.Forms.RadioButton rbDegreesOther;
		System.Windows.Forms.RadioButton rbDegreesDecimal;
		System.Windows.Forms.Panel panOther;
		System.Windows.Forms.RadioButton rbOtherOther;
		System.Windows.Forms.RadioButton rbOtherDecimal;
		System.Windows.Forms.Panel panNumber;
		System.Windows.Forms.RadioButton rbNumberOther;
		System.Windows.Forms.RadioButton rbNumberDecimal;
        private System.Windows.Forms.CheckBox chkHoursShowMS;
        private System.Windows.Forms.CheckBox chkDegreesShowMS; 
		#endregion

        public frmDefaultDecimalDisplay()
		{
			// This is paired with PopCursor at the end of the constructor, after every setup step.
			App.PushCursor();
			LoadControls();
			this.Closing += new CancelEventHandler( this.frmDefaultDecimalDisplay_Closing);
			// KeyPreview lets the form see key presses before the focused control does, so the
			// KeyDown handler can close it on Escape.
			this.KeyPreview = true;
			this.KeyDown += new KeyEventHandler(this.frmDefaultDecimalDisplay_KeyDown);
			// This must follow LoadControls, because it sets the controls that LoadControls
			// creates.
			LoadSettings();
			this.TopMost = App.WinSettings.TopMost;
			App.PopCursor();
		}

		private void frmDefaultDecimalDisplay_Closing(object sender, CancelEventArgs e)
		{
			// Settings are saved on every close, including Escape. Changes already live in
			// App.Settings, so the dialog has no separate cancel path.
			App.Settings.SaveSettings( App.ApplicationSettingsPath + "\\Settings");
			// The position is stored only when the window is Normal; other window states leave the
			// saved position unchanged.
			if (WindowState == FormWindowState.Normal)
			{
				// These are the same OptionsForm coordinates that LoadControls reads to place the
				// form.
				App.WinSettings.OptionsFormLeft = this.Left;
				App.WinSettings.OptionsFormTop = this.Top;
			}
		}

		private void LoadControls()
		{
			panFeet = new System.Windows.Forms.Panel();
			rbFeetDecimal = new System.Windows.Forms.RadioButton();
			rbFeetOther = new System.Windows.Forms.RadioButton();
			panHours = new System.Windows.Forms.Panel();
			rbHoursOther = new System.Windows.Forms.RadioButton();
			rbHoursDecimal = new System.Windows.Forms.RadioButton();
			panDegrees = new System.Windows.Forms.Panel();
			rbDegreesOther = new System.Windows.Forms.RadioButton();
			rbDegreesDecimal = new System.Windows.Forms.RadioButton();
			panOther = new System.Windows.Forms.Panel();
			rbOtherOther = new System.Windows.Forms.RadioButton();
			rbOtherDecimal = new System.Windows.Forms.RadioButton();
			panNumber = new System.Windows.Forms.Panel();
			rbNumberOther = new System.Windows.Forms.RadioButton();
			rbNumberDecimal = new System.Windows.Forms.RadioButton();
            this.chkHoursShowMS = new System.Windows.Forms.CheckBox();
            this.chkDegreesShowMS = new System.Windows.Forms.CheckBox(); 
			// 
			// panFeet
			// 
			panFeet.Controls.Add(rbFeetOther);
			panFeet.Controls.Add(rbFeetDecimal);
			panFeet.Location = new System.Drawing.Point(3, 17);
			panFeet.Size = new System.Drawing.Size(224, 32);
			// 
			// rbFeetDecimal
			// 
			rbFeetDecimal.Location = new System.Drawing.Point(8, 8);
			rbFeetDecimal.Size = new System.Drawing.Size(84, 16);
			rbFeetDecimal.Text = "Decimal";
			// Both buttons of a pair share one handler, which reads only the Decimal button. It
			// can fire for both buttons as the check moves, and each call stores the Decimal
			// button's current state.
			rbFeetDecimal.CheckedChanged += new System.EventHandler(this.rbFeetDecimal_CheckedChanged);
			// 
			// rbFeetOther
			// 
			rbFeetOther.Location = new System.Drawing.Point(80, 8);
			rbFeetOther.Size = new System.Drawing.Size(116, 16);
			rbFeetOther.Text = "Feet Inch Fraction";
			rbFeetOther.CheckedChanged += new System.EventHandler(this.rbFeetDecimal_CheckedChanged);
			// 
			// panHours
			// 
            panHours.Controls.Add(chkHoursShowMS);
            panHours.Controls.Add(rbHoursOther);
			panHours.Controls.Add(rbHoursDecimal);
			// Each panel top sits just under its painted frame's caption; for example, the Hours
			// frame starts at 53 and its panel at 69.
			panHours.Location = new System.Drawing.Point(3, 69);
			panHours.Size = new System.Drawing.Size(224, 40);
			// 
			// rbHoursOther
			// 
			rbHoursOther.Location = new System.Drawing.Point(80, 8);
			rbHoursOther.Size = new System.Drawing.Size(112, 16);
			rbHoursOther.Text = "H.M.S";
			rbHoursOther.CheckedChanged += new System.EventHandler(this.rbHoursDecimal_CheckedChanged);
			// 
			// rbHoursDecimal
			// 
			rbHoursDecimal.Location = new System.Drawing.Point(8, 8);
			rbHoursDecimal.Size = new System.Drawing.Size(84, 16);
			rbHoursDecimal.Text = "Decimal";
			rbHoursDecimal.CheckedChanged += new System.EventHandler(this.rbHoursDecimal_CheckedChanged);
			// 
			// panDegrees
			// 
			panDegrees.Controls.Add(chkDegreesShowMS);
			panDegrees.Controls.Add(rbDegreesOther);
			panDegrees.Controls.Add(rbDegreesDecimal);
			panDegrees.Location = new System.Drawing.Point(3, 128);
			panDegrees.Size = new System.Drawing.Size(224, 40);
			// 
			// rbDegreesOther
			// 
			rbDegreesOther.Location = new System.Drawing.Point(80, 8);
			rbDegreesOther.Size = new System.Drawing.Size(116, 16);
			rbDegreesOther.Text = "D.M.S";
			rbDegreesOther.CheckedChanged += new System.EventHandler(this.rbDegreesDecimal_CheckedChanged);
			// 
			// rbDegreesDecimal
			// 
			rbDegreesDecimal.Location = new System.Drawing.Point(8, 8);
			rbDegreesDecimal.Size = new System.Drawing.Size(84, 16);
			rbDegreesDecimal.Text = "Decimal";
			rbDegreesDecimal.CheckedChanged += new System.EventHandler(this.rbDegreesDecimal_CheckedChanged);
			// 
			// panOther
			// 
			panOther.Controls.Add(rbOtherOther);
			panOther.Controls.Add(rbOtherDecimal);
			// This panel is set up before panNumber but placed lower, at 240 against 187, which
			// matches the order of the frames painted in OnPaint.
			panOther.Location = new System.Drawing.Point(3, 240);
			panOther.Size = new System.Drawing.Size(224, 32);
			// 
			// rbOtherOther
			// 
			rbOtherOther.Location = new System.Drawing.Point(80, 8);
			rbOtherOther.Size = new System.Drawing.Size(116, 16);
			rbOtherOther.Text = "Fraction";
			rbOtherOther.CheckedChanged += new System.EventHandler(this.rbOtherDecimal_CheckedChanged);
			// 
			// rbOtherDecimal
			// 
			rbOtherDecimal.Location = new System.Drawing.Point(8, 8);
			rbOtherDecimal.Size = new System.Drawing.Size(84, 16);
			rbOtherDecimal.Text = "Decimal";
			rbOtherDecimal.CheckedChanged += new System.EventHandler(this.rbOtherDecimal_CheckedChanged);
			// 
			// panNumber
			// 
			panNumber.Controls.Add(rbNumberOther);
			panNumber.Controls.Add(rbNumberDecimal);
			panNumber.Location = new System.Drawing.Point(3, 187);
			panNumber.Size = new System.Drawing.Size(224, 32);
			// 
			// rbNumberOther
			// 
			rbNumberOther.Location = new System.Drawing.Point(80, 8);
			rbNumberOther.Size = new System.Drawing.Size(116, 16);
			rbNumberOther.Text = "Fraction";
			rbNumberOther.CheckedChanged += new System.EventHandler(this.rbNumberDecimal_CheckedChanged);
			// 
			// rbNumberDecimal
			// 
			rbNumberDecimal.Location = new System.Drawing.Point(8, 8);
			rbNumberDecimal.Size = new System.Drawing.Size(84, 16);
			rbNumberDecimal.Text = "Decimal";
			rbNumberDecimal.CheckedChanged += new System.EventHandler(this.rbNumberDecimal_CheckedChanged);
			// 
            // chkHoursShowMS
            // 
            this.chkHoursShowMS.Location = new System.Drawing.Point(96, 24);
            this.chkHoursShowMS.Size = new System.Drawing.Size(120, 16);
            this.chkHoursShowMS.Text = "Show milliseconds";
            // The check box uses CheckStateChanged instead of CheckedChanged; its handler still
            // stores only the Checked value.
            this.chkHoursShowMS.CheckStateChanged += new System.EventHandler(this.chkHoursShowMS_CheckStateChanged);
			// 
            // chkDegreesShowMS
			// 
            this.chkDegreesShowMS.Location = new System.Drawing.Point(96, 24);
            this.chkDegreesShowMS.Size = new System.Drawing.Size(120, 16);
            this.chkDegreesShowMS.Text = "Show milliseconds";
            this.chkDegreesShowMS.CheckStateChanged += new System.EventHandler(this.chkDegreesShowMS_CheckStateChanged);
			// 
			// frmDefaultDecimalDisplay
			// 
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ClientSize = new Size(240, 295);
			this.Controls.Add(panNumber);
			this.Controls.Add(panOther);
			this.Controls.Add(panDegrees);
			this.Controls.Add(panHours);
			this.Controls.Add(panFeet);
			this.Text = "Default Decimal Display";
			this.BackColor = Color.White;
			// Manual start position makes the form honour the Location set below from the saved
			// OptionsForm coordinates.
			this.StartPosition = FormStartPosition.Manual;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Icon = App.Images.GetAppIcon();
			this.ShowInTaskbar = false;
			this.Location = new System.Drawing.Point(App.WinSettings.OptionsFormLeft, App.WinSettings.OptionsFormTop);
		}

		private void LoadSettings()
		{
			loadingDisplay = true;
            chkDegreesShowMS.Checked = App.Settings.DisplayMillisecondsOnDegreesValues;
            chkHoursShowMS.Checked = App.Settings.DisplayMillisecondsOnTimeValues;
			
			// Exactly one button of each pair is checked, so the Decimal button's state always
			// equals the stored flag.
			if(App.Settings.DisplayFeetInchesAsDecimal)
				rbFeetDecimal.Checked = true;
			else
				rbFeetOther.Checked = true;

			if(App.Settings.DisplayHoursMinsSecsAsDecimal)
				rbHoursDecimal.Checked = true;
			else
				rbHoursOther.Checked = true;

			if(App.Settings.DisplayDegreesAsDecimal)
				rbDegreesDecimal.Checked = true;
			else
				rbDegreesOther.Checked = true;
			
			if(App.Settings.DisplayNumbersAsDecimal)
				rbNumberDecimal.Checked = true;
			else
				rbNumberOther.Checked = true;
			
			if(App.Settings.DisplayOtherUnitsAsDecimal)
				rbOtherDecimal.Checked = true;
			else
				rbOtherOther.Checked = true;

			// The flag is cleared only after every control is set; from here on, each change
			// writes straight into App.Settings.
			loadingDisplay = false;
		}

		/// <summary>
		/// Stores the pair's choice as the Decimal button's state, so true means decimal display.
		/// </summary>
		private void rbFeetDecimal_CheckedChanged(object sender, System.EventArgs e)
		{
			if(!loadingDisplay)
				App.Settings.DisplayFeetInchesAsDecimal = rbFeetDecimal.Checked;
		}

		private void rbHoursDecimal_CheckedChanged(object sender, System.EventArgs e)
		{
			if(!loadingDisplay)
				App.Settings.DisplayHoursMinsSecsAsDecimal = rbHoursDecimal.Checked;
		}

		private void rbDegreesDecimal_CheckedChanged(object sender, System.EventArgs e)
		{
			if(!loadingDisplay)
				App.Settings.DisplayDegreesAsDecimal = rbDegreesDecimal.Checked;
		}

		private void rbNumberDecimal_CheckedChanged(object sender, System.EventArgs e)
		{
			if(!loadingDisplay)
				App.Settings.DisplayNumbersAsDecimal = rbNumberDecimal.Checked;
		}

		private void rbOtherDecimal_CheckedChanged(object sender, System.EventArgs e)
		{
			if(!loadingDisplay)
				App.Settings.DisplayOtherUnitsAsDecimal = rbOtherDecimal.Checked;
		}

        /// <summary>
        /// The milliseconds flag is independent of the Decimal/H.M.S choice and is stored whichever
        /// button is checked.
        /// </summary>
        private void chkHoursShowMS_CheckStateChanged(object sender, System.EventArgs e)
		{
			if(!loadingDisplay)
                App.Settings.DisplayMillisecondsOnTimeValues = chkHoursShowMS.Checked;
		}

        private void chkDegreesShowMS_CheckStateChanged(object sender, System.EventArgs e)
		{
			if(!loadingDisplay)
                App.Settings.DisplayMillisecondsOnDegreesValues = chkDegreesShowMS.Checked;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The frames span the full 238-pixel width, and each one encloses the panel placed
			// under its caption. For example, the Feet frame runs from 1 to 51 around its panel at
			// 17 to 49.
			App.DrawUtilities.DrawFrameWithCaption( e.Graphics, "Feet and Inches Default Display", 1, 1, 238, 50);
			App.DrawUtilities.DrawFrameWithCaption( e.Graphics, "Hours, Minutes, and Seconds", 1, 53, 238, 58);
			App.DrawUtilities.DrawFrameWithCaption( e.Graphics, "Degrees Default Display", 1, 112, 238, 58);
			App.DrawUtilities.DrawFrameWithCaption( e.Graphics, "Decimal (Scalar) Default Display", 1, 172, 238, 50);
			App.DrawUtilities.DrawFrameWithCaption( e.Graphics, "Other Values Default Display", 1, 224, 238, 50);
			base.OnPaint (e);
		}

		private void frmDefaultDecimalDisplay_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Escape closes through the normal path, so the Closing handler still saves the
			// settings and the position.
			if (e.KeyCode == Keys.Escape)
				this.Close();
		}
	}
}
