namespace Valsara.Advantage.Controls
{
	using System.Drawing;
	using ContentAlignment = Valsara.Advantage.Enums.ContentAlignment;

	/// <summary>
	/// Draws the image of a keypad, and the image of the same keypad with
	/// every button pressed. CalcImageKeypad shows the pressed image only
	/// inside the rectangle of the button that is down.
	/// </summary>
	public class DrawKeypad
	{
		private Bitmap keypadBitmap;
		private Bitmap keypadPressedBitmap;
		private Graphics graphics;
		private Graphics pressedGraphics;

		private int pressedOffset;
		private SolidBrush backgroundBrush;
		private SolidBrush pressedTextBrush;
		private SolidBrush pressedFaceBrush;
		private bool blackOutsideCorners;
		private bool fontBold = true;

		/// <summary>
		/// Starts both keypad images: the background, and a caption strip
		/// at the top when captionHeight is above 0.
		/// </summary>
		/// <param name="pressedOffset">Pixels a pressed button's text moves right and down.</param>
		/// <param name="backgroundColor">Colour of the pad around the buttons.</param>
		/// <param name="pressedTextColor">Text colour of a pressed button.</param>
		/// <param name="pressedFaceColor">Face colour of a pressed button.</param>
		/// <param name="blackOutsideCorners">Black instead of grey outer corners of the buttons.</param>
		public DrawKeypad(int width, int height, int pressedOffset, Color backgroundColor, Color pressedTextColor, 
			Color pressedFaceColor, bool blackOutsideCorners, int captionHeight, Color captionColor)
		{
			this.pressedOffset = pressedOffset;
			this.blackOutsideCorners = blackOutsideCorners;
			backgroundBrush = new SolidBrush(backgroundColor);
			pressedTextBrush = new SolidBrush(pressedTextColor);
			pressedFaceBrush = new SolidBrush(pressedFaceColor);

			keypadBitmap = new Bitmap(width, height);
			keypadPressedBitmap = new Bitmap(width, height);
			graphics = Graphics.FromImage(keypadBitmap);
			pressedGraphics = Graphics.FromImage(keypadPressedBitmap);

			graphics.FillRectangle(backgroundBrush, 0, 0, width, height);
			pressedGraphics.FillRectangle(backgroundBrush, 0, 0, width, height);

			if(captionHeight > 0)
			{
				SolidBrush captionBrush = new SolidBrush(captionColor);
				graphics.FillRectangle(captionBrush, 0, 0, width, captionHeight);
				pressedGraphics.FillRectangle(captionBrush, 0, 0, width, captionHeight);
				captionBrush.Dispose();
			}
		}

		/// <summary>
		/// Frees the drawing objects; the two bitmaps are kept for the keypad.
		/// </summary>
		public void Dispose()
		{
			graphics.Dispose();
			pressedGraphics.Dispose();
			backgroundBrush.Dispose();
			pressedTextBrush.Dispose();
			pressedFaceBrush.Dispose();
		}

		public Bitmap KeypadBitmap
		{
			get { return keypadBitmap; }
		}

		public Bitmap KeypadPressedBitmap
		{
			get { return keypadPressedBitmap; }
		}

		/// <summary>
		/// Whether the button texts drawn from now on are bold.
		/// </summary>
		public bool FontBold
		{
			get { return fontBold; }
			set { fontBold = value; }
		}

		/// <summary>
		/// A button with text, which may carry ^superscript^ markup.
		/// </summary>
		public void DrawButton(string text, int x, int y, int width, int height, Color textColor, Color faceColor, 
			bool largeFont)
		{
			DrawFaces(x, y, width, height, faceColor);

			Font font;
			if(largeFont)
			{
				font = fontBold ? App.Fonts.Bold11 : App.Fonts.Regular11;
			}
			else if(height < 20)
			{
				font = fontBold ? App.Fonts.Bold7 : App.Fonts.Regular7;
			}
			else
			{
				font = fontBold ? App.Fonts.Bold8 : App.Fonts.Regular8;
			}

			SolidBrush textBrush = new SolidBrush(textColor);
			DrawText.DrawString(graphics, text, font, textBrush, new Rectangle(x, y, width, height), 
				ContentAlignment.MiddleCenter, false, true);
			DrawText.DrawString(pressedGraphics, text, font, pressedTextBrush, 
				new Rectangle(x + pressedOffset, y + pressedOffset, width, height), ContentAlignment.MiddleCenter, false, true);
			textBrush.Dispose();
		}

		/// <summary>
		/// A button that is an image, with its own pressed image.
		/// </summary>
		public void DrawButton(Bitmap image, Bitmap pressedImage, int x, int y)
		{
			DrawImage(graphics, image, x, y);
			DrawImage(pressedGraphics, pressedImage, x, y);
		}

		/// <summary>
		/// An image centred on a button face. imageColor is the colour of the
		/// image's drawing, which the images already carry.
		/// </summary>
		public void DrawButton(Bitmap image, Bitmap pressedImage, int x, int y, int width, int height, Color imageColor, 
			Color faceColor)
		{
			DrawFaces(x, y, width, height, faceColor);
			DrawImage(graphics, image, x + (width - image.Width) / 2, y + (height - image.Height) / 2);
			DrawImage(pressedGraphics, pressedImage, x + pressedOffset + (width - pressedImage.Width) / 2, 
				y + pressedOffset + (height - pressedImage.Height) / 2);
		}

		/// <summary>
		/// A blank button face; the keypad writes on it when it paints (the unit buttons).
		/// </summary>
		public void DrawButton(int x, int y, int width, int height, Color faceColor)
		{
			DrawFaces(x, y, width, height, faceColor);
		}

		/// <summary>
		/// Draws the rounded button in its face colour on the keypad image,
		/// and in the pressed face colour on the pressed image.
		/// </summary>
		private void DrawFaces(int x, int y, int width, int height, Color faceColor)
		{
			SolidBrush faceBrush = new SolidBrush(faceColor);
			Bitmap button = App.DrawUtilities.GetButtonImage(width, height, faceBrush, backgroundBrush, blackOutsideCorners);
			graphics.DrawImage(button, x, y, width, height);
			button.Dispose();
			faceBrush.Dispose();

			button = App.DrawUtilities.GetButtonImage(width, height, pressedFaceBrush, backgroundBrush, blackOutsideCorners);
			pressedGraphics.DrawImage(button, x, y, width, height);
			button.Dispose();
		}

		private static void DrawImage(Graphics g, Bitmap image, int x, int y)
		{
			g.DrawImage(image, new Rectangle(x, y, image.Width, image.Height), 0, 0, image.Width, image.Height, 
				GraphicsUnit.Pixel, App.ImageAttributes.Transparent);
		}
	}
}
