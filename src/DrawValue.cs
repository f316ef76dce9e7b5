/*
 * Draws DimensionalValue readings with GDI+ and builds their plain-text forms. The value's text is
 * split on the decimal separator into fields, which become scientific notation, clock-style times,
 * stacked fractions or feet-and-inch forms. RenderDimensionalValue picks a render mode from the
 * unit symbol and the value's flags, then lays the pieces out left to right from the rectangle's
 * left edge or right to left from its right edge. It calls RenderUnits for the unit symbol and
 * RenderActivePart to highlight the field being edited. The two Convert methods turn the split
 * fields into one-line fraction text, and CleanupDisplayText applies the same conversions without
 * drawing. App settings, separator, negative sign and brushes are read directly on every call, so
 * the output follows them.
 */
using System;
using System.Drawing;
using ContentAlignment = Valsara.Advantage.Enums.ContentAlignment;

namespace Valsara.Advantage
{
  /// <summary>
  /// Has only static methods and no fields, so nothing is kept between calls; every drawing goes to
  /// the Graphics passed in.
  /// </summary>
  public class DrawValue
  {
    /// <summary>
    /// Draws a unit symbol at (left, top), or inside a rectangle when the symbol contains a caret.
    /// A symbol of exactly "DEC" is never drawn.
    /// </summary>
    public static void RenderUnits(string units, Rectangle displayRect, Graphics graphics, bool leftJustified, float left, float top, Font displayFont, SolidBrush brush)
    {
      // Both branches of this test take the same steps, so leftJustified does not change where or
      // how the units appear.
      if (leftJustified)
      {
        // IndexOf greater than zero means a caret at position 0 does not count; such a symbol
        // takes the plain DrawString path.
        if (units.IndexOf("^") > 0)
        {
          // The rectangle starts at displayRect.Left plus left and is narrowed by left so it ends
          // at the original right edge; its top is displayRect.Top, and the top argument is not
          // used on this path.
          Rectangle normRect = new Rectangle((int) (left + displayRect.Left), displayRect.Top, (int) (displayRect.Width - left), displayRect.Height);
          DrawText.DrawString(graphics, units, displayFont, brush, normRect, ContentAlignment.TopLeft, false, false);
        }
        else if (units != "DEC")
          graphics.DrawString(units, displayFont, brush, left, top);
      }
      else if (units.IndexOf("^") > 0)
      {
        Rectangle normRect = new Rectangle((int) (left + displayRect.Left), displayRect.Top, (int) (displayRect.Width - left), displayRect.Height);
        DrawText.DrawString(graphics, units, displayFont, brush, normRect, ContentAlignment.TopLeft, false, false);
      }
      else
      {
        // Units equal to "DEC" return without drawing anything.
        if (!(units != "DEC"))
          return;
        graphics.DrawString(units, displayFont, brush, left, top);
      }
    }

    /// <summary>
    /// Splits on every character of the decimal separator string and forwards to the array
    /// overload, which sees a fresh array.
    /// </summary>
    public static string ConvertDecimalDelimitedToNumberFraction(string renderString, ref int fractionDenominator)
    {
      // A value such as "5.3.16" with "." as separator becomes ["5", "3", "16"].
      string[] parts = renderString.Split(App.NumberDecimalSeparator.ToCharArray());
      return DrawValue.ConvertDecimalDelimitedToNumberFraction(parts, ref fractionDenominator);
    }

    /// <summary>
    /// Builds whole-and-fraction text from three fields (whole, numerator, denominator) or four
    /// (feet, inches, numerator, denominator). With three fields ["5", "3", "16"], "5" is kept and
    /// the fraction is joined with a dash, giving "5-3/16". Fewer than three fields throws on
    /// indexing.
    /// </summary>
    public static string ConvertDecimalDelimitedToNumberFraction(string[] parts, ref int fractionDenominator)
    {
      string result = "";
      string wholeNumber;
      string numerator;
      string denominator;
      // Four fields means a feet value; parts[0] is feet and is added only at the end.
      if (parts.Length > 3)
      {
        wholeNumber = parts[1];
        numerator = parts[2];
        // A negative numerator loses its sign and the sign moves onto parts[0], which changes the
        // caller's array: ["6", "0", "-1", "2"] leaves parts[0] as "-6".
        if (numerator.Substring(0, 1) == App.NegativeSign)
        {
          numerator = numerator.Substring(1, numerator.Length - 1);
          if (parts[0].Substring(0, 1) != App.NegativeSign)
            parts[0] = "-" + parts[0];
        }
        denominator = parts[3];
      }
      else
      {
        wholeNumber = parts[0];
        numerator = parts[1];
        denominator = parts[2];
      }
      // Zero whole inches are kept only in the four-field form and only when RemoveZeroInches is
      // off.
      bool keepZeroInches = parts.Length > 3 && !App.Settings.RemoveZeroInches;
      // The && binds first, so a whole part of "0" or negative zero is dropped unless
      // keepZeroInches is true.
      if (wholeNumber != "0" && wholeNumber != App.NegativeSign + "0" || keepZeroInches)
        result = wholeNumber;
      if (numerator != "0")
      {
        if (result != "")
          result += "-";
        string fractionText = result + numerator + "/";
        // A denominator field of "0" is replaced by fractionDenominator: ["2", "1", "0"] with
        // fractionDenominator 4 gives "2-1/4". The ref value is read here and never assigned.
        result = !(denominator != "0") ? fractionText + fractionDenominator.ToString().Trim() : fractionText + denominator;
      }
      // A negative-zero whole part was left out above, so its sign is put back in front: ["-0",
      // "1", "2"] gives "-1/2".
      if (wholeNumber == App.NegativeSign + "0")
        result = "-" + result;
      if (parts.Length > 3)
      {
        // Negative-zero feet add only the sign, with no feet mark.
        if (parts[0] == App.NegativeSign + "0")
          result = App.NegativeSign + result;
        else
        {
          // With ["6", "0", "1", "2"] and RemoveZeroInches on, the inches text "1/2" becomes "
          // 1/2" and then "6' 1/2"; with the setting off it becomes "6' 0-1/2".
          if (result.Length > 0)
            result = " " + result;
          if (parts[0] != "0")
            result = parts[0] + "'" + result;
        }
      }
      // When every part was dropped, as with ["0", "0", "8"], the result is "0" and never empty.
      if (result == "")
        result = "0";
      return result;
    }

    /// <summary>
    /// Adds an inch mark to the fraction text unless the text ends with the feet mark. Three fields
    /// ["5", "3", "16"] give "5-3/16\"". Four fields ["6", "0", "0", "0"] with RemoveZeroInches on
    /// give "6'" with no inch mark.
    /// </summary>
    public static string ConvertDecimalDelimitedToFeetInchFraction(string[] parts, ref int fractionDenominator)
    {
      string str = DrawValue.ConvertDecimalDelimitedToNumberFraction(parts, ref fractionDenominator).Trim();
      // The converter never returns an empty string, so taking the last character is always in
      // range.
      if (str.Substring(str.Length - 1, 1) != "'")
        str += "\"";
      return str;
    }

    /// <summary>
    /// Convenience overloads supply an empty label and wordWrap false and return the full
    /// overload's result.
    /// </summary>
    public static float RenderDimensionalValue(DimensionalValue dv, Rectangle displayRect, Graphics graphics, bool drawUnits, bool leftJustified, bool fractionDisplay, Font displayFont, SolidBrush brush)
    {
      return DrawValue.RenderDimensionalValue("", dv, displayRect, graphics, drawUnits, leftJustified, fractionDisplay, displayFont, brush, false);
    }

    public static float RenderDimensionalValue(string labelText, DimensionalValue dv, Rectangle displayRect, Graphics graphics, bool drawUnits, bool leftJustified, bool fractionDisplay, Font displayFont, SolidBrush brush)
    {
      return DrawValue.RenderDimensionalValue(labelText, dv, displayRect, graphics, drawUnits, leftJustified, fractionDisplay, displayFont, brush, false);
    }

    public static float RenderDimensionalValue(DimensionalValue dv, Rectangle displayRect, Graphics graphics, bool drawUnits, bool leftJustified, bool fractionDisplay, Font displayFont, SolidBrush brush, bool wordWrap)
    {
      return DrawValue.RenderDimensionalValue("", dv, displayRect, graphics, drawUnits, leftJustified, fractionDisplay, displayFont, brush, wordWrap);
    }

    /// <summary>
    /// Draws one value in the given rectangle and returns the measured text width. The width is set
    /// only by the plain or caret text paths, so the stacked fraction and scientific layouts return
    /// 0. Any exception is caught and the width reached so far is returned.
    /// </summary>
    public static float RenderDimensionalValue(string labelText, DimensionalValue dv, Rectangle displayRect, Graphics graphics, bool drawUnits, bool leftJustified, bool fractionDisplay, Font displayFont, SolidBrush brush, bool wordWrap)
    {
      float renderedWidth = 0.0f;
      try
      {
        // Render mode 0 draws text, 1 draws editable scientific notation, 2 a stacked fraction
        // with units, 3 a stacked fraction in inches, and 4 feet, inches and a stacked fraction.
        int renderMode = 0;
        // The label is prepended before splitting, so parts[0] and any text comparison below
        // include the label.
        string valueText = labelText + dv.ToString();
        // These two exact strings draw nothing and return 0.
        if (valueText == "REM: 0.0.1000" || valueText == "REM: 0.0.0.1000")
          return 0.0f;
        string unitSymbol = "";
        string lowerSymbol = "";
        // Without a unit definition, a zero SI value blanks the text, label included.
        if (dv.UnitDefinition != null)
        {
          unitSymbol = dv.UnitSymbol;
          lowerSymbol = dv.UnitDefinition.Symbol.ToLower();
        }
        else if (dv.SIValue == 0.0)
          valueText = "";
        // Carets are removed only for measuring the unit width; the caret version is still passed
        // to RenderUnits.
        string plainUnitSymbol = unitSymbol.Replace("^", "");
        // The fields come from the text before any later rewrite, so the time and label rewrites
        // below change valueText but not parts.
        string[] parts = valueText.Split(App.NumberDecimalSeparator.ToCharArray());
        string timesTen = "×10";
        bool editable = dv.Editable;
        // Editable values are drawn in blue whatever brush was passed; normalBrush below captures
        // this blue for restoring after highlights.
        if (editable)
          brush = App.Brushes.Blue;
        bool showEditPosition = false;
        // Binary, hex and octal symbols skip all reformatting and stay in mode 0.
        switch (lowerSymbol)
        {
          case "bin":
          case "hex":
          case "oct":
            break;
          default:
            if (dv.UnitDefinition != null)
            {
              if (dv.DisplayAsDecimal)
              {
                // Scientific text is recognised by an "X" after the first character.
                if (valueText.IndexOf("X") > 0)
                {
                  if (editable)
                  {
                    // Editable values are drawn piecewise in mode 1, so the fields are re-split on
                    // "X" into mantissa and exponent.
                    renderMode = 1;
                    parts = valueText.Split('X');
                  }
                  else
                  {
                    // "1.5X3" becomes "1.5X^3^" and then "1.5×10^3^", so the exponent sits between
                    // carets and the default branch sends it to DrawText.DrawString.
                    valueText = valueText.Replace("X", "X^") + "^";
                    valueText = valueText.Replace("X", timesTen);
                  }
                }
              }
              else
              {
                // Field highlighting is used only on this non-decimal path and only for editable
                // values.
                showEditPosition = editable;
                switch (lowerSymbol)
                {
                  case "deg":
                    break;
                  case "hr":
                  case "min":
                  case "s":
                    if (App.Settings.DisplayMillisecondsOnTimeValues)
                    {
                      int lastSeparatorIndex = valueText.LastIndexOf(App.NumberDecimalSeparator);
                      if (lastSeparatorIndex > 1)
                      {
                        valueText = valueText.Substring(0, lastSeparatorIndex).Replace(App.NumberDecimalSeparator, ":") + valueText.Substring(lastSeparatorIndex);
                        break;
                      }
                      else
                        break;
                    }
                    else
                    {
                      // Without milliseconds every separator becomes a colon: "1.30.15" becomes
                      // "1:30:15".
                      valueText = valueText.Replace(App.NumberDecimalSeparator, ":");
                      break;
                    }
                  case "in":
                    // Inches are stacked in mode 3 when fractions are on and the text does not
                    // start with zero whole and zero numerator; otherwise they become one-line
                    // text, so "0.0.16" renders as "0\"".
                    if (fractionDisplay && ((editable || dv.DisplayAsDecimal) || !(valueText.Substring(0, 4) == "0" + App.NumberDecimalSeparator + "0" + App.NumberDecimalSeparator)))
                    {
                      renderMode = 3;
                      break;
                    }
                    // The ref passes the value's fd field as the default denominator.
                    valueText = DrawValue.ConvertDecimalDelimitedToFeetInchFraction(parts, ref dv.fd);
                    break;
                  case "ft":
                    if (fractionDisplay && (editable || dv.DisplayAsDecimal || !(valueText.Substring(1, 5) == App.NumberDecimalSeparator + "0" + App.NumberDecimalSeparator + "0" + App.NumberDecimalSeparator)))
                    {
                      renderMode = 4;
                      break;
                    }
                    valueText = DrawValue.ConvertDecimalDelimitedToFeetInchFraction(parts, ref dv.fd);
                    break;
                  default:
                    // Other units follow the inch rule but use mode 2, which draws the unit symbol
                    // after the fraction.
                    if (fractionDisplay && ((editable || dv.DisplayAsDecimal) || !(valueText.Substring(0, 4) == "0" + App.NumberDecimalSeparator + "0" + App.NumberDecimalSeparator)))
                    {
                      renderMode = 2;
                      break;
                    }
                    valueText = DrawValue.ConvertDecimalDelimitedToNumberFraction(parts, ref dv.fd);
                    break;
                }
              }
            }
            break;
        }
        // Strips a leading zero that follows the label. Modes 1 to 4 draw from parts, not
        // valueText, so this affects only the text paths.
        if (labelText.Length > 0)
        {
          // "W: 0' 0-1/2\"" first becomes "W:  0-1/2\"" and then "W: 1/2\"".
          if (valueText.IndexOf(labelText + "0'") >= 0)
          {
            valueText = valueText.Replace(labelText + "0'", labelText);
            if (valueText.IndexOf(labelText + " 0-") >= 0)
              valueText = valueText.Replace(labelText + " 0-", labelText);
          }
          else
          {
            // "W: 0-3/4\"" becomes "W: 3/4\"", and a bare leading zero is dropped, so "W: 0.5"
            // would become "W: .5".
            if (valueText.IndexOf(labelText + "0-") >= 0)
              valueText = valueText.Replace(labelText + "0-", labelText);
            else if (valueText.IndexOf(labelText + "0") >= 0)
              valueText = valueText.Replace(labelText + "0", labelText);
            else if (valueText.IndexOf(labelText + " 0-") >= 0)
              valueText = valueText.Replace(labelText + " 0-", labelText);
          }
        }
        // Pixel gap between the value and its units.
        int unitSpacing = 3;
        SizeF sizeF = graphics.MeasureString("9", displayFont);
        // Half the space left over after one digit's height, used to centre text vertically in the
        // rectangle.
        float verticalMargin = (displayRect.Height - sizeF.Height) / 2f;
        bool showUnits = true;
        SolidBrush normalBrush = brush;
        // "dec" never shows units; feet and inches show them only in decimal display, since the
        // fraction layouts draw their own foot and inch marks.
        switch (lowerSymbol)
        {
          case "dec":
            showUnits = false;
            break;
          case "ft":
          case "in":
            showUnits = dv.DisplayAsDecimal;
            break;
        }
        int editPosition = dv.EditPosition;
        int fontPoints = (int) displayFont.SizeInPoints;
        // Fonts above 15 points with text over 11 characters switch to Tahoma three points
        // smaller; that font is created here and disposed at the end.
        Font valueFont = fontPoints <= 15 || valueText.Length <= 11 ? displayFont : new Font("Tahoma", fontPoints - 3, displayFont.Style);
        Font smallFont = DrawText.GetSmallFont(valueFont);
        switch (renderMode)
        {
          case 1:
            // Left-justified scientific notation draws mantissa, "×10" and a small-font exponent
            // left to right on one baseline, in displayFont rather than valueFont.
            if (leftJustified)
            {
              string mantissa = parts[0];
              sizeF = graphics.MeasureString(mantissa, displayFont);
              float bottom = (displayRect.Bottom - sizeF.Height - verticalMargin);
              graphics.DrawString(mantissa, displayFont, brush, displayRect.Left, bottom);
              float timesTenX = displayRect.Left + sizeF.Width;
              sizeF = graphics.MeasureString(timesTen, displayFont);
              graphics.DrawString(timesTen, displayFont, brush, timesTenX, bottom);
              float exponentX = timesTenX + sizeF.Width;
              string exponent = parts[1];
              sizeF = graphics.MeasureString(exponent, smallFont);
              graphics.DrawString(exponent, smallFont, brush, exponentX, bottom);
              if (!drawUnits || !showUnits)
                break;
              // Units start after the exponent plus the unit gap.
              float left = exponentX + sizeF.Width + unitSpacing;
              DrawValue.RenderUnits(unitSymbol, displayRect, graphics, leftJustified, left, bottom, displayFont, brush);
              break;
            }
            // Right-justified scientific notation is laid out right to left: units, then exponent,
            // "×10" and mantissa, each placed against the previous piece's left edge.
            float scientificRight = displayRect.Right;
            sizeF = graphics.MeasureString(plainUnitSymbol, valueFont);
            float scientificBottom = (displayRect.Bottom - sizeF.Height - verticalMargin);
            if (drawUnits && showUnits && unitSymbol.Length > 0)
            {
              scientificRight -= sizeF.Width;
              DrawValue.RenderUnits(unitSymbol, displayRect, graphics, leftJustified, scientificRight, scientificBottom, valueFont, brush);
              scientificRight -= (unitSpacing);
            }
            sizeF = graphics.MeasureString(parts[1], smallFont);
            float exponentLeft = (scientificRight - sizeF.Width);
            graphics.DrawString(parts[1], smallFont, brush, exponentLeft, scientificBottom);
            sizeF = graphics.MeasureString(timesTen, valueFont);
            // The "×10" is moved 4 pixels right so it overlaps the exponent's left edge.
            float timesTenLeft = exponentLeft - (sizeF.Width - 4f);
            graphics.DrawString(timesTen, valueFont, brush, timesTenLeft, scientificBottom);
            sizeF = graphics.MeasureString(parts[0], valueFont);
            float mantissaLeft;
            // At 9 points or less the mantissa overlaps "×10" by 2 pixels; larger fonts move it
            // left by its width minus 5, so the overlap is 5 pixels.
            if (valueFont.SizeInPoints <= 9.0)
            {
              mantissaLeft = timesTenLeft - (sizeF.Width - 2f);
            }
            else
            {
              timesTenLeft -= sizeF.Width - 5f;
              mantissaLeft = timesTenLeft;
            }
            graphics.DrawString(parts[0], valueFont, brush, mantissaLeft, scientificBottom);
            break;
          case 2:
          case 3:
            if (leftJustified)
            {
              // A negative numerator has its sign moved onto the whole part, which becomes
              // negative zero: ["0", "-3", "8"] becomes ["-0", "3", "8"], and any other whole
              // value is replaced.
              if (parts[1].Substring(0, 1) == App.NegativeSign)
              {
                parts[1] = Convert.ToString(Math.Abs(Convert.ToInt32(parts[1])));
                parts[0] = App.NegativeSign + "0";
              }
              float x = displayRect.Left;
              sizeF = graphics.MeasureString(parts[0], displayFont);
              float bottom = (displayRect.Bottom - sizeF.Height - verticalMargin);
              // Editable values always show the whole part; negative zero shows only the sign but
              // advances by the width of the full "-0"; a plain "0" is skipped.
              if (editable)
              {
                graphics.DrawString(parts[0], displayFont, brush, x, bottom);
                x += sizeF.Width;
              }
              else if (parts[0] == App.NegativeSign + "0")
              {
                graphics.DrawString(App.NegativeSign, displayFont, brush, x, bottom);
                x += sizeF.Width;
              }
              else if (parts[0] != "0")
              {
                graphics.DrawString(parts[0], displayFont, brush, x, bottom);
                x += sizeF.Width;
              }
              // The non-short-circuit | gives the same result here as ||; the fraction is drawn
              // when the numerator is nonzero or the value is editable.
              if (parts[1] != "0" | editable)
              {
                // A "0" denominator is replaced by the value's fractionDenominator before
                // measuring.
                if (parts[2] == "0")
                  parts[2] = dv.fractionDenominator.ToString();
                sizeF = graphics.MeasureString(parts[1], smallFont);
                float numeratorWidth = sizeF.Width;
                sizeF = graphics.MeasureString(parts[2], smallFont);
                float denominatorWidth = sizeF.Width;
                // The box is the wider field plus 2 pixels: numerator width 6 and denominator 12
                // give 14, so the numerator is offset 4 and the denominator 1 to centre both.
                float fractionWidth = numeratorWidth <= denominatorWidth ? denominatorWidth + 2f : numeratorWidth + 2f;
                graphics.DrawString(parts[1], smallFont, brush, x + (fractionWidth / 2f - numeratorWidth / 2f), bottom - 2f);
                graphics.DrawString(parts[2], smallFont, brush, x + (fractionWidth / 2f - denominatorWidth / 2f), bottom + 2f);
                // The bar is drawn at the rectangle's vertical middle, between the numerator
                // raised 2 pixels and the denominator lowered 2.
                int y = displayRect.Height / 2 + displayRect.Top;
                graphics.DrawLine(Pens.Black, (int) x, y, (int) (x + fractionWidth), y);
                x += fractionWidth;
              }
              // Mode 2 ends with units when both flags allow; mode 3 always ends with an inch
              // mark, even when drawUnits is false.
              if (drawUnits && renderMode == 2)
              {
                if (!showUnits)
                  break;
                float left = x + unitSpacing;
                DrawValue.RenderUnits(unitSymbol, displayRect, graphics, leftJustified, left, bottom, displayFont, brush);
                break;
              }
              if (renderMode != 3)
                break;
              graphics.DrawString("\"", displayFont, brush, x, bottom);
              break;
            }
            // The right-justified fraction is built from the right edge inward; fractionRight
            // tracks the left edge of what has been drawn so far.
            float fractionRight = displayRect.Right;
            sizeF = graphics.MeasureString(plainUnitSymbol, displayFont);
            float fractionBottom = (displayRect.Bottom - sizeF.Height - verticalMargin);
            // Mode 2 reserves the unit width and gap at the far right; mode 3 reserves the inch
            // mark instead.
            if (drawUnits && renderMode == 2)
            {
              if (showUnits)
              {
                fractionRight -= sizeF.Width;
                DrawValue.RenderUnits(unitSymbol, displayRect, graphics, leftJustified, fractionRight, fractionBottom, displayFont, brush);
                fractionRight -= (unitSpacing);
              }
            }
            else if (renderMode == 3)
            {
              sizeF = graphics.MeasureString("\"", displayFont);
              fractionRight -= (sizeF.Width);
              graphics.DrawString("\"", displayFont, brush, fractionRight, fractionBottom);
            }
            // The negative-sign move happens only inside this block, so a fraction that is not
            // drawn leaves the whole part unchanged.
            if (parts[1] != "0" | editable)
            {
              if (parts[2] == "0")
                parts[2] = dv.fractionDenominator.ToString();
              if (parts[1].Substring(0, 1) == App.NegativeSign)
              {
                parts[1] = Convert.ToString(Math.Abs(Convert.ToInt32(parts[1])));
                parts[0] = App.NegativeSign + "0";
              }
              sizeF = graphics.MeasureString(parts[1], smallFont);
              float numeratorWidth = sizeF.Width;
              sizeF = graphics.MeasureString(parts[2], smallFont);
              float denominatorWidth = sizeF.Width;
              float fractionWidth = numeratorWidth <= denominatorWidth ? denominatorWidth : numeratorWidth;
              // Edit position 1 draws the numerator in red, and the brush is restored right after,
              // so later parts keep the normal colour.
              if (showEditPosition && editPosition == 1)
                brush = App.Brushes.Red;
              graphics.DrawString(parts[1], smallFont, brush, (float) (fractionRight - (double) fractionWidth + ((double) fractionWidth / 2.0 - (double) numeratorWidth / 2.0)), fractionBottom - 2f);
              if (showEditPosition && editPosition == 1)
                brush = normalBrush;
              if (showEditPosition && editPosition == 2)
                brush = App.Brushes.Red;
              // The denominator is placed from the rectangle's bottom, its height minus 3 pixels
              // up, not from fractionBottom; edit position 2 draws it red.
              graphics.DrawString(parts[2], smallFont, brush, (float) (fractionRight - (double) fractionWidth + ((double) fractionWidth / 2.0 - (double) denominatorWidth / 2.0)), (float) (displayRect.Bottom - ((double) sizeF.Height - 3.0)));
              if (showEditPosition && editPosition == 2)
                brush = normalBrush;
              fractionRight -= fractionWidth;
              // This bar sits one pixel above the middle, and this box has no 2-pixel padding.
              int y = displayRect.Height / 2 + displayRect.Top - 1;
              graphics.DrawLine(Pens.Black, (int) fractionRight, y, (int) (fractionRight + fractionWidth), y);
            }
            // Edit position 0 reds the whole part, the last thing drawn, so the brush is not
            // restored.
            if (showEditPosition && editPosition == 0)
              brush = App.Brushes.Red;
            sizeF = graphics.MeasureString(parts[0], displayFont);
            float wholeLeft = (fractionRight - sizeF.Width);
            if (editable)
              graphics.DrawString(parts[0], displayFont, brush, wholeLeft, fractionBottom);
            else if (parts[0] == App.NegativeSign + "0")
              graphics.DrawString(App.NegativeSign, displayFont, brush, wholeLeft, fractionBottom);
            else if (parts[0] != "0")
              graphics.DrawString(parts[0], displayFont, brush, wholeLeft, fractionBottom);
            break;
          case 4:
            // Records whether any inch field was drawn, to decide on the inch mark and on moving
            // left past the inches.
            bool inchesDrawn = false;
            if (leftJustified)
            {
              // Negative inches or a negative numerator lose their sign and turn the feet into
              // negative zero.
              if (parts[1].Substring(0, 1) == App.NegativeSign)
              {
                parts[1] = Convert.ToString(Math.Abs(Convert.ToInt32(parts[1])));
                parts[0] = App.NegativeSign + "0";
              }
              if (parts[2].Substring(0, 1) == App.NegativeSign)
              {
                parts[2] = Convert.ToString(Math.Abs(Convert.ToInt32(parts[2])));
                parts[0] = App.NegativeSign + "0";
              }
              float x = displayRect.Left;
              // Feet are measured with the "' " suffix, so negative zero advances by the width of
              // "-0' " even though only the sign is drawn.
              sizeF = graphics.MeasureString(parts[0] + "' ", displayFont);
              float bottom = (displayRect.Bottom - sizeF.Height - verticalMargin);
              if (editable)
              {
                graphics.DrawString(parts[0] + "' ", displayFont, brush, x, bottom);
                x += sizeF.Width;
              }
              else if (parts[0] == App.NegativeSign + "0")
              {
                graphics.DrawString(App.NegativeSign, displayFont, brush, x, bottom);
                x += sizeF.Width;
              }
              else if (parts[0] != "0")
              {
                graphics.DrawString(parts[0] + "' ", displayFont, brush, x, bottom);
                x += sizeF.Width;
              }
              // Whole inches are drawn when nonzero, when editable, or whenever RemoveZeroInches
              // is off, so "0" can appear before the fraction.
              if (parts[1] != "0" | editable || !App.Settings.RemoveZeroInches)
              {
                inchesDrawn = true;
                graphics.DrawString(parts[1], displayFont, brush, x, bottom);
                sizeF = graphics.MeasureString(parts[1], displayFont);
                x += sizeF.Width;
              }
              if (parts[2] != "0" | editable)
              {
                inchesDrawn = true;
                if (parts[3] == "0")
                  parts[3] = dv.fractionDenominator.ToString();
                sizeF = graphics.MeasureString(parts[2], smallFont);
                float numeratorWidth = sizeF.Width;
                sizeF = graphics.MeasureString(parts[3], smallFont);
                float denominatorWidth = sizeF.Width;
                // The same centring as the other fractions, but the numerator is raised and the
                // denominator lowered by 3 pixels.
                float fractionWidth = numeratorWidth <= denominatorWidth ? denominatorWidth + 2f : numeratorWidth + 2f;
                graphics.DrawString(parts[2], smallFont, brush, x + (fractionWidth / 2f - numeratorWidth / 2f), bottom - 3f);
                graphics.DrawString(parts[3], smallFont, brush, x + (fractionWidth / 2f - denominatorWidth / 2f), bottom + 3f);
                int y = displayRect.Height / 2 + displayRect.Top;
                graphics.DrawLine(Pens.Black, (int) x, y, (int) (x + fractionWidth), y);
                x += fractionWidth;
              }
              // No inch field means no inch mark, so "6' " stands alone.
              if (!inchesDrawn)
                break;
              graphics.DrawString("\"", displayFont, brush, x, bottom);
              break;
            }
            // Right-justified feet and inches go right to left: inch mark, fraction, inches, feet.
            float feetRight = displayRect.Right;
            sizeF = graphics.MeasureString(plainUnitSymbol, displayFont);
            float feetBottom = (displayRect.Bottom - sizeF.Height - verticalMargin);
            // The inch mark is subtracted as its width minus 2, so it extends 2 pixels past the
            // right edge.
            if (parts[1] != "0" | parts[2] != "0" | editable || !App.Settings.RemoveZeroInches)
            {
              inchesDrawn = true;
              sizeF = graphics.MeasureString("\"", displayFont);
              feetRight -= (sizeF.Width - 2f);
              graphics.DrawString("\"", displayFont, brush, feetRight, feetBottom);
            }
            // The fraction is drawn only for a nonzero numerator or an editable value; edit
            // positions 2 and 3 red the numerator and denominator.
            if (parts[2] != "0" | editable)
            {
              if (parts[3] == "0")
                parts[3] = dv.fractionDenominator.ToString();
              if (parts[1].Substring(0, 1) == App.NegativeSign)
              {
                parts[1] = Convert.ToString(Math.Abs(Convert.ToInt32(parts[1])));
                parts[0] = App.NegativeSign + "0";
              }
              if (parts[2].Substring(0, 1) == App.NegativeSign)
              {
                parts[2] = Convert.ToString(Math.Abs(Convert.ToInt32(parts[2])));
                parts[0] = App.NegativeSign + "0";
              }
              sizeF = graphics.MeasureString(parts[2], smallFont);
              float numeratorWidth = sizeF.Width;
              sizeF = graphics.MeasureString(parts[3], smallFont);
              float denominatorWidth = sizeF.Width;
              float fractionWidth = numeratorWidth <= denominatorWidth ? denominatorWidth + 2f : numeratorWidth + 2f;
              if (showEditPosition && editPosition == 2)
                brush = App.Brushes.Red;
              graphics.DrawString(parts[2], smallFont, brush, (float) (feetRight - (double) fractionWidth + ((double) fractionWidth / 2.0 - (double) numeratorWidth / 2.0)), feetBottom - 2f);
              if (showEditPosition && editPosition == 2)
                brush = normalBrush;
              if (showEditPosition && editPosition == 3)
                brush = App.Brushes.Red;
              graphics.DrawString(parts[3], smallFont, brush, (float) (feetRight - (double) fractionWidth + ((double) fractionWidth / 2.0 - (double) denominatorWidth / 2.0)), (float) (displayRect.Bottom - ((double) sizeF.Height - 3.0)));
              if (showEditPosition && editPosition == 3)
                brush = normalBrush;
              feetRight -= fractionWidth;
              int y = displayRect.Height / 2 + displayRect.Top - 1;
              graphics.DrawLine(Pens.Black, (int) feetRight, y, (int) (feetRight + fractionWidth), y);
            }
            // The cursor moves past the inches only if the inch mark was drawn; when inches were
            // hidden, neither branch below draws them.
            if (inchesDrawn)
            {
              sizeF = graphics.MeasureString(parts[1], displayFont);
              feetRight -= (sizeF.Width);
            }
            if (showEditPosition && editPosition == 1)
              brush = App.Brushes.Red;
            // Edit position 1 is the inches and 0 the feet; feet follow the same sign and zero
            // rules as the left-justified path.
            if (editable || !App.Settings.RemoveZeroInches)
              graphics.DrawString(parts[1], displayFont, brush, feetRight, feetBottom);
            else if (parts[1] != "0")
              graphics.DrawString(parts[1], displayFont, brush, feetRight, feetBottom);
            if (showEditPosition && editPosition == 1)
              brush = normalBrush;
            if (showEditPosition && editPosition == 0)
              brush = App.Brushes.Red;
            sizeF = graphics.MeasureString(parts[0] + "' ", displayFont);
            feetRight -= (sizeF.Width);
            if (editable)
              graphics.DrawString(parts[0] + "' ", displayFont, brush, feetRight, feetBottom);
            else if (parts[0] == App.NegativeSign + "0")
              graphics.DrawString(App.NegativeSign, displayFont, brush, feetRight, feetBottom);
            else if (parts[0] != "0")
              graphics.DrawString(parts[0] + "' ", displayFont, brush, feetRight, feetBottom);
            break;
          default:
            // Text containing a caret, in the units or in the value, is handed whole to
            // DrawText.DrawString, which returns the width.
            if (unitSymbol.IndexOf("^") > 0 || valueText.IndexOf("^") > 0)
            {
              if (drawUnits)
              {
                // Units are appended to the text itself, after one space.
                if (showUnits)
                  valueText = valueText + " " + unitSymbol;
              }
              if (leftJustified)
              {
                renderedWidth = DrawText.DrawString(graphics, valueText, displayFont, brush, displayRect, ContentAlignment.MiddleLeft, false, false);
                break;
              }
              // Long text in large fonts is drawn with a Tahoma font three points smaller,
              // disposed as soon as the call returns.
              if (fontPoints > 15 && valueText.Length > 14)
              {
                using (Font reducedFont = new Font("Tahoma", checked(fontPoints - 3), displayFont.Style))
                  renderedWidth = DrawText.DrawString(graphics, valueText,
                    reducedFont, brush, displayRect, ContentAlignment.MiddleRight, false, false);
                break;
              }
              else
              {
                renderedWidth = DrawText.DrawString(graphics, valueText, displayFont, brush, displayRect, ContentAlignment.MiddleRight, false, false);
                break;
              }
            }
            else
            {
              // Plain text is measured and drawn in valueFont, so it follows the smaller font
              // chosen above.
              sizeF = graphics.MeasureString(valueText, valueFont);
              float textWidth = sizeF.Width;
              float bottom = (displayRect.Bottom - sizeF.Height - verticalMargin);
              if (leftJustified)
              {
                float left = displayRect.Left;
                graphics.DrawString(valueText, valueFont, brush, left, bottom);
                if (drawUnits && showUnits)
                  DrawValue.RenderUnits(unitSymbol, displayRect, graphics, leftJustified, left + textWidth + unitSpacing, bottom, valueFont, brush);
              }
              else
              {
                float right = displayRect.Right;
                if (drawUnits && showUnits && unitSymbol.Length > 0)
                {
                  sizeF = graphics.MeasureString(plainUnitSymbol, valueFont);
                  float unitWidth = sizeF.Width;
                  // The right edge is pulled in by the gap, the unit width and 3 pixels: right
                  // edge 200 with unit width 20 leaves 174, text width 50 starts at 124, and the
                  // units start at 180 and end at 200.
                  right -= (unitSpacing + unitWidth + 3f);
                }
                double textLeft = right - textWidth;
                // Without highlighting the text is drawn one pixel higher than the highlighted
                // version from RenderActivePart.
                if (!showEditPosition)
                  graphics.DrawString(valueText, valueFont, brush, (float)textLeft, bottom - 1f);
                else
                  DrawValue.RenderActivePart(graphics, editPosition, valueText, valueFont, brush, (float)textLeft, bottom);
                if (drawUnits && showUnits && unitSymbol.Length > 0)
                  DrawValue.RenderUnits(unitSymbol, displayRect, graphics, leftJustified, (float)(textLeft + textWidth + unitSpacing + 3.0), bottom, valueFont, brush);
              }
              // Only this plain-text path and the caret path set the returned width.
              renderedWidth = textWidth;
              break;
            }
        }
        // Disposes only the font created above, never the caller's.
        if (valueFont != displayFont)
          valueFont.Dispose();
      }
      catch
      {
      }
      return renderedWidth;
    }

    /// <summary>
    /// Draws renderString with one field in red. Fields are split on ":" and, once no colon remains
    /// after the current field, on the decimal separator. For "1:30:15" and activePart 1 the loop
    /// skips "1:", stops at the colon at index 4, and highlights "30".
    /// </summary>
    public static void RenderActivePart(Graphics graphics, int activePart, string renderString, Font displayFont, SolidBrush brush, float left, float top)
    {
      int separatorIndex = 0;
      int partStart = 0;
      int partEnd = checked(renderString.Length - 1);
      int partIndex = 0;
      // Each pass either moves past one more separator or stops at the field's end; an index past
      // the last field highlights the last one.
      do
      {
        separatorIndex = renderString.IndexOf(":", partStart);
        if (separatorIndex < 0)
          separatorIndex = renderString.IndexOf(App.NumberDecimalSeparator, partStart);
        // For "1:30:15.250" and activePart 3, the colons lead to index 2, the "." at 7 to index 3,
        // and with no more separators partEnd stays at the last character, so "250" is red.
        if (separatorIndex > 0)
        {
          if (partIndex < activePart)
          {
            partStart = checked(separatorIndex + 1);
            partIndex = checked(partIndex + 1);
          }
          else
          {
            partEnd = checked(separatorIndex - 1);
            break;
          }
        }
      }
      while (separatorIndex > 0);
      SizeF sizeF = graphics.MeasureString(renderString, displayFont);
      if (partStart > 0)
      {
        string beforeText = renderString.Substring(0, partStart);
        sizeF = graphics.MeasureString(beforeText, displayFont);
        graphics.DrawString(beforeText, displayFont, brush, left, top);
        // Each following piece starts at the previous start plus its measured width minus 8
        // pixels.
        left += (sizeF.Width - 8f);
      }
      SolidBrush activeBrush = App.Brushes.Red;
      string activeText = renderString.Substring(partStart, checked(partEnd - partStart + 1));
      sizeF = graphics.MeasureString(activeText, displayFont);
      graphics.DrawString(activeText, displayFont, activeBrush, left, top);
      float x = left + (sizeF.Width - 8f);
      // When the active field ends the string there is no trailing text to draw.
      if (partEnd >= checked(renderString.Length - 1))
        return;
      string afterText = renderString.Substring(checked(partEnd + 1));
      sizeF = graphics.MeasureString(afterText, displayFont);
      graphics.DrawString(afterText, displayFont, brush, x, top);
    }

    /// <summary>
    /// Returns the value as one line of text with its unit symbol, using the same field rewrites as
    /// rendering but without drawing. A null value or a unitless zero gives an empty string.
    /// </summary>
    public static string CleanupDisplayText(DimensionalValue dv)
    {
      string result = "";
      if (dv != null)
      {
        string valueText = dv.ToString();
        string unitSymbol = "";
        string lowerSymbol = "";
        if (dv.UnitDefinition != null)
        {
          unitSymbol = dv.UnitSymbol;
          lowerSymbol = dv.UnitDefinition.Symbol.ToLower();
        }
        else if (dv.SIValue == 0.0)
          valueText = "";
        // Fields are taken before any rewrite, as in RenderDimensionalValue.
        string[] parts = valueText.Split(App.NumberDecimalSeparator.ToCharArray());
        string timesTen = "×10";
        switch (lowerSymbol)
        {
          case "bin":
          case "hex":
          case "oct":
            break;
          default:
            if (dv.UnitDefinition != null)
            {
              if (dv.DisplayAsDecimal)
              {
                if (valueText.IndexOf("X") > 0)
                {
                  // Scientific text always takes the caret form here, editable or not.
                  valueText = valueText.Replace("X", "X^") + "^";
                  valueText = valueText.Replace("X", timesTen);
                }
              }
              else
              {
                switch (lowerSymbol)
                {
                  case "deg":
                    break;
                  case "hr":
                  case "min":
                  case "s":
                    if (App.Settings.DisplayMillisecondsOnTimeValues)
                    {
                      int lastSeparatorIndex = valueText.LastIndexOf(App.NumberDecimalSeparator);
                      if (lastSeparatorIndex > 1)
                      {
                        valueText = valueText.Substring(0, lastSeparatorIndex).Replace(App.NumberDecimalSeparator, ":") + valueText.Substring(lastSeparatorIndex);
                        break;
                      }
                      else
                        break;
                    }
                    else
                    {
                      valueText = valueText.Replace(App.NumberDecimalSeparator, ":");
                      break;
                    }
                  case "in":
                  case "ft":
                    // Feet and inches always become one-line fraction text here, and the unit
                    // symbol is dropped because the foot and inch marks replace it.
                    valueText = DrawValue.ConvertDecimalDelimitedToFeetInchFraction(parts, ref dv.fd);
                    unitSymbol = "";
                    break;
                  default:
                    // Other units become fraction text whatever the fraction setting, since this
                    // method takes no such flag.
                    valueText = DrawValue.ConvertDecimalDelimitedToNumberFraction(parts, ref dv.fd);
                    break;
                }
              }
            }
            break;
        }
        // The trailing spaces let the replace remove a closing caret: "1.5×10^3^" with "m" gives
        // "1.5×10^3^ m ", then "1.5×10^3 m" after the replace and trim.
        result = valueText + " " + unitSymbol + " ";
        result = result.Replace("^ ", " ").Trim();
      }
      return result.Trim();
    }
  }
}
