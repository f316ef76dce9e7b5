using System;
using System.Collections;
using System.Drawing;

using Valsara.Advantage;

namespace Valsara.Advantage
{
	/// <summary>
	/// DrawText provides static methods for drawing text onto graphic surfaces that supports
	/// wrapping and super/subscripts.
	/// </summary>
	public class DrawText
	{
		/// <summary>
		/// Limits constructor to static usage only.
		/// </summary>
		private DrawText()
		{
		}

		/// <summary>
		/// Returns the smaller font to use for super and subscripts.
		/// </summary>
		/// <param name="font"></param>
		/// <returns></returns>
		public static System.Drawing.Font GetSmallFont(System.Drawing.Font font)
		{
			// SizeInPoints is truncated, so 10.5pt takes the 10 case. Any size not listed gets the
			// 6 fonts.
			switch ((int)font.SizeInPoints)
			{
				case 15:	return (font.Bold)? App.Fonts.Bold9 : App.Fonts.Regular9;
				case 10:	return (font.Bold)? App.Fonts.Bold7 : App.Fonts.Regular7;
				case 9:		return (font.Bold)? App.Fonts.Bold7 : App.Fonts.Regular7;
				case 8:		return (font.Bold)? App.Fonts.Bold65 : App.Fonts.Regular65;
				case 18:	return (font.Bold)? App.Fonts.Bold11 : App.Fonts.Regular11;
				default:	return (font.Bold)? App.Fonts.Bold6 : App.Fonts.Regular6;
			}
		}

		#region types

		/// <summary>
		/// A string can support embedded Super/Subscripts via special character prefixes.
		/// </summary>
		private enum StringPosition
		{
			Normal,
			Super,
			Sub
		}
		
		/// <summary>
		/// A TextWordPart is a fragment of a word.
		/// </summary>
		private struct TextWordPart
		{
			public string Text;
			public StringPosition Pos;
			public SizeF Size;
			public TextWordPart(string text, StringPosition pos, SizeF size)
			{
				this.Text = text;
				this.Pos = pos;
				this.Size = size;
			}
		}

		/// <summary>
		/// A TextLine consists of a collection of TextWords and a size.
		/// </summary>
		private struct TextLine
		{
			public ArrayList TextWords;
			public SizeF Size;

			public TextLine(SizeF size)
			{
				this.Size = size;
				this.TextWords = new ArrayList();
			}

			/// <summary>
			/// Every word adds a trailing spaceWidth. The caller subtracts one when it closes the
			/// line, so Size.Width excludes the last space.
			/// </summary>
			public void AddWord(TextWord word, float spaceWidth)
			{
				this.TextWords.Add(word);
				this.Size.Width += word.Size.Width + spaceWidth;
				if (word.Size.Height > this.Size.Height)
					this.Size.Height = word.Size.Height;
			}
		}

		/// <summary>
		/// A TextWord consists of a collection of TextWordParts and a size.
		/// </summary>
		private struct TextWord
		{
			public ArrayList TextWordParts;
			public SizeF Size;

			public TextWord(SizeF size)
			{
				this.Size = size;
				this.TextWordParts = new ArrayList();
			}

			public void AddTextWordPart(Graphics g, Font font, string text, StringPosition pos)
			{
				SizeF size = g.MeasureString(text, font, 10000, StringFormat.GenericTypographic);
				this.TextWordParts.Add(new TextWordPart(text, pos, size));
				this.Size.Width += size.Width;
				if (size.Height > this.Size.Height)
					this.Size.Height = size.Height;
			}
		}

		/// <summary>
		/// A TextLineSimple is similar to a TextLine expect that
		/// it stores a string instead of a collection of TextWords.
		/// </summary>
		private struct TextLineSimple
		{
			public string Text;
			public SizeF Size;

			public TextLineSimple(string text, SizeF size)
			{
				this.Size = size;
				this.Text = text;
			}
		}

		/// <summary>
		/// Stores special super and sub script characters.
		/// </summary>
		private static char[] charsSuperSub = new char[] { '^', '|' };

		#endregion

		#region private methods

		/// <summary>
		/// Parse a string into an array of TextLines constrianed by a particular width.
		/// This method also pays attention to super and sub script characters.
		/// </summary>
		/// <param name="s"></param>
		/// <param name="g"></param>
		/// <param name="font"></param>
		/// <param name="smallFont"></param>
		/// <param name="maxLineWidth"></param>
		/// <param name="wordWrap"></param>
		/// <param name="spaceWidth"></param>
		/// <returns></returns>
		private static ArrayList ParseTextLines(string s, Graphics g, Font font, Font smallFont, float maxLineWidth, bool wordWrap, float spaceWidth)
		{
			string c;
			// Each caret or bar toggles its script. Text gathered before an opening mark is
			// flushed as Normal, even when empty, and text before the closing mark is measured in
			// smallFont.
			bool beenSuper = false;
			bool beenSub = false;
			string text = "";

			ArrayList words = new ArrayList();
			TextWord word = new TextWord(new SizeF(0,0));

			for (int i = 0; i < s.Length; i++)
			{
				c = s.Substring(i, 1);
				switch (c)
				{
					case "^":
						if (beenSuper)
						{
							beenSuper = false;
							word.AddTextWordPart(g, smallFont, text, StringPosition.Super);
							text = "";
						}
						else
						{
							beenSuper = true;
							word.AddTextWordPart(g, font, text, StringPosition.Normal);
							text = "";
						}
						break;
					case "|":
						if (beenSub)
						{
							beenSub = false;
							word.AddTextWordPart(g, smallFont, text, StringPosition.Sub);
							text = "";
						}
						else
						{
							beenSub = true;
							word.AddTextWordPart(g, font, text, StringPosition.Normal);
							text = "";
						}
						break;
					case " ":
						if (beenSuper || beenSub)
						{
							// Spaces inside a script stay in the part, so a script never splits a
							// word.
							text += c;
						}
						else
						{
							if (text.Length > 0)
							{
								word.AddTextWordPart(g, font, text, StringPosition.Normal);
								text = "";
							}

							if (word.TextWordParts.Count > 0)
							{
								// TextWord is a struct whose part list is shared by reference.
								// Once it is stored, a new TextWord must be started, or later
								// parts would join the stored list while the stored Size stays
								// stale.
								words.Add(word);
								word = new TextWord(new SizeF(0,0));
							}
						}
						break;
					default:
						text += c;
						break;
				}
			}

			// An unclosed script at the end is flushed as Normal text in the large font.
			if (text.Length > 0)
			{
				word.AddTextWordPart(g, font, text, StringPosition.Normal);
			}

			if (word.TextWordParts.Count > 0)
			{
				words.Add(word);
			}

			ArrayList lines = new ArrayList();
			TextLine line = new TextLine(new SizeF(0,0));

			for (int i = 0; i < words.Count; i++)
			{
				word = (TextWord)words[i];

				// An empty line always takes the word, so a word wider than maxLineWidth sits
				// alone on its own line. Any other word must fit strictly.
				if ((line.Size.Width == 0) || ((line.Size.Width + word.Size.Width) < maxLineWidth))
				{
					line.AddWord(word, spaceWidth);
				}
				else
				{
					if (wordWrap)
					{
						line.Size.Width -= spaceWidth;
						lines.Add(line);
						line = new TextLine(new SizeF(0,0));
						line.AddWord(word, spaceWidth);
					}
					else
					{
						// Without wrapping, the first word that does not fit and every word after
						// it are dropped.
						break;
					}
				}

			}

			// The last line is added even if no word reached it, so the result always holds at
			// least one line. DrawString reads lines[0] relying on this.
			line.Size.Width -= spaceWidth;
			lines.Add(line);
			return lines;
		}

		/// <summary>
		/// Parses a string into an array of TextLines constrianed by a particular width.
		/// </summary>
		/// <param name="s"></param>
		/// <param name="g"></param>
		/// <param name="font"></param>
		/// <param name="maxLineWidth"></param>
		/// <returns></returns>
		private static ArrayList ParseTextLines(string s, Graphics g, Font font, float maxLineWidth)
		{
			string text;
			int lastIndex;
			ArrayList lines = new ArrayList();

			// Each pass takes the whole rest and cuts it at the last space until it fits. With no
			// space left, the overlong text is kept whole. Every pass consumes at least one
			// character, so the loop ends; an empty string gives no lines.
			while (s.Length > 0)
			{
				text = s;
				SizeF size = g.MeasureString(text.Trim(), font, 10000, StringFormat.GenericTypographic);
				if (size.Width > maxLineWidth)
				{
					text = s;
					lastIndex = text.LastIndexOf(" ");
					if (lastIndex > 0)
					{
						while ((lastIndex > 0) && (size.Width > maxLineWidth))
						{
							text = text.Substring(0, lastIndex);
							size = g.MeasureString(text.Trim(), font, 10000, StringFormat.GenericTypographic);
							lastIndex = text.LastIndexOf(" ");
						}
					}
				}

				lines.Add(new TextLineSimple(text.Trim(), size));
				// The space where the text was cut stays at the start of the rest and is trimmed
				// when that line is measured.
				s = s.Substring(text.Length);
			}			

			return lines;
		}

		#endregion

		#region public methods

		/// <summary>
		/// Draws a string onto a Graphics surface.  This method supports wrapping and
		/// super & sub script characters (^|).  If OffsetScripts is true, then the
		/// super/subscripts will be offset by 1 pixel.  This is usefull when printing
		/// onto light colored background.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="s"></param>
		/// <param name="font"></param>
		/// <param name="brush"></param>
		/// <param name="rect"></param>
		/// <param name="align"></param>
		/// <param name="wordWrap"></param>
		/// <param name="offsetScripts"></param>
		/// <returns>Returns the height of the drawn text</returns>
		public static float DrawString(Graphics g, string s, Font font, SolidBrush brush, Rectangle rect, Enums.ContentAlignment align, bool wordWrap, bool offsetScripts)
		{
			Font smallFont = DrawText.GetSmallFont(font);
			
			float 
				posY = 0, 
				posX = 0,
				fullHeight;

			// With the typographic format a lone or trailing space measures as zero width, so the
			// space is taken as the width of "x x" minus "xx".
			float spaceWidth = g.MeasureString("x x", font, 10000, StringFormat.GenericTypographic).Width - g.MeasureString("xx", font, 10000, StringFormat.GenericTypographic).Width;

			if (s.IndexOfAny(charsSuperSub) > -1)
			{
				ArrayList lines = ParseTextLines(s, g, font, smallFont, rect.Width, wordWrap, spaceWidth);
				// Every line is spaced by the first line's height plus one pixel. The returned
				// height is the line count times that.
				float SubOffset = ((TextLine)lines[0]).Size.Height + 1;
				fullHeight = lines.Count * SubOffset;

				switch (align)
				{
					case Enums.ContentAlignment.BottomCenter:
					case Enums.ContentAlignment.BottomLeft:
					case Enums.ContentAlignment.BottomRight:
						// Top alignments keep posY at 0. A block taller than rect gets a negative
						// posY and starts above it.
						posY = rect.Height - fullHeight;
						break;
					case Enums.ContentAlignment.MiddleCenter:
					case Enums.ContentAlignment.MiddleLeft:
					case Enums.ContentAlignment.MiddleRight:
						posY = (rect.Height - fullHeight) / 2;
						break;
				}

				for (int l = 0; l < lines.Count; l++)
				{
					TextLine line = (TextLine)lines[l];
					switch (align)
					{
						case Enums.ContentAlignment.BottomLeft:
						case Enums.ContentAlignment.MiddleLeft:
						case Enums.ContentAlignment.TopLeft:
							posX = 0;
							break;
						case Enums.ContentAlignment.BottomCenter:
						case Enums.ContentAlignment.MiddleCenter:
						case Enums.ContentAlignment.TopCenter:
							posX = (rect.Width - line.Size.Width) / 2;
							break;
						case Enums.ContentAlignment.BottomRight:
						case Enums.ContentAlignment.MiddleRight:
						case Enums.ContentAlignment.TopRight:
							posX = rect.Width - line.Size.Width;
							break;
					}

					for (int w = 0; w < line.TextWords.Count; w++)
					{
						TextWord word = (TextWord)line.TextWords[w];
						for (int p = 0; p < word.TextWordParts.Count; p++)
						{
							TextWordPart part = (TextWordPart)word.TextWordParts[p];
							switch (part.Pos)
							{
								case StringPosition.Normal:
									// A part that fails to draw is skipped, yet posX still
									// advances by its measured width so later parts keep their
									// places.
									try
									{
										g.DrawString(part.Text, font, brush, rect.X + posX, rect.Y + posY, StringFormat.GenericTypographic);
									}
									catch
									{
									}
									break;
								case StringPosition.Super:
									try
									{
										g.DrawString(part.Text, smallFont, brush, rect.X + posX, rect.Y + posY - ((offsetScripts)? 1 : 0), StringFormat.GenericTypographic);
									}
									catch
									{
									}
									break;
								case StringPosition.Sub:
									try
									{
										// Subscripts are bottom-aligned to the line slot and
										// superscripts share the line top. offsetScripts moves
										// each outward by one pixel.
										g.DrawString(part.Text, smallFont, brush, rect.X + posX, rect.Y + posY + SubOffset - part.Size.Height + ((offsetScripts)? 1 : 0), StringFormat.GenericTypographic);
									}
									catch
									{
									}
									break;
							}

							posX += part.Size.Width;
						}
						posX += spaceWidth;
					}
					posY += SubOffset;
				}
			}
			else
			{
				// doesn't have super/sub script
				if (wordWrap)
				{
					ArrayList lines = ParseTextLines(s, g, font, rect.Width);
					// All simple lines are taken as the first line's height. With no lines the
					// height is 0.
					fullHeight = (lines.Count > 0) ? ((TextLineSimple)lines[0]).Size.Height * lines.Count : 0;

					switch (align)
					{
						case Enums.ContentAlignment.BottomCenter:
						case Enums.ContentAlignment.BottomLeft:
						case Enums.ContentAlignment.BottomRight:
							posY = rect.Height - fullHeight;
							break;
						case Enums.ContentAlignment.MiddleCenter:
						case Enums.ContentAlignment.MiddleLeft:
						case Enums.ContentAlignment.MiddleRight:
							posY = (rect.Height - fullHeight) / 2;
							break;
					}

					for (int l = 0; l < lines.Count; l++)
					{
						TextLineSimple line = (TextLineSimple)lines[l];
						switch (align)
						{
							case Enums.ContentAlignment.BottomLeft:
							case Enums.ContentAlignment.MiddleLeft:
							case Enums.ContentAlignment.TopLeft:
								posX = 0;
								break;
							case Enums.ContentAlignment.BottomCenter:
							case Enums.ContentAlignment.MiddleCenter:
							case Enums.ContentAlignment.TopCenter:
								posX = (rect.Width - line.Size.Width) / 2;
								break;
							case Enums.ContentAlignment.BottomRight:
							case Enums.ContentAlignment.MiddleRight:
							case Enums.ContentAlignment.TopRight:
								posX = rect.Width - line.Size.Width;
								break;
						}

						g.DrawString(line.Text, font, brush, rect.X + posX, rect.Y + posY, StringFormat.GenericTypographic);
						posY += line.Size.Height;
					}
				}
				else
				{
					SizeF size = g.MeasureString(s, font, 10000, StringFormat.GenericTypographic);
					fullHeight = size.Height;
					switch (align)
					{
						case Enums.ContentAlignment.BottomCenter:
						case Enums.ContentAlignment.BottomLeft:
						case Enums.ContentAlignment.BottomRight:
							posY = rect.Height - fullHeight;
							break;
						case Enums.ContentAlignment.MiddleCenter:
						case Enums.ContentAlignment.MiddleLeft:
						case Enums.ContentAlignment.MiddleRight:
							// Only this path floors the middle offset to a whole pixel.
							posY = (float)Math.Floor((rect.Height - fullHeight) / 2);
							break;
					}

					switch (align)
					{
						case Enums.ContentAlignment.BottomCenter:
						case Enums.ContentAlignment.MiddleCenter:
						case Enums.ContentAlignment.TopCenter:
							posX = (rect.Width - size.Width) / 2;
							break;
						case Enums.ContentAlignment.BottomRight:
						case Enums.ContentAlignment.MiddleRight:
						case Enums.ContentAlignment.TopRight:
							posX = rect.Width - size.Width;
							break;
					}

					g.DrawString(s, font, brush, rect.X + posX, rect.Y + posY, StringFormat.GenericTypographic);
				}
			}

			return fullHeight;
		}

		#endregion
	}
}
