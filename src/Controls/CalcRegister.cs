/*
 * A full-window registration panel that draws the explanatory text and the evaluation countdown,
 * and holds a serial-number box and three buttons. A button click, or Enter or Escape in the box,
 * first sets RegisterDialogResult and then raises ButtonClick, so a handler can read the result
 * inside the event. Until a button is used, the result stays Exit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Valsara.Advantage.Enums;

namespace Valsara.Advantage.Controls
{
	public class CalcRegister : System.Windows.Forms.Control
	{
		#region Events

		public event System.EventHandler ButtonClick;

		#endregion

		#region Fields

		private TextBox txtRegistrationCode;
		private Button btnRegister;
		private Button btnEvaluate;
		private Button btnExit;

		/// <summary>
		/// Exit is the default, so reading the result before any click gives Exit.
		/// </summary>
		private RegisterDialogResult registerDialogResult = RegisterDialogResult.Exit;

		#endregion

		public CalcRegister()
		{
			// covers the whole client area of the main window
			this.Dock = DockStyle.Fill;
			this.BackColor = Color.White;

			txtRegistrationCode = new TextBox();
			txtRegistrationCode.Bounds = new Rectangle(8, 124, 224, 20);
			txtRegistrationCode.Font = App.Fonts.Regular9;
			// The 19-character limit leaves three characters beyond the 16 the prompt asks for;
			// CleanedRegistrationCode drops them if they are spaces or dashes.
			txtRegistrationCode.MaxLength = 19;
			txtRegistrationCode.KeyDown += new KeyEventHandler(this.txtRegistrationCode_KeyDown);
			Controls.Add(txtRegistrationCode);

			btnRegister = AddButton("Register", 4);
			btnEvaluate = AddButton("Evaluate", 83);
			btnExit = AddButton("Exit", 162);
		}

		#region Properties

		public string RegistrationCode
		{
			get { return txtRegistrationCode.Text; }
			set { txtRegistrationCode.Text = value; }
		}

		/// <summary>
		/// Strips every space and dash and upper-cases the rest, so "ab12-cd 34" becomes
		/// "AB12CD34".
		/// </summary>
		public string CleanedRegistrationCode
		{
			get { return txtRegistrationCode.Text.Replace(" ", "").Replace("-", "").ToUpper(); }
		}

		public RegisterDialogResult RegisterDialogResult
		{
			get { return registerDialogResult; }
		}

		#endregion

		#region Protected Methods

		protected override void OnPaint(PaintEventArgs e)
		{
			App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Register " + App.Title, 1, 1, 238, 150);
			DrawText.DrawString(e.Graphics,
				"Thank you for trying " + App.Title + ". To register, enter the 16-character serial number that you received with your purchase and press Register.",
				App.Fonts.Regular9, App.Brushes.Black, new Rectangle(6, 20, 228, 80), Enums.ContentAlignment.TopLeft, true, false);
			e.Graphics.DrawString("Serial number:", App.Fonts.Bold9, App.Brushes.Black, 6, 106);

			App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Evaluation", 1, 155, 238, 95);
			// Uses the singular "day." only when exactly one day remains; zero reads "0 days.".
			DrawText.DrawString(e.Graphics,
				"Evaluation period ends in " + App.EvaluationDaysRemaining.ToString() + (App.EvaluationDaysRemaining == 1 ? " day." : " days."),
				App.Fonts.Regular9, App.Brushes.Blue, new Rectangle(6, 176, 228, 20), Enums.ContentAlignment.TopCenter, true, false);
			DrawText.DrawString(e.Graphics,
				"Press Evaluate to continue using " + App.Title + " during the evaluation period.",
				App.Fonts.Regular9, App.Brushes.Black, new Rectangle(6, 200, 228, 40), Enums.ContentAlignment.TopCenter, true, false);

			base.OnPaint(e);
		}

		/// <summary>
		/// Passes focus to the text box so that typing goes straight into the serial number.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			txtRegistrationCode.Focus();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Places a 74x24 button at the given left edge on the shared row at y 262 and routes its
		/// Click to button_Click. With lefts of 4, 83 and 162, the gap between buttons is 83 - (4 +
		/// 74) = 5 pixels.
		/// </summary>
		private Button AddButton(string text, int left)
		{
			Button button = new Button();
			button.Bounds = new Rectangle(left, 262, 74, 24);
			button.Text = text;
			button.Font = App.Fonts.Bold8;
			button.BackColor = SystemColors.Control;
			button.Click += new EventHandler(this.button_Click);
			Controls.Add(button);
			return button;
		}

		private void button_Click(object sender, EventArgs e)
		{
			App.KeyClick();

			// Any sender other than Register or Evaluate maps to Exit.
			if (sender == btnRegister)
				registerDialogResult = RegisterDialogResult.Register;
			else if (sender == btnEvaluate)
				registerDialogResult = RegisterDialogResult.Evaluate;
			else
				registerDialogResult = RegisterDialogResult.Exit;

			if (ButtonClick != null)
				ButtonClick(this, EventArgs.Empty);
		}

		/// <summary>
		/// Enter and Escape go through button_Click with the matching button as sender, so they set
		/// the same result and raise the same event as a click.
		/// </summary>
		private void txtRegistrationCode_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				button_Click(btnRegister, EventArgs.Empty);
			else if (e.KeyCode == Keys.Escape)
				button_Click(btnExit, EventArgs.Empty);
		}

		#endregion
	}
}
