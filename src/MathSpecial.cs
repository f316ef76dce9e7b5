/*
 * Converts between double values and the display strings used for different units. It handles
 * bases 2, 8 and 16, degree and time fields, feet-inches-fraction and whole-and-fraction forms,
 * and decimal or significant-figure precision. ConvertDisplayStringToDouble and
 * ConvertDoubleToDisplayString pick the paired parser or formatter from the lower-cased units
 * symbol and the displayAsDecimal flag. Fields in the composite strings are separated by
 * App.NumberDecimalSeparator, so with "." as separator "5.3.8" means 5 and 3/8. Formatting reads
 * App.Settings for precision, LCD reduction and millisecond display, and the fraction routines
 * write the denominator they used back through the ref fractionDenominator. Many methods report
 * failures with a MessageBox and return a default instead of throwing.
 */
using System;
using Valsara.Advantage;
using System.Windows.Forms;


namespace Valsara.Advantage
{
    /// <summary>
    /// Provides various support functions.
    /// </summary>
    public class MathSpecial
    {

        /// <summary>
        /// Don't instantiate this class.
        /// </summary>
        private MathSpecial()
        {
            // prevent default constructor
        }

        /// <summary>
        /// Truncates a number towards zero.
        /// </summary>
        public static double Fix(double number)
        {
            if (number == 0)
            {
                return 0;
            }
            else if (number > 0)
            {
                // Adding 1e-9 before flooring lets a value within 1e-9 below an integer count as
                // that integer. For example, 2.9999999995 becomes 3.0000000005 and floors to 3,
                // while 2.7 still floors to 2.
                number = number + 0.000000001;
                return Math.Floor(number);
            }
            else
            {
                // This mirrors the positive case: subtracting 1e-9 and then taking the ceiling
                // truncates toward zero. So -2.7 gives -2, and -2.9999999995 gives -3.
                number = number - 0.000000001;
                return Math.Ceiling(number);
            }
        }

        /// <summary>
        /// Converts a pair of integers to their least common denominator equivalent.
        /// </summary>
        /// <param name="n">a numerator, which will be converted to its LCD equivalent</param>
        /// <param name="d">a denominator, which will be converted to its LCD equivalent</param>
        public static void ConvertToLCD(ref double n, ref double d)
        {
            // Both values are cast to long, which drops any fraction, and the numerator's sign is
            // ignored only for the GCD, so n keeps its sign. Example: n = -6, d = 8 gives GCD(6,
            // 8) = 2, so n becomes -3 and d becomes 4. A GCD of 0 or 1 leaves both values
            // unchanged.
            long lcd = GCD((long)Math.Abs(n), (long)d);
            if (lcd > 1)
            {
                n = n / lcd;
                d = d / lcd;
            }
        }

        /// <summary>
        /// Finds the greatest common denominator of two integers using
        /// Euclids algorithm.
        /// </summary>
        /// <param name="n">a number</param>
        /// <param name="d">another number</param>
        /// <returns>the GCD of the two numbers</returns>
        public static long GCD(long n, long d)
        {
            long a;
            long c;
            long q;
            long r;

            // Euclid's loop begins with the larger value as dividend. Each pass replaces (a, c)
            // with (c, a mod c) until the remainder is 0, and then c is returned. Example GCD(8,
            // 6): 8 = 1*6 + 2 gives (6, 2); 6 = 3*2 + 0 stops and returns 2.
            a = Math.Max(n, d);
            c = Math.Min(n, d);

            do
            {
                // If the smaller value is 0 or less, the loop ends at once and returns that value,
                // so GCD(5, 0) returns 0. Callers test for a result greater than 1 before
                // dividing.
                if (c > 0)
                {
                    // For positive operands, a - q*c with q = floor(a/c) is the remainder a mod c.
                    q = (long)Math.Floor((double)a / (double)c);
                    r = a - q * c;
                    if (r > 0)
                    {
                        a = c;
                        c = r;
                    }
                    else if (r < 0)
                    {
                        c = r;
                    }
                }
                else
                    r = 0;
            } while (r > 0);
            return c;
        }

        /// <summary>
        /// Writes a non-negative integer in a base from 2 to 36, using 0-9 and then A-Z as digits.
        /// Each DivRem remainder is inserted at the front, so the string builds from the least
        /// significant digit. Example: 26 in base 16 gives remainder 10 ("A") and quotient 1, then
        /// remainder 1, producing "1A".
        /// </summary>
        public static string Dec2AnyBase(long number, int newbase)
        {
            long rem;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            char[] digitArray = digits.ToCharArray();
            // Negative input is rejected because DivRem would then give negative remainders, which
            // cannot index the digit array.
            if (number < 0)
            {
                throw new Exception("The value to be converted must be positive");
            }
            if ((newbase < 2) || (newbase > 36))
            {
                throw new Exception("Base must be in range 2-36");
            }
            // A do-while is used so that 0 still produces the single digit "0".
            do
            {
                number = Math.DivRem(number, newbase, out rem);
                builder.Insert(0, digitArray[rem]);
            } while (number != 0);
            return builder.ToString();
        }

        /// <summary>
        /// Parses a base 2-36 string into a double by Horner's rule, left to right: d = d * base +
        /// digit. Example: "1A" in base 16 gives 0*16 + 1 = 1, then 1*16 + 10 = 26.
        /// </summary>
        public static double AnyBase2Dec(string otherBaseNumber, int oldbase)
        {
            string digits;
            long digitValue;
            char digit;
            double d = 0;
            int start;
            bool badValue = false;

            // Everything from the first separator onward is dropped, so only the integer part is
            // read. A separator at index 0 is not cut off.
            start = otherBaseNumber.IndexOf(App.NumberDecimalSeparator);
            if (start > 0)
            {
                otherBaseNumber = otherBaseNumber.Substring(0, start);
            }
            if ((oldbase < 2) || (oldbase > 36))
            {
                throw new Exception("Base must be in range 2-36");
            }
            digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            // Only the first oldbase characters are valid digits, so in base 8 the character '8'
            // is not found.
            digits = digits.Substring(0, oldbase);
            // The input is upper-cased so that lower-case letters match the digit table.
            for (int Index = 0; Index < otherBaseNumber.ToUpper().Length; Index++)
            {
                digit = otherBaseNumber.ToUpper()[Index];
                digitValue = digits.IndexOf(digit);
                // An invalid character shows one message per call and is then counted as the
                // highest digit. For example, "1Z" in base 16 is read as "1F" = 31.
                if (digitValue < 0)
                {
                    if (!badValue)
                    {
                        MessageBox.Show("Invalid character", App.Title);
                    }
                    digitValue = oldbase - 1;
                    badValue = true;
                }
                try
                {
                    d = (d * oldbase) + digitValue;
                }
                catch
                {
                    MessageBox.Show("Value is too large.", App.Title);
                    if (d > 0)
                    {
                        d = double.MaxValue;
                    }
                }
            }
            return d;
        }

        /// <summary>
        /// Parses an edited display string back into a double, choosing the parser from the units
        /// symbol (matched case-insensitively) and displayAsDecimal. It is the counterpart of
        /// ConvertDoubleToDisplayString. A null symbol, or any exception thrown by a parser, leaves
        /// the result at 0 because the catch below swallows everything.
        /// </summary>
        public static double ConvertDisplayStringToDouble(string editString, string unitsSymbol, bool displayAsDecimal,
            ref int fractionDenominator, bool editable)
        {
            double number = 0;

            try
            {
                if (unitsSymbol != null)
                {
                    switch (unitsSymbol.ToLower())
                    {
                        case "bin":

                            number = AnyBase2Dec(editString, 2);
                            break;

                        case "oct":

                            number = AnyBase2Dec(editString, 8);
                            break;

                        case "hex":

                            number = AnyBase2Dec(editString, 16);
                            break;

                        case "deg":

                            if (displayAsDecimal)
                            {
                                number = MyConvertToDouble(editString);
                            }
                            else
                            {
                                number = ConvertDMSToDeg(editString);
                            }
                            break;

                        case "hr":

                            if (displayAsDecimal)
                            {
                                number = MyConvertToDouble(editString);
                            }
                            else
                            {
                                number = ConvertHMSMSToHours(editString);
                            }
                            break;

                        case "min":

                            if (displayAsDecimal)
                            {
                                number = MyConvertToDouble(editString);
                            }
                            else
                            {
                                number = ConvertMSMSToMinutes(editString);
                            }
                            break;

                        case "s":

                            if (displayAsDecimal)
                            {
                                number = MyConvertToDouble(editString);
                            }
                            else
                            {
                                number = ConvertSMSToSeconds(editString);
                            }
                            break;

                        default:

                            // In decimal mode, a string with two or more separators, such as
                            // "5.3.8", is still read as a whole-and-fraction value. With fewer
                            // separators, the string is parsed as a plain decimal.
                            if (displayAsDecimal)
                            {
                                string[] f = editString.Split(App.NumberDecimalSeparator.ToCharArray());
                                if (f.Length - 1 > 1)
                                {
                                    number = ConvertNumberFractionToDecimal(editString, ref fractionDenominator, editable);
                                }
                                else
                                {
                                    number = MyConvertToDouble(editString);
                                }
                            }
                            else
                            {
                                // This test compares the symbol as given, not lower-cased. Only
                                // "ft" takes the feet-inches-fraction parser; every other symbol,
                                // including inches, uses the whole-and-fraction parser.
                                if (unitsSymbol == "ft")
                                {
                                    number = ConvertFeetInchesFractionToFeet(editString, ref fractionDenominator, editable);
                                }
                                else
                                {
                                    number = ConvertNumberFractionToDecimal(editString, ref fractionDenominator, editable);
                                }
                            }
                            break;
                    }
                }
            }
            catch
            {
            }

            return number;
        }




        /// <summary>
        /// Parses a decimal string that may use "X" as the exponent marker, the form
        /// ConvertDoubleToDisplayString writes in place of "E". For example, "1.5X3" becomes 1.5 *
        /// 10^3 = 1500. An X at index 0 is not treated as a marker. An unreadable exponent counts
        /// as 0, while an unreadable mantissa shows a message and returns 0.
        /// </summary>
        private static double MyConvertToDouble(string editString)
        {
            double number = 0;
            int scin;
            string s1;
            string s2;
            double scexp = 0;


            scin = editString.IndexOf("X");
            if (scin > 0)
            {
                s1 = editString.Substring(0, scin);
                s2 = editString.Substring(scin + 1);
                try
                {
                    scexp = Convert.ToDouble(s2);
                }
                catch
                {
                    scexp = 0;
                }
            }
            else
            {
                s1 = editString;
            }
            try
            {
                number = Convert.ToDouble(s1);
                if (scexp != 0)
                {
                    try
                    {
                        number = number * Math.Pow(10, scexp);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, App.Title);
                        number = Convert.ToDouble(s1);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, App.Title);
            }

            return number;
        }

        /// <summary>
        /// Formats a double for display according to the units symbol. Bin, oct and hex use base
        /// conversion; deg, hr, min and s use separated time or angle fields; ft uses
        /// feet-inches-fraction; in and every other symbol use whole-and-fraction. When
        /// displayAsDecimal is set, each of these except the base units goes through FormattedValue
        /// instead.
        /// </summary>
        public static string ConvertDoubleToDisplayString(double decValue, string unitsSymbol, string quantityTypeName,
            bool displayAsDecimal, bool editable, ref int fractionDenominator)
        {
            // The result starts as "0", and that is what is returned if the chosen formatter
            // throws, after the message has been shown.
            string fs = "0";
            try
            {
                switch (unitsSymbol.ToLower())
                {
                    case "bin":
                        // Convert.ToInt64 rounds to the nearest integer, with ties going to the
                        // even one, before the base conversion. A negative value makes Dec2AnyBase
                        // throw, and that exception is caught below.
                        fs = Dec2AnyBase(Convert.ToInt64(decValue), 2);
                        break;
                    case "oct":
                        fs = Dec2AnyBase(Convert.ToInt64(decValue), 8);
                        break;
                    case "hex":
                        fs = Dec2AnyBase(Convert.ToInt64(decValue), 16);
                        break;
                    case "deg":
                        if (displayAsDecimal)
                            fs = FormattedValue(decValue, editable, quantityTypeName);
                        else
                            fs = ConvertDegToDMS(decValue, App.Settings.DisplayMillisecondsOnDegreesValues);
                        break;
                    case "hr":
                        if (displayAsDecimal)
                            fs = FormattedValue(decValue, editable, quantityTypeName);
                        else
                            fs = ConvertHoursToHMSMS(decValue, App.Settings.DisplayMillisecondsOnTimeValues);
                        break;
                    case "min":
                        if (displayAsDecimal)
                            fs = FormattedValue(decValue, editable, quantityTypeName);
                        else
                            fs = ConvertMinutesToMSMS(decValue, App.Settings.DisplayMillisecondsOnTimeValues);
                        break;
                    case "s":
                        if (displayAsDecimal)
                            fs = FormattedValue(decValue, editable, quantityTypeName);
                        else
                            fs = ConvertSecondsToSMS(decValue, App.Settings.DisplayMillisecondsOnTimeValues);
                        break;
                    case "ft":
                        if (displayAsDecimal)
                            fs = FormattedValue(decValue, editable, quantityTypeName);
                        else
                            fs = ConvertFeetToFeetInchesFraction(decValue, editable, ref fractionDenominator);
                        break;
                    case "in":
                        if (displayAsDecimal)
                            fs = FormattedValue(decValue, editable, quantityTypeName);
                        else
                            fs = ConvertInchesToInchesFraction(decValue, ref fractionDenominator, editable);
                        break;
                    default:
                        if (displayAsDecimal)
                            fs = FormattedValue(decValue, editable, quantityTypeName);
                        else
                            fs = ConvertInchesToInchesFraction(decValue, ref fractionDenominator, editable);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, App.Title);
            }

            // Outside hex, an exponent "E" is replaced with "X" so the display matches what
            // MyConvertToDouble parses. Hex is excluded because E is a digit there. The
            // replacement only happens when an E appears after the first character.
            if (unitsSymbol.ToLower() != "hex")
            {
                if (fs.IndexOf("E") > 0)
                {
                    fs = fs.Replace("E", "X");
                }
            }
            return fs;
        }

        /// <summary>
        /// Uses fixed decimal places when the precision method is DecimalPlaces, and always for
        /// Currency, which takes the currency digit count. Otherwise the value is passed to
        /// FormatSignificantFigures.
        /// </summary>
        private static string FormattedValue(double number, bool editable, string quantityTypeName)
        {
            string result = "";

            if (App.Settings.PrecisionMethod == Enums.PrecisionMethods.DecimalPlaces || quantityTypeName == "Currency")
            {
                long pdp;
                if (quantityTypeName == "Currency")
                {
                    pdp = App.CurrencyDecimalDigits;
                }
                else
                {
                    pdp = App.Settings.PrecisionDecimalPlaces;
                }
                // The pattern is App.NumberFormatString followed by pdp zero placeholders, so pdp
                // = 2 ends the pattern in ".00".
                string ss = App.NumberFormatString + "." + new string('0', (int)pdp);
                // Values that are too large, or too small to show a digit within pdp places,
                // switch to scientific notation. With a threshold of 6 and pdp = 2, the cut-offs
                // are 10^6 and 10^-5.
                if (Math.Abs(number) >= Math.Pow(10, App.Settings.PrecisionDecimalThreshold) ||
                        Math.Abs(number) < Math.Pow(10, -(App.Settings.PrecisionDecimalThreshold - pdp + 1)))
                {
                    if (pdp > 0)
                    {
                        ss = "0." + new string('0', (int)pdp);
                    }
                    else
                    {
                        ss = "0";
                    }
                    // Zero keeps the plain pattern so it prints without an exponent. The "E-0"
                    // format shows a sign only for negative exponents and uses at least one
                    // exponent digit.
                    if (number != 0.0)
                    {
                        ss = ss + "E-0";
                    }
                }
                result = number.ToString(ss);
                // Group separators are removed from editable text so the string can be parsed
                // back.
                if (editable)
                {
                    result = result.Replace(App.NumberGroupSeparator, "");
                }
            }
            else
            {
                result = FormatSignificantFigures(number, editable);
            }

            return result;
        }

        /// <summary>
        /// Editable text returns the plain ToString with no rounding, keeping the value intact for
        /// editing.
        /// </summary>
        public static string FormatSignificantFigures(double number, bool editable)
        {
            if (editable)
            {
                return number.ToString();
            }

            long sd = App.Settings.PrecisionSigFigs;
            int th = App.Settings.PrecisionSigFigThreshold;
            // A significant-figure setting of 0 or less is treated as 1.
            if (sd <= 0)
            {
                sd = 1;
            }
            string ss;
            double result;

            // Scientific notation is used at or above 10^th, or below 10^-(th - sd + 1). For
            // example, th = 6 and sd = 3 give the bounds 10^6 and 10^-4, with the pattern
            // "0.00E-0". Zero always falls in this branch because it is below the positive lower
            // bound, so the logarithms further down never see 0.
            if (Math.Abs(number) >= Math.Pow(10, th) ||
                    Math.Abs(number) < Math.Pow(10, -(th - sd + 1)))
            {
                if (sd == 1)
                {
                    ss = "0";
                }
                else
                {
                    ss = "0." + new string('0', (int)sd - 1);
                }
                if (number != 0.0)
                {
                    ss = ss + "E-0";
                }
                result = number;
            }
            else
            {
                // nm is minus the truncated base-10 exponent, plus one for magnitudes below 1,
                // giving the decimal places needed to reach the first significant digit; pr adds
                // sd - 1 more. Example: 0.012345 with sd = 3 has log10 of about -1.91, which
                // truncates to -1, so nm = 2 and pr = 4. Then 123.45 rounds to 123, giving 0.0123.
                int nm = Convert.ToInt32(-Fix(Math.Log(Math.Abs(number)) / Math.Log(10)));
                if (Math.Abs(number) < 1)
                {
                    nm++;
                }
                int pr = nm + ((int)sd - 1);
                result = Math.Round(number * Math.Pow(10, pr)) * Math.Pow(10, -pr);
                // The position is recomputed from the rounded value because rounding can carry
                // into a new digit. For example, 9.996 with sd = 3 rounds to 10, so nm becomes -1
                // and pr becomes 1, producing "10.0" rather than "10.00".
                nm = Convert.ToInt32(-Fix(Math.Log(Math.Abs(result)) / Math.Log(10)));
                if (Math.Abs(result) < 1)
                {
                    nm++;
                }
                pr = nm + ((int)sd - 1);
                // For values of 10 or more, nm is negative and the integer part gets |nm| + 1 zero
                // placeholders. When pr is 0 or less, no decimals are shown: 12345 with sd = 3
                // rounds to 12300 and uses the pattern "0".
                if (nm < 0)
                {
                    if (pr > 0)
                    {
                        ss = new string('0', Math.Abs(nm) + 1) + "." + new string('0', pr);
                    }
                    else
                    {
                        ss = "0";
                    }
                }
                else
                {
                    if (pr > 0)
                    {
                        ss = "0." + new string('0', pr);
                    }
                    else
                    {
                        ss = "0";
                    }
                }
            }
            return result.ToString(ss);
        }

        /// <summary>
        /// The whole-and-fraction layout is the same for any unit, so the inches formatter is
        /// reused.
        /// </summary>
        public static string ConvertDecimalToNumberFraction(double decimalValue, ref int fractionDenominator, bool editable)
        {
            return ConvertInchesToInchesFraction(decimalValue, ref fractionDenominator, editable);
        }

        /// <summary>
        /// Splits a value into a whole part, a numerator and a denominator, rounding the remainder
        /// to the nearest 1/fractionDenominator. The three parts are joined with the separator.
        /// Example: 2.4 with a denominator of 16 has remainder 0.4, and 0.4 * 16 = 6.4 rounds to 6,
        /// giving "2.6.16", or "2.3.8" when LCD reduction applies.
        /// </summary>
        public static string ConvertInchesToInchesFraction(double inchValue, ref int fractionDenominator, bool editable)
        {
            if (Double.IsPositiveInfinity(inchValue))
            {
                inchValue--;
            }
            double inchWhole = Fix(inchValue);
            double remainder = inchValue - inchWhole;

            double denominator = fractionDenominator;
            double n = Fix(remainder * denominator);
            double roundingRemainder = remainder * denominator - n;

            // A leftover of at least half a fraction step rounds the numerator up.
            if (roundingRemainder >= .5)
            {
                n = n + 1;
            }
            // If rounding fills a whole unit, the value carries into the whole part. For example,
            // 2.98 at sixteenths gives 15.68, which rounds to 16, so the result becomes "3.0.16".
            if (n >= denominator)
            {
                n = 0;
                inchWhole = inchWhole + 1;
            }

            try
            {
                // Reduction happens only for non-editable display and a non-zero numerator, so
                // editing keeps the configured denominator; for example, 6/16 is shown as 3/8.
                if (App.Settings.UseLCD && !editable && n != 0)
                {
                    double lcd = GCD((long)Math.Abs(n), (long)denominator);
                    if (lcd > 1)
                    {
                        n = n / lcd;
                        denominator = denominator / lcd;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, App.Title);
            }

            try
            {
                // The denominator actually used, whether reduced or not, is written back so the
                // caller can reuse it when parsing.
                fractionDenominator = Convert.ToInt32(denominator);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, App.Title);
            }

            return inchWhole.ToString() + App.NumberDecimalSeparator + n.ToString() + App.NumberDecimalSeparator + denominator.ToString();
        }

        public static string ConvertFeetToFeetInchesFraction(double ftValue, bool editable, ref int fractionDenominator)
        {
            double feetWhole;
            double t;
            double r;
            double n;
            double di;
            double lcd;

            feetWhole = Fix(ftValue);
            t = (ftValue - feetWhole) * 12;
            r = t - Fix(t);
            t = Fix(t);

            di = fractionDenominator;
            n = Fix(r * di);
            r = r * di - n;
            if (r >= .5)
            {
                n = n + 1;
            }
            // Carries cascade: a fraction that rounds up to a whole inch adds an inch, and 12
            // inches then add a foot.
            if (n >= di)
            {
                n = 0;
                t = t + 1;
            }
            if (t >= 12)
            {
                t = 0;
                feetWhole = feetWhole + 1;
            }
            // The denominator is reduced and written back only when there is a non-zero numerator.
            // A zero fraction leaves fractionDenominator as it was passed in.
            if (n != 0)
            {
                if (App.Settings.UseLCD && !editable)
                {
                    lcd = GCD((long)Math.Abs(n), (long)di);
                    if (lcd > 1)
                    {
                        n = n / lcd;
                        di = di / lcd;
                    }
                }
                fractionDenominator = Convert.ToInt32(di);
            }

            // When inches or the numerator are negative, one leading minus sign is written and
            // every field is shown by magnitude. ConvertFeetInchesFractionToFeet reads a leading
            // minus as applying to the whole value.
            if (n < 0 || t < 0)
            {
                return "-" + System.Math.Abs(feetWhole).ToString() + App.NumberDecimalSeparator + System.Math.Abs(t).ToString() +
                    App.NumberDecimalSeparator + System.Math.Abs(n).ToString() + App.NumberDecimalSeparator + di.ToString();
            }
            else
            {
                return feetWhole.ToString() + App.NumberDecimalSeparator + t.ToString() + App.NumberDecimalSeparator +
                    n.ToString() + App.NumberDecimalSeparator + di.ToString();
            }
        }

        /// <summary>
        /// Hours divide into minutes and seconds in the same way as degrees, so the degree
        /// formatter is reused.
        /// </summary>
        public static string ConvertHoursToHMSMS(double hoursValue, bool includeMS)
        {
            return ConvertDegToDMS(hoursValue, includeMS);
        }

        public static string ConvertDegToDMS(double degValue, bool includeMS)
        {
            double deg;
            double min = 0;
            double sec = 0;
            double remainder;
            double ms;
            string result;

            deg = Fix(degValue);
            remainder = (degValue - deg) * 60;
            min = Fix(remainder);
            remainder = (remainder - min) * 60;
            sec = Fix(remainder);
            remainder = (remainder - sec) * 1000;
            ms = Math.Round(remainder);

            // Rounded milliseconds can reach 1000, so carries ripple upward in order. For example,
            // 59.9996 seconds shows as the next minute with 0 seconds, not as 60 seconds.
            if (ms >= 1000)
            {
                ms = 0;
                sec = sec + 1;
            }
            if (sec >= 60)
            {
                sec = 0;
                min = min + 1;
            }
            if (min >= 60)
            {
                min = 0;
                deg = deg + 1;
            }
            // The "00#" format pads milliseconds to three digits, so 5 ms prints as "005", which
            // the parsers read as thousandths.
            if (includeMS)
            {
                result = deg.ToString() + App.NumberDecimalSeparator + min.ToString() + App.NumberDecimalSeparator +
                    sec.ToString() + App.NumberDecimalSeparator + ms.ToString("00#");
            }
            else
            {
                result = deg.ToString() + App.NumberDecimalSeparator + min.ToString() + App.NumberDecimalSeparator +
                    sec.ToString();
            }
            return result;
        }

        /// <summary>
        /// Uses the same carry scheme as the degree formatter, without a degrees field. For
        /// example, 2.5 minutes gives "2.30", or "2.30.000" with milliseconds.
        /// </summary>
        public static string ConvertMinutesToMSMS(double minValue, bool includeMS)
        {
            double minutes;
            double sec;
            double remainder;
            double ms;

            minutes = Fix(minValue);
            remainder = (minValue - minutes) * 60;
            sec = Fix(remainder);
            remainder = (remainder - sec) * 1000;
            ms = Math.Round(remainder);
            if (ms >= 1000)
            {
                ms = 0;
                sec = sec + 1;
            }
            if (sec >= 60)
            {
                sec = 0;
                minutes = minutes + 1;
            }
            if (includeMS)
            {
                return minutes.ToString() + App.NumberDecimalSeparator + sec.ToString() +
                    App.NumberDecimalSeparator + ms.ToString("00#");
            }
            else
            {
                return minutes.ToString() + App.NumberDecimalSeparator + sec.ToString();
            }
        }

        /// <summary>
        /// Whole seconds are followed by rounded, zero-padded milliseconds. For example, 1.25 gives
        /// "1.250" with milliseconds, or "1" without.
        /// </summary>
        public static string ConvertSecondsToSMS(double secValue, bool includeMS)
        {
            double seconds;
            double remainder;
            double ms;

            seconds = Fix(secValue);
            remainder = (secValue - seconds) * 1000;
            ms = Math.Round(remainder);
            if (ms >= 1000)
            {
                ms = 0;
                seconds = seconds + 1;
            }
            if (includeMS)
            {
                return seconds.ToString() + App.NumberDecimalSeparator + ms.ToString("00#");
            }
            else
            {
                return seconds.ToString();
            }
        }

        /// <summary>
        /// Normalises separated input: a trailing separator gets a "0" field, and input with no
        /// separator gets ".0". While there are fewer than requiredDecimals separators, a "0" field
        /// and separator are inserted ahead of the digit just before the first separator, or at the
        /// front when that digit starts the string. Example: "1.5" with requiredDecimals = 2
        /// becomes "0.1.5".
        /// </summary>
        public static string ConvertJobberFormatToDecimalDelimitedString(string input, long requiredDecimals)
        {
            string work = input.Trim();
            if (work[work.Length - 1].ToString() == App.NumberDecimalSeparator)
            {
                work = work + "0";
            }
            string[] af = work.Split(App.NumberDecimalSeparator.ToCharArray());
            long n = af.Length - 1;
            if (n == 0)
            {
                work = work + App.NumberDecimalSeparator + "0";
                n++;
            }
            while (n < requiredDecimals)
            {
                int s = work.IndexOf(App.NumberDecimalSeparator);
                if (s == 1)
                {
                    work = "0" + App.NumberDecimalSeparator + work;
                }
                else
                {
                    string h = work[s - 2].ToString();
                    // When a negative sign comes directly before that digit, the insertion goes
                    // before the sign instead.
                    if (h == App.NegativeSign)
                    {
                        work = work.Insert(s - 2, "0" + App.NumberDecimalSeparator);
                    }
                    else
                    {
                        work = work.Insert(s - 1, "0" + App.NumberDecimalSeparator);
                    }
                }
                n++;
            }
            return work;
        }

        public static string Complete16MethodString(string input, long requiredDecimals)
        {
            string work = input;
            int s = work.IndexOf(App.NumberDecimalSeparator);
            if (s < 0)
            {
                if (work.Length < requiredDecimals)
                {
                    work = new string('0', (int)(requiredDecimals - work.Length)) + work;
                }
                work = work.Insert(work.Length - 1, App.NumberDecimalSeparator);
                work = work.Insert(work.Length - 3, App.NumberDecimalSeparator);
                work = work + App.NumberDecimalSeparator + "0";
            }
            work = work.Replace("A", "10");
            work = work.Replace("B", "11");
            work = work.Replace("C", "12");
            work = work.Replace("D", "13");
            work = work.Replace("E", "14");
            work = work.Replace("F", "15");
            return work;
        }

        /// <summary>
        /// Pads with "0" fields until the string has at least requiredDecimals separators, and
        /// gives a trailing separator a "0". For example, with 2, "5" becomes "5.0.0", "5.3"
        /// becomes "5.3.0", and "5.3.8" is unchanged. This guarantees the parsers below can index
        /// every field they read.
        /// </summary>
        public static string CompleteDecimalDelimitedString(string input, long requiredDecimals)
        {
            string work = input;
            if (work[work.Length - 1].ToString() == App.NumberDecimalSeparator)
            {
                work = work + "0";
            }
            string[] af = work.Split(App.NumberDecimalSeparator.ToCharArray());
            for (long n = af.Length - 1; n < requiredDecimals; n++)
            {
                work = work + App.NumberDecimalSeparator + "0";
            }
            return work;
        }

        public static double ConvertNumberFractionToDecimal(string numberFractionString, ref int fractionDenominator, bool editable)
        {
            return ConvertInchesFractionToInches(numberFractionString, ref fractionDenominator, editable);
        }

        /// <summary>
        /// Parses "whole.numerator.denominator" into a value. For example, "2.3.8" gives 2 + 3/8 =
        /// 2.375. A zero denominator, such as one added by padding "2.3", falls back to
        /// fractionDenominator, so with 16 that input gives 2 + 3/16.
        /// </summary>
        public static double ConvertInchesFractionToInches(string inchesFractionString, ref int fractionDenominator, bool editable)
        {
            double n = 0;

            string work = CompleteDecimalDelimitedString(inchesFractionString, 2);
            string[] rd = work.Split(App.NumberDecimalSeparator.ToCharArray());
            bool neg = (rd[0] == (App.NegativeSign + "0"));   // added for code that treats "-0" as "-0.0000"
            n = n + Convert.ToDouble(rd[0]);
            double numerator = Convert.ToDouble(rd[1]);
            if (numerator != 0)
            {
                double denominator = Convert.ToDouble(rd[2]);
                if (denominator == 0)
                {
                    denominator = fractionDenominator;
                }
                // Reduction changes only the stored form of the fraction, not its value, and the
                // reduced denominator is what gets written back.
                if (App.Settings.UseLCD && !editable)
                {
                    double lcd = GCD((long)Math.Abs(numerator), (long)denominator);
                    if (lcd > 1)
                    {
                        numerator = numerator / lcd;
                        denominator = denominator / lcd;
                    }
                }
                fractionDenominator = Convert.ToInt16(denominator);
                n = n + (numerator / denominator);
            }
            if (neg)
            {
                n = n * -1;
            }
            return n;
        }

        public static double ConvertFeetInchesFractionToFeet(string feetInchesFractionString, ref int fractionDenominator, bool editable)
        {
            double n = 0;

            string work = CompleteDecimalDelimitedString(feetInchesFractionString, 3);
            string[] rd = work.Split(App.NumberDecimalSeparator.ToCharArray());
            bool neg = rd[0].StartsWith(App.NegativeSign);   //added for code that treats "-0" as "-0.0000"; the sign is for feet, inches and fraction
            n = n + Math.Abs(Convert.ToDouble(rd[0])) + Convert.ToDouble(rd[1]) / 12;

            double numerator = Convert.ToDouble(rd[2]);
            if (numerator != 0)
            {
                double denominator = Convert.ToDouble(rd[3]);
                if (denominator == 0)
                {
                    denominator = fractionDenominator;
                }
                if (App.Settings.UseLCD && !editable)
                {
                    double lcd = GCD((long)Math.Abs(numerator), (long)denominator);
                    if (lcd > 1)
                    {
                        numerator = numerator / lcd;
                        denominator = denominator / lcd;

                    }
                }
                fractionDenominator = Convert.ToInt16(denominator);
                n = n + (numerator / (denominator * 12));
            }
            if (neg)
            {
                n = n * -1;
            }
            return n;
        }

        /// <summary>
        /// Hour strings share the degree field layout, so the degree parser is reused.
        /// </summary>
        public static double ConvertHMSMSToHours(string hms)
        {
            return ConvertDMSToDeg(hms);
        }

        /// <summary>
        /// Parses "deg.min.sec.ms", adding min/60, sec/3600 and ms/1000/3600. Each later field is
        /// parsed in its own try, so an unreadable field adds 0 while earlier fields are kept; an
        /// unreadable first field gives 0.
        /// </summary>
        public static double ConvertDMSToDeg(string dms)
        {
            double dd = 0;
            string[] af = dms.Split(App.NumberDecimalSeparator.ToCharArray());
            int n = af.GetUpperBound(0);
            if (n >= 0)
            {
                try
                {
                    dd = dd + Convert.ToDouble(af[0]);
                    if (n > 0)
                    {
                        try
                        {
                            dd = dd + Convert.ToDouble(af[1]) / 60;
                        }
                        catch
                        {
                        }
                        try
                        {
                            if (n > 1)
                            {
                                dd = dd + Convert.ToDouble(af[2]) / 3600;
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            // The millisecond field is right-padded to three digits, so "5" is
                            // read as 500 ms, matching the "00#" output. When there is no fourth
                            // field, the index throws inside this try and nothing is added.
                            string h = af[3];
                            if (h.Length < 3)
                            {
                                h = h + "0";
                            }
                            if (h.Length < 3)
                            {
                                h = h + "0";
                            }
                            if (n > 2)
                            {
                                dd = dd + Convert.ToDouble(h) / 1000 / 3600;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
            return dd;
        }

        /// <summary>
        /// Parses "min.sec.ms" with the same per-field tolerance as the degree parser. For example,
        /// "2.30.5" gives 2 + 30/60 + 500/1000/60 minutes.
        /// </summary>
        public static double ConvertMSMSToMinutes(string msms)
        {
            double n = 0;
            string[] af = msms.Split(App.NumberDecimalSeparator.ToCharArray());
            int z = af.GetUpperBound(0);
            if (z >= 0)
            {
                try
                {
                    n = n + Convert.ToDouble(af[0]);
                    if (z > 0)
                    {
                        try
                        {
                            n = n + Convert.ToDouble(af[1]) / 60;
                        }
                        catch
                        {
                        }
                        try
                        {
                            if (z > 1)
                            {
                                // Right-padding to three digits treats the field as thousandths,
                                // so "5" means 500 ms.
                                string h = af[2];
                                if (h.Length < 3)
                                {
                                    h = h + "0";
                                }
                                if (h.Length < 3)
                                {
                                    h = h + "0";
                                }
                                n = n + Convert.ToDouble(h) / 1000 / 60;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
            return n;
        }

        /// <summary>
        /// Parses "sec.ms", with the millisecond field right-padded to three digits. For example,
        /// "7.25" gives 7 + 250/1000 = 7.25 and "7.025" gives 7.025. An unreadable whole field
        /// leaves the result at 0.
        /// </summary>
        public static double ConvertSMSToSeconds(string sms)
        {
            double n = 0;
            string[] af = sms.Split(App.NumberDecimalSeparator.ToCharArray());
            int z = af.GetUpperBound(0);
            if (z >= 0)
            {
                try
                {
                    n = n + Convert.ToDouble(af[0]);
                    if (z > 0)
                    {
                        try
                        {
                            string h = af[1];
                            if (h.Length < 3)
                            {
                                h = h + "0";
                            }
                            if (h.Length < 3)
                            {
                                h = h + "0";
                            }
                            n = n + (Convert.ToDouble(h) / 1000);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
            return n;
        }
    }
}
