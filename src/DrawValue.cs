using System;
using System.Drawing;
using ContentAlignment = Valsara.Advantage.Enums.ContentAlignment;

namespace Valsara.Advantage
{
  public class DrawValue
  {
    public static void RenderUnits(string units, Rectangle displayRect, Graphics graphics, bool leftJustified, float left, float top, Font displayFont, SolidBrush brush)
    {
      if (leftJustified)
      {
        if (units.IndexOf("^") > 0)
        {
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
        if (!(units != "DEC"))
          return;
        graphics.DrawString(units, displayFont, brush, left, top);
      }
    }

    public static string ConvertDecimalDelimitedToNumberFraction(string renderString, ref int fractionDenominator)
    {
      string[] parts = renderString.Split(App.NumberDecimalSeparator.ToCharArray());
      return DrawValue.ConvertDecimalDelimitedToNumberFraction(parts, ref fractionDenominator);
    }

    public static string ConvertDecimalDelimitedToNumberFraction(string[] parts, ref int fractionDenominator)
    {
      string str1 = "";
      string str2;
      string numerator;
      string denominator;
      if (parts.Length > 3)
      {
        str2 = parts[1];
        numerator = parts[2];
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
        str2 = parts[0];
        numerator = parts[1];
        denominator = parts[2];
      }
      bool flag = parts.Length > 3 && !App.Settings.RemoveZeroInches;
      if (str2 != "0" && str2 != App.NegativeSign + "0" || flag)
        str1 = str2;
      if (numerator != "0")
      {
        if (str1 != "")
          str1 += "-";
        string str3 = str1 + numerator + "/";
        str1 = !(denominator != "0") ? str3 + fractionDenominator.ToString().Trim() : str3 + denominator;
      }
      if (str2 == App.NegativeSign + "0")
        str1 = "-" + str1;
      if (parts.Length > 3)
      {
        if (parts[0] == App.NegativeSign + "0")
          str1 = App.NegativeSign + str1;
        else
        {
          if (str1.Length > 0)
            str1 = " " + str1;
          if (parts[0] != "0")
            str1 = parts[0] + "'" + str1;
        }
      }
      if (str1 == "")
        str1 = "0";
      return str1;
    }

    public static string ConvertDecimalDelimitedToFeetInchFraction(string[] parts, ref int fractionDenominator)
    {
      string str = DrawValue.ConvertDecimalDelimitedToNumberFraction(parts, ref fractionDenominator).Trim();
      if (str.Substring(str.Length - 1, 1) != "'")
        str += "\"";
      return str;
    }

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

    public static float RenderDimensionalValue(string labelText, DimensionalValue dv, Rectangle displayRect, Graphics graphics, bool drawUnits, bool leftJustified, bool fractionDisplay, Font displayFont, SolidBrush brush, bool wordWrap)
    {
      float num1 = 0.0f;
      try
      {
        int num2 = 0;
        string str1 = labelText + dv.ToString();
        if (str1 == "REM: 0.0.1000" || str1 == "REM: 0.0.0.1000")
          return 0.0f;
        string str2 = "";
        string str3 = "";
        if (dv.UnitDefinition != null)
        {
          str2 = dv.UnitSymbol;
          str3 = dv.UnitDefinition.Symbol.ToLower();
        }
        else if (dv.SIValue == 0.0)
          str1 = "";
        string str4 = str2.Replace("^", "");
        string[] strArray1 = str1.Split(App.NumberDecimalSeparator.ToCharArray());
        string str5 = "×10";
        bool flag1 = dv.Editable;
        if (flag1)
          brush = App.Brushes.Blue;
        bool flag2 = false;
        switch (str3)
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
                if (str1.IndexOf("X") > 0)
                {
                  if (flag1)
                  {
                    num2 = 1;
                    string str8 = str1;
                    char[] chArray = new char[1] { 'X' };
                    strArray1 = str8.Split(chArray);
                  }
                  else
                  {
                    str1 = str1.Replace("X", "X^") + "^";
                    str1 = str1.Replace("X", str5);
                  }
                }
              }
              else
              {
                flag2 = flag1;
                switch (str3)
                {
                  case "deg":
                    break;
                  case "hr":
                  case "min":
                  case "s":
                    if (App.Settings.DisplayMillisecondsOnTimeValues)
                    {
                      int stringValue = str1.LastIndexOf(App.NumberDecimalSeparator);
                      if (stringValue > 1)
                      {
                        str1 = str1.Substring(0, stringValue).Replace(App.NumberDecimalSeparator, ":") + str1.Substring(stringValue);
                        break;
                      }
                      else
                        break;
                    }
                    else
                    {
                      str1 = str1.Replace(App.NumberDecimalSeparator, ":");
                      break;
                    }
                  case "in":
                    if (fractionDisplay && ((flag1 || dv.DisplayAsDecimal) || !(str1.Substring(0, 4) == "0" + App.NumberDecimalSeparator + "0" + App.NumberDecimalSeparator)))
                    {
                      num2 = 3;
                      break;
                    }
                    str1 = DrawValue.ConvertDecimalDelimitedToFeetInchFraction(strArray1, ref dv.fd);
                    break;
                  case "ft":
                    if (fractionDisplay && (flag1 || dv.DisplayAsDecimal || !(str1.Substring(1, 5) == App.NumberDecimalSeparator + "0" + App.NumberDecimalSeparator + "0" + App.NumberDecimalSeparator)))
                    {
                      num2 = 4;
                      break;
                    }
                    str1 = DrawValue.ConvertDecimalDelimitedToFeetInchFraction(strArray1, ref dv.fd);
                    break;
                  default:
                    if (fractionDisplay && ((flag1 || dv.DisplayAsDecimal) || !(str1.Substring(0, 4) == "0" + App.NumberDecimalSeparator + "0" + App.NumberDecimalSeparator)))
                    {
                      num2 = 2;
                      break;
                    }
                    str1 = DrawValue.ConvertDecimalDelimitedToNumberFraction(strArray1, ref dv.fd);
                    break;
                }
              }
            }
            break;
        }
        if (labelText.Length > 0)
        {
          if (str1.IndexOf(labelText + "0'") >= 0)
          {
            str1 = str1.Replace(labelText + "0'", labelText);
            if (str1.IndexOf(labelText + " 0-") >= 0)
              str1 = str1.Replace(labelText + " 0-", labelText);
          }
          else
          {
            if (str1.IndexOf(labelText + "0-") >= 0)
              str1 = str1.Replace(labelText + "0-", labelText);
            else if (str1.IndexOf(labelText + "0") >= 0)
              str1 = str1.Replace(labelText + "0", labelText);
            else if (str1.IndexOf(labelText + " 0-") >= 0)
              str1 = str1.Replace(labelText + " 0-", labelText);
          }
        }
        int unitSpacing = 3;
        SizeF sizeF = graphics.MeasureString("9", displayFont);
        float num3 = (displayRect.Height - sizeF.Height) / 2f;
        bool flag3 = true;
        SolidBrush solidBrush = brush;
        switch (str3)
        {
          case "dec":
            flag3 = false;
            break;
          case "ft":
          case "in":
            flag3 = dv.DisplayAsDecimal;
            break;
        }
        int editPosition = dv.EditPosition;
        int num4 = (int) displayFont.SizeInPoints;
        Font font1 = num4 <= 15 || str1.Length <= 11 ? displayFont : new Font("Tahoma", (float) (num4 - 3), displayFont.Style);
        Font smallFont = DrawText.GetSmallFont(font1);
        switch (num2)
        {
          case 1:
            if (leftJustified)
            {
              string svalue1 = strArray1[0];
              sizeF = graphics.MeasureString(svalue1, displayFont);
              float bottom = (displayRect.Bottom - sizeF.Height - num3);
              graphics.DrawString(svalue1, displayFont, brush, displayRect.Left, bottom);
              float num5 = displayRect.Left + sizeF.Width;
              sizeF = graphics.MeasureString(str5, displayFont);
              graphics.DrawString(str5, displayFont, brush, num5, bottom);
              float x = num5 + sizeF.Width;
              string str6 = strArray1[1];
              sizeF = graphics.MeasureString(str6, smallFont);
              graphics.DrawString(str6, smallFont, brush, x, bottom);
              if (!drawUnits || !flag3)
                break;
              float left = x + sizeF.Width + unitSpacing;
              DrawValue.RenderUnits(str2, displayRect, graphics, leftJustified, left, bottom, displayFont, brush);
              break;
            }
            float right = displayRect.Right;
            sizeF = graphics.MeasureString(str4, font1);
            float bottom1 = (displayRect.Bottom - sizeF.Height - num3);
            if (drawUnits && flag3 && str2.Length > 0)
            {
              right -= sizeF.Width;
              DrawValue.RenderUnits(str2, displayRect, graphics, leftJustified, right, bottom1, font1, brush);
              right -= (unitSpacing);
            }
            sizeF = graphics.MeasureString(strArray1[1], smallFont);
            float left1 = (right - sizeF.Width);
            graphics.DrawString(strArray1[1], smallFont, brush, left1, bottom1);
            sizeF = graphics.MeasureString(str5, font1);
            float unitSpacing1 = left1 - (sizeF.Width - 4f);
            graphics.DrawString(str5, font1, brush, unitSpacing1, bottom1);
            sizeF = graphics.MeasureString(strArray1[0], font1);
            double num6;
            if (font1.SizeInPoints <= 9.0)
            {
              num6 = (double) (unitSpacing1 - (sizeF.Width - 2f));
            }
            else
            {
              unitSpacing1 -= sizeF.Width - 5f;
              num6 = unitSpacing1;
            }
            float right1 = (float) num6;
            graphics.DrawString(strArray1[0], font1, brush, right1, bottom1);
            break;
          case 2:
          case 3:
            if (leftJustified)
            {
              if (strArray1[1].Substring(0, 1) == App.NegativeSign)
              {
                strArray1[1] = Convert.ToString(Math.Abs(Convert.ToInt32(strArray1[1])));
                strArray1[0] = App.NegativeSign + "0";
              }
              float num5 = displayRect.Left;
              sizeF = graphics.MeasureString(strArray1[0], displayFont);
              float bottom = (displayRect.Bottom - sizeF.Height - num3);
              if (flag1)
              {
                graphics.DrawString(strArray1[0], displayFont, brush, num5, bottom);
                num5 += sizeF.Width;
              }
              else if (strArray1[0] == App.NegativeSign + "0")
              {
                graphics.DrawString(App.NegativeSign, displayFont, brush, num5, bottom);
                num5 += sizeF.Width;
              }
              else if (strArray1[0] != "0")
              {
                graphics.DrawString(strArray1[0], displayFont, brush, num5, bottom);
                num5 += sizeF.Width;
              }
              if (strArray1[1] != "0" | flag1)
              {
                if (strArray1[2] == "0")
                  strArray1[2] = dv.fractionDenominator.ToString();
                sizeF = graphics.MeasureString(strArray1[1], smallFont);
                float width1 = sizeF.Width;
                sizeF = graphics.MeasureString(strArray1[2], smallFont);
                float width2 = sizeF.Width;
                float num7 = width1 <= width2 ? width2 + 2f : width1 + 2f;
                graphics.DrawString(strArray1[1], smallFont, brush, num5 + (num7 / 2f - width1 / 2f), bottom - 2f);
                graphics.DrawString(strArray1[2], smallFont, brush, num5 + (num7 / 2f - width2 / 2f), bottom + 2f);
                Pen pen = Pens.Black;
                int points = displayRect.Height / 2 + displayRect.Top;
                graphics.DrawLine(pen, (int) num5, points, (int) (num5 + num7), points);
                num5 += num7;
              }
              if (drawUnits && num2 == 2)
              {
                if (!flag3)
                  break;
                float left = num5 + unitSpacing;
                DrawValue.RenderUnits(str2, displayRect, graphics, leftJustified, left, bottom, displayFont, brush);
                break;
              }
              if (num2 != 3)
                break;
              graphics.DrawString("\"", displayFont, brush, num5, bottom);
              break;
            }
            float right2 = displayRect.Right;
            sizeF = graphics.MeasureString(str4, displayFont);
            float bottom2 = (displayRect.Bottom - sizeF.Height - num3);
            if (drawUnits && num2 == 2)
            {
              if (flag3)
              {
                right2 -= sizeF.Width;
                DrawValue.RenderUnits(str2, displayRect, graphics, leftJustified, right2, bottom2, displayFont, brush);
                right2 -= (unitSpacing);
              }
            }
            else if (num2 == 3)
            {
              sizeF = graphics.MeasureString("\"", displayFont);
              right2 -= (sizeF.Width);
              graphics.DrawString("\"", displayFont, brush, right2, bottom2);
            }
            if (strArray1[1] != "0" | flag1)
            {
              if (strArray1[2] == "0")
                strArray1[2] = dv.fractionDenominator.ToString();
              if (strArray1[1].Substring(0, 1) == App.NegativeSign)
              {
                strArray1[1] = Convert.ToString(Math.Abs(Convert.ToInt32(strArray1[1])));
                strArray1[0] = App.NegativeSign + "0";
              }
              sizeF = graphics.MeasureString(strArray1[1], smallFont);
              float width1 = sizeF.Width;
              sizeF = graphics.MeasureString(strArray1[2], smallFont);
              float width2 = sizeF.Width;
              float num5 = width1 <= width2 ? width2 : width1;
              if (flag2 && editPosition == 1)
                brush = App.Brushes.Red;
              graphics.DrawString(strArray1[1], smallFont, brush, (float) (right2 - (double) num5 + ((double) num5 / 2.0 - (double) width1 / 2.0)), bottom2 - 2f);
              if (flag2 && editPosition == 1)
                brush = solidBrush;
              if (flag2 && editPosition == 2)
                brush = App.Brushes.Red;
              graphics.DrawString(strArray1[2], smallFont, brush, (float) (right2 - (double) num5 + ((double) num5 / 2.0 - (double) width2 / 2.0)), (float) (displayRect.Bottom - ((double) sizeF.Height - 3.0)));
              if (flag2 && editPosition == 2)
                brush = solidBrush;
              right2 -= num5;
              Pen pen = Pens.Black;
              int y = displayRect.Height / 2 + displayRect.Top - 1;
              graphics.DrawLine(pen, (int) right2, y, (int) (right2 + num5), y);
            }
            if (flag2 && editPosition == 0)
              brush = App.Brushes.Red;
            sizeF = graphics.MeasureString(strArray1[0], displayFont);
            float num10 = (right2 - sizeF.Width);
            if (flag1)
              graphics.DrawString(strArray1[0], displayFont, brush, num10, bottom2);
            else if (strArray1[0] == App.NegativeSign + "0")
              graphics.DrawString(App.NegativeSign, displayFont, brush, num10, bottom2);
            else if (strArray1[0] != "0")
              graphics.DrawString(strArray1[0], displayFont, brush, num10, bottom2);
            break;
          case 4:
            bool flag4 = false;
            if (leftJustified)
            {
              if (strArray1[1].Substring(0, 1) == App.NegativeSign)
              {
                strArray1[1] = Convert.ToString(Math.Abs(Convert.ToInt32(strArray1[1])));
                strArray1[0] = App.NegativeSign + "0";
              }
              if (strArray1[2].Substring(0, 1) == App.NegativeSign)
              {
                strArray1[2] = Convert.ToString(Math.Abs(Convert.ToInt32(strArray1[2])));
                strArray1[0] = App.NegativeSign + "0";
              }
              float num5 = displayRect.Left;
              sizeF = graphics.MeasureString(strArray1[0] + "' ", displayFont);
              float bottom = (displayRect.Bottom - sizeF.Height - num3);
              if (flag1)
              {
                graphics.DrawString(strArray1[0] + "' ", displayFont, brush, num5, bottom);
                num5 += sizeF.Width;
              }
              else if (strArray1[0] == App.NegativeSign + "0")
              {
                graphics.DrawString(App.NegativeSign, displayFont, brush, num5, bottom);
                num5 += sizeF.Width;
              }
              else if (strArray1[0] != "0")
              {
                graphics.DrawString(strArray1[0] + "' ", displayFont, brush, num5, bottom);
                num5 += sizeF.Width;
              }
              if (strArray1[1] != "0" | flag1 || !App.Settings.RemoveZeroInches)
              {
                flag4 = true;
                graphics.DrawString(strArray1[1], displayFont, brush, num5, bottom);
                sizeF = graphics.MeasureString(strArray1[1], displayFont);
                num5 += sizeF.Width;
              }
              if (strArray1[2] != "0" | flag1)
              {
                flag4 = true;
                if (strArray1[3] == "0")
                  strArray1[3] = dv.fractionDenominator.ToString();
                sizeF = graphics.MeasureString(strArray1[2], smallFont);
                float width1 = sizeF.Width;
                sizeF = graphics.MeasureString(strArray1[3], smallFont);
                float width2 = sizeF.Width;
                float num7 = width1 <= width2 ? width2 + 2f : width1 + 2f;
                graphics.DrawString(strArray1[2], smallFont, brush, num5 + (num7 / 2f - width1 / 2f), bottom - 3f);
                graphics.DrawString(strArray1[3], smallFont, brush, num5 + (num7 / 2f - width2 / 2f), bottom + 3f);
                Pen pen = Pens.Black;
                int points = displayRect.Height / 2 + displayRect.Top;
                graphics.DrawLine(pen, (int) num5, points, (int) (num5 + num7), points);
                num5 += num7;
              }
              if (!flag4)
                break;
              graphics.DrawString("\"", displayFont, brush, num5, bottom);
              break;
            }
            float right3 = displayRect.Right;
            sizeF = graphics.MeasureString(str4, displayFont);
            float bottom3 = (displayRect.Bottom - sizeF.Height - num3);
            if (strArray1[1] != "0" | strArray1[2] != "0" | flag1 || !App.Settings.RemoveZeroInches)
            {
              flag4 = true;
              sizeF = graphics.MeasureString("\"", displayFont);
              right3 -= (sizeF.Width - 2f);
              graphics.DrawString("\"", displayFont, brush, right3, bottom3);
            }
            if (strArray1[2] != "0" | flag1)
            {
              if (strArray1[3] == "0")
                strArray1[3] = dv.fractionDenominator.ToString();
              if (strArray1[1].Substring(0, 1) == App.NegativeSign)
              {
                strArray1[1] = Convert.ToString(Math.Abs(Convert.ToInt32(strArray1[1])));
                strArray1[0] = App.NegativeSign + "0";
              }
              if (strArray1[2].Substring(0, 1) == App.NegativeSign)
              {
                strArray1[2] = Convert.ToString(Math.Abs(Convert.ToInt32(strArray1[2])));
                strArray1[0] = App.NegativeSign + "0";
              }
              sizeF = graphics.MeasureString(strArray1[2], smallFont);
              float width1 = sizeF.Width;
              sizeF = graphics.MeasureString(strArray1[3], smallFont);
              float width2 = sizeF.Width;
              float num5 = width1 <= width2 ? width2 + 2f : width1 + 2f;
              if (flag2 && editPosition == 2)
                brush = App.Brushes.Red;
              graphics.DrawString(strArray1[2], smallFont, brush, (float) (right3 - (double) num5 + ((double) num5 / 2.0 - (double) width1 / 2.0)), bottom3 - 2f);
              if (flag2 && editPosition == 2)
                brush = solidBrush;
              if (flag2 && editPosition == 3)
                brush = App.Brushes.Red;
              graphics.DrawString(strArray1[3], smallFont, brush, (float) (right3 - (double) num5 + ((double) num5 / 2.0 - (double) width2 / 2.0)), (float) (displayRect.Bottom - ((double) sizeF.Height - 3.0)));
              if (flag2 && editPosition == 3)
                brush = solidBrush;
              right3 -= num5;
              Pen pen = Pens.Black;
              int y = displayRect.Height / 2 + displayRect.Top - 1;
              graphics.DrawLine(pen, (int) right3, y, (int) (right3 + num5), y);
            }
            if (flag4)
            {
              sizeF = graphics.MeasureString(strArray1[1], displayFont);
              right3 -= (sizeF.Width);
            }
            if (flag2 && editPosition == 1)
              brush = App.Brushes.Red;
            if (flag1 || !App.Settings.RemoveZeroInches)
              graphics.DrawString(strArray1[1], displayFont, brush, right3, bottom3);
            else if (strArray1[1] != "0")
              graphics.DrawString(strArray1[1], displayFont, brush, right3, bottom3);
            if (flag2 && editPosition == 1)
              brush = solidBrush;
            if (flag2 && editPosition == 0)
              brush = App.Brushes.Red;
            sizeF = graphics.MeasureString(strArray1[0] + "' ", displayFont);
            right3 -= (sizeF.Width);
            if (flag1)
              graphics.DrawString(strArray1[0] + "' ", displayFont, brush, right3, bottom3);
            else if (strArray1[0] == App.NegativeSign + "0")
              graphics.DrawString(App.NegativeSign, displayFont, brush, right3, bottom3);
            else if (strArray1[0] != "0")
              graphics.DrawString(strArray1[0] + "' ", displayFont, brush, right3, bottom3);
            break;
          default:
            if (str2.IndexOf("^") > 0 || str1.IndexOf("^") > 0)
            {
              if (drawUnits)
              {
                if (flag3)
                  str1 = str1 + " " + str2;
              }
              if (leftJustified)
              {
                num1 = DrawText.DrawString(graphics, str1, displayFont, brush, displayRect, ContentAlignment.MiddleLeft, false, false);
                break;
              }
              if (num4 > 15 && str1.Length > 14)
              {
                using (Font font2 = new Font("Tahoma", (float)(checked(num4 - 3)), displayFont.Style))
                  num1 = DrawText.DrawString(graphics, str1,
                    font2, brush, displayRect, ContentAlignment.MiddleRight, false, false);
                break;
              }
              else
              {
                num1 = DrawText.DrawString(graphics, str1, displayFont, brush, displayRect, ContentAlignment.MiddleRight, false, false);
                break;
              }
            }
            else
            {
              sizeF = graphics.MeasureString(str1, font1);
              float width1 = sizeF.Width;
              float bottom4 = (displayRect.Bottom - sizeF.Height - num3);
              if (leftJustified)
              {
                float right4 = (float)displayRect.Left;
                graphics.DrawString(str1, font1, brush, right4, bottom4);
                if (drawUnits && flag3)
                  DrawValue.RenderUnits(str2, displayRect, graphics, leftJustified, right4 + width1 + (float)unitSpacing, bottom4, font1, brush);
              }
              else
              {
                float right4 = (float)displayRect.Right;
                if (drawUnits && flag3 && str2.Length > 0)
                {
                  sizeF = graphics.MeasureString(str4, font1);
                  float width2 = sizeF.Width;
                  right4 -= (unitSpacing + width2 + 3f);
                }
                double num5 = (double)(right4 - width1);
                if (!flag2)
                  graphics.DrawString(str1, font1, brush, (float)num5, bottom4 - 1f);
                else
                  DrawValue.RenderActivePart(graphics, editPosition, str1, font1, brush, (float)num5, bottom4);
                if (drawUnits && flag3 && str2.Length > 0)
                  DrawValue.RenderUnits(str2, displayRect, graphics, leftJustified, (float)(num5 + width1 + (float)unitSpacing + 3.0), bottom4, font1, brush);
              }
              num1 = width1;
              break;
            }
        }
        if (font1 != displayFont)
          font1.Dispose();
      }
      catch
      {
      }
      return num1;
    }

    public static void RenderActivePart(Graphics graphics, int activePart, string renderString, Font displayFont, SolidBrush brush, float left, float top)
    {
      int num1 = 0;
      int num2 = 0;
      int num3 = checked(renderString.Length - 1);
      int num4 = 0;
      do
      {
        num1 = renderString.IndexOf(":", num2);
        if (num1 < 0)
          num1 = renderString.IndexOf(App.NumberDecimalSeparator, num2);
        if (num1 > 0)
        {
          if (num4 < activePart)
          {
            num2 = checked(num1 + 1);
            num4 = checked(num4 + 1);
          }
          else
          {
            num3 = checked(num1 - 1);
            break;
          }
        }
      }
      while (num1 > 0);
      SizeF sizeF = graphics.MeasureString(renderString, displayFont);
      if (num2 > 0)
      {
        string s = renderString.Substring(0, num2);
        sizeF = graphics.MeasureString(s, displayFont);
        graphics.DrawString(s, displayFont, brush, left, top);
        left += (sizeF.Width - 8f);
      }
      SolidBrush activeBrush = App.Brushes.Red;
      string str1 = renderString.Substring(num2, checked(num3 - num2 + 1));
      sizeF = graphics.MeasureString(str1, displayFont);
      graphics.DrawString(str1, displayFont, activeBrush, left, top);
      float x = left + (sizeF.Width - 8f);
      if (num3 >= checked(renderString.Length - 1))
        return;
      string str2 = renderString.Substring(checked(num3 + 1));
      sizeF = graphics.MeasureString(str2, displayFont);
      graphics.DrawString(str2, displayFont, brush, x, top);
    }

    public static string CleanupDisplayText(DimensionalValue dv)
    {
      string str1 = "";
      if (dv != null)
      {
        string str2 = dv.ToString();
        string str3 = "";
        string str4 = "";
        if (dv.UnitDefinition != null)
        {
          str3 = dv.UnitSymbol;
          str4 = dv.UnitDefinition.Symbol.ToLower();
        }
        else if (dv.SIValue == 0.0)
          str2 = "";
        string[] strArray = str2.Split(App.NumberDecimalSeparator.ToCharArray());
        string str5 = "×10";
        switch (str4)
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
                if (str2.IndexOf("X") > 0)
                {
                  str2 = str2.Replace("X", "X^") + "^";
                  str2 = str2.Replace("X", str5);
                }
              }
              else
              {
                switch (str4)
                {
                  case "deg":
                    break;
                  case "hr":
                  case "min":
                  case "s":
                    if (App.Settings.DisplayMillisecondsOnTimeValues)
                    {
                      int stringValue = str2.LastIndexOf(App.NumberDecimalSeparator);
                      if (stringValue > 1)
                      {
                        str2 = str2.Substring(0, stringValue).Replace(App.NumberDecimalSeparator, ":") + str2.Substring(stringValue);
                        break;
                      }
                      else
                        break;
                    }
                    else
                    {
                      str2 = str2.Replace(App.NumberDecimalSeparator, ":");
                      break;
                    }
                  case "in":
                  case "ft":
                    str2 = DrawValue.ConvertDecimalDelimitedToFeetInchFraction(strArray, ref dv.fd);
                    str3 = "";
                    break;
                  default:
                    str2 = DrawValue.ConvertDecimalDelimitedToNumberFraction(strArray, ref dv.fd);
                    break;
                }
              }
            }
            break;
        }
        str1 = str2 + " " + str3 + " ";
        str1 = str1.Replace("^ ", " ").Trim();
      }
      return str1.Trim();
    }
  }
}
