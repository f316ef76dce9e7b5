/*
 * Shows a fixed-size About dialog whose whole content is painted in OnPaint. It draws a centred
 * banner image and the product version, then either evaluation text or registration details. Each
 * line is stacked below the last with a running nextY offset. The registration check, and its
 * error message box, runs inside every paint. Any exception during painting is caught, which
 * leaves a partly drawn dialog rather than an error.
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
	public class dummyAbout
	{
		public dummyAbout()
		{
		}
	}

	public class frmAbout : Form
	{
		public frmAbout()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Text = "About " + App.Title;
			ClientSize = new Size(240, 293);
			this.BackColor = Color.White;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Icon = App.Images.GetAppIcon();
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			// This later assignment is the one that takes effect, leaving a 240 by 295 client
			// area.
			ClientSize = new Size(240, 295);
			this.TopMost = App.WinSettings.TopMost;
		}

		protected override void Dispose( bool disposing)
		{
			base.Dispose (disposing);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				Image img;
				// The inner try lets a missing or unreadable banner be skipped while the text
				// below still draws.
				try
				{
					img = App.Images.GetImage("AboutAdvantage.gif");
					e.Graphics.DrawImage(img, (this.ClientSize.Width - img.Width) / 2, 0);
					img.Dispose();
				}
				catch
				{
				}
				
				// The text block starts at y 157, below the banner drawn at the top.
				int nextY = 157;
				Font font;
				font = App.Fonts.Regular9;
				SolidBrush brush;
				brush = new SolidBrush(Color.DarkRed);
				string sVersion = App.ProductVersion();
				// The version is measured in the MemberLabel font and centred: a string 100 pixels
				// wide in the 240-pixel client area starts at x 70.
				SizeF sizF = e.Graphics.MeasureString(sVersion, App.Fonts.MemberLabel);
				e.Graphics.DrawString(sVersion, App.Fonts.MemberLabel, brush, (ClientSize.Width - sizF.Width) / 2, nextY ); 
				brush.Dispose();
				// Each line moves nextY down by its truncated height plus 2 pixels of spacing.
				nextY += 2 + (int)sizF.Height;

				Registration registration = new Registration();
				bool registrationValid = registration.ValidateRegistration();
				if (!registrationValid)
				{
					MessageBox.Show(App.Title + " encountered an error reading your registration information.\r\nPlease enter your serial number again.\n\rIf you continue to receive this message, contact technical support.", "Registration Error");
				}
				// A registration that fails validation is treated like a demo and shows the
				// evaluation text.
				if (!registrationValid ||
					(App.RegistrationType == RegistrationType.Demo))
				{
					// "day." is used only when exactly one day remains; 0 or 2 give "days.".
					sVersion = "Evaluation period ends in " + App.EvaluationDaysRemaining.ToString() + (App.EvaluationDaysRemaining == 1 ? " day." : " days.");

					Rectangle r;
					r = new Rectangle(2, nextY, ClientSize.Width - 4, 12);
					// The rectangle is 12 high with 2-pixel side margins. The value
					// DrawText.DrawString returns is added to nextY so the next line starts below
					// the text.
					nextY += (int)DrawText.DrawString(e.Graphics, sVersion, 
						font, App.Brushes.Blue, 
						r, Enums.ContentAlignment.TopCenter, true, true);
					
					nextY += 2;

					sVersion = "Please register at:";
					sizF = e.Graphics.MeasureString(sVersion, font);
					e.Graphics.DrawString(sVersion, font, App.Brushes.Blue, (ClientSize.Width - sizF.Width) / 2, nextY);
					nextY += 2 + (int)sizF.Height;

					sVersion = "www.vendor-site.example";
					sizF = e.Graphics.MeasureString(sVersion, font);
					e.Graphics.DrawString(sVersion, font, App.Brushes.Blue, (ClientSize.Width - sizF.Width) / 2, nextY);
					nextY += 2 + (int)sizF.Height;
				}
				else
				{
					sVersion = "Registered Version";
					sizF = e.Graphics.MeasureString(sVersion, font);
					e.Graphics.DrawString(sVersion, font, App.Brushes.Black, (ClientSize.Width - sizF.Width) / 2, nextY);
					nextY += 2 + (int)sizF.Height;
					
					sVersion = "License Number: " + App.SerialNumber;
					sizF = e.Graphics.MeasureString(sVersion, font);
					e.Graphics.DrawString(sVersion, font, App.Brushes.Black, (ClientSize.Width - sizF.Width) / 2, nextY);
					nextY += 2 + (int)sizF.Height;

					// The thank-you line goes through DrawText, like the evaluation notice, and
					// its return value again moves nextY.
					sVersion = "Thank you for using " + App.Title + ".";
					Rectangle r = new Rectangle(2, nextY, ClientSize.Width - 4, 12);
					nextY += (int)DrawText.DrawString(e.Graphics, sVersion, 
						font, App.Brushes.Black, 
						r, Enums.ContentAlignment.TopCenter, true, true);

					nextY += 2;
				}
			}
			catch
			{
			}

			base.OnPaint (e);
		}
	}
}
