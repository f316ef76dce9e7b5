/*
 * Drives the running calculator through a ProgramRun in three xUnit tests: keypad and keyboard
 * arithmetic, RPN entry with its setting kept across a restart, and display formats chosen by
 * check boxes and option dialogs. The step names given to run.Do and Program.Until, such as
 * "ArithPad" or "ArithPadReady", match the static methods of ArithSteps. Those methods reach
 * private fields and methods of the main window and keypad through Steps and return the text the
 * tests compare.
 */
using System;
using System.Windows.Forms;
using Valsara.Advantage;
using Valsara.Advantage.Enums;
using Xunit;

namespace Advantage.Tests
{
    public class ArithmeticTests
    {
        [Fact]
        public void KeypadAndKeyboardArithmetic()
        {
            using (ProgramRun run = new ProgramRun())
            {
                run.Do("RegisterPanel", "Evaluate", null);
                run.Program.Until("ArithPadReady", true);
                // While it is being typed, X shows as entered ("7.25"). Once an operator has
                // worked on it, it is formatted with four decimals, as Y shows below.
                Assert.Equal("7.25 DEC", run.Do("ArithPad", "Key7 KeyDecimal Key2 Key5"));
                Assert.Equal("7.2 DEC", run.Do("ArithPad", "KeyBackspace"));
                Assert.Equal("4 DEC", run.Do("ArithPad", "KeyMultiply Key4"));
                Assert.Equal("7.2000 DEC", run.Do("Y"));
                Assert.Equal("28.8000 DEC", run.Do("ArithPad", "KeyEqual"));
                Assert.Equal("9.6000 DEC", run.Do("Keys", "/3="));
                // 'g' flips the sign of what is being typed, here the exponent: 1.5e1 becomes
                // 1.5X-1, which is 0.15. So '=' gives 9.6 - 0.15 = 9.45.
                Assert.Equal("1.5X-1 DEC", run.Do("Keys", "-1.5e1g"));
                Assert.Equal("9.4500 DEC", run.Do("Keys", "="));
                Assert.Equal("-9.4500 DEC", run.Do("ArithPad", "KeyToggleSign"));
                // The expected -4.45 is -9.45 + 5, so '~' drops the 8 typed before it.
                Assert.Equal("-4.4500 DEC", run.Do("Keys", "+8~5="));
                // -1e300 * 1e300 overflows the double range, and the result is shown as
                // -1.7977X308, the largest double with a minus sign.
                Assert.Equal("-1.7977X308 DEC", run.Do("Keys", "~1ge300*1e300="));
            }
        }
    }

    public class RpnTests
    {
        [Fact]
        public void RpnEntrySwapRollAndRestart()
        {
            string folder;
            using (ProgramRun run = new ProgramRun())
            {
                folder = run.DataFolder;
                run.Do("RegisterPanel", "Evaluate", null);
                run.Program.Post("Menu", "File", "Entry Options...");
                // Picks the RPN radio button in Entry Options and closes the dialog. The keypad is
                // then rebuilt with an Enter key, which Until waits for.
                run.Program.OnForm("Entry Options", "ArithDialog", "rbRPN", null, 0);
                run.Program.Until("ArithPadHasEnter", true);
                Assert.Equal("7.0000 DEC", run.Do("ArithPad", "Key3 KeyEnter Key4 KeyAdd"));
                // In RPN, '=' enters 9 and 'x' then swaps, so X was 2 and Y was 9 just before the
                // swap.
                run.Do("Keys", "9=2x");
                Assert.Equal("9.0000 DEC|2.0000 DEC", run.Do("ArithXY"));
                // Rolling down brings 2 to X and the earlier sum 7 to Y, so subtracting gives 7 -
                // 2 = 5.
                Assert.Equal("2.0000 DEC|7.0000 DEC", run.Do("ArithPad", "KeyRollStackDown") + "|" + run.Do("Y"));
                Assert.Equal("5.0000 DEC", run.Do("ArithPad", "KeySubtract"));
            }
            // A second run on the same data folder expects RPN results again, since the setting
            // was kept in that folder.
            using (ProgramRun run = new ProgramRun(folder))
            {
                run.Do("RegisterPanel", "Evaluate", null);
                run.Program.Until("ArithPadReady", true);
                Assert.Equal("7.0000 DEC", run.Do("ArithPad", "Key3 KeyEnter Key4 KeyAdd"));
            }
        }
    }

    public class DisplayFormatTests
    {
        [Fact]
        public void CheckBoxesDefaultDisplayAndPrecision()
        {
            using (ProgramRun run = new ProgramRun())
            {
                run.Do("RegisterPanel", "Evaluate", null);
                // F1 gives the typed value the unit feet, so '=' shows 5.5000 ft and the F I F box
                // shows 5' 6".
                run.Do("Keys", "5.5");
                run.Do("Key", Keys.F1);
                run.Do("Keys", "=");
                run.Do("UnitsClickDisplay", "fisCheckRectangle");
                Assert.Equal("5' 6\"", run.Do("ArithShown"));
                run.Do("UnitsClickDisplay", "decCheckRectangle");
                Assert.Equal("5.5000 ft", run.Do("ArithShown"));
                run.Do("Keys", "1.75");
                // F12 gives hours, so 1.75 h shows as 1:45:0 in H:M:S.
                run.Do("Key", Keys.F12);
                run.Do("UnitsClickDisplay", "fisCheckRectangle");
                Assert.Equal("1:45:0 H:M:S", run.Do("ArithShown"));
                // 1.99995 h is 7199.82 s. The expected 1:59:59 shows the seconds cut off, not
                // rounded up to 2:00:00.
                run.Do("Keys", "~1.99995");
                run.Do("Key", Keys.F12);
                run.Do("UnitsClickDisplay", "fisCheckRectangle");
                Assert.Equal("1:59:59 H:M:S", run.Do("ArithShown"));
                run.Do("Keys", "~1.53125g");
                run.Do("Key", Keys.F1);
                run.Do("Keys", "=");
                run.Do("UnitsClickDisplay", "fisCheckRectangle");
                // -1.53125 ft is -18.375 in, shown as -1' 6-3/8".
                Assert.Equal("-1' 6-3/8\"", run.Do("ArithShown"));
                run.Do("Keys", "~3g");
                run.Do("Key", Keys.F1);
                run.Do("Keys", "/2");
                // The divisor 2 is made unitless (DEC) through the unit drop-down, so -3 ft / 2
                // gives -1.5 ft, shown as -1' 6".
                run.Do("UnitsClickDisplay", "uDropDownRectangle");
                run.Do("UnitsSelectUnit", "Number", "DEC");
                run.Do("Keys", "=");
                run.Do("UnitsClickDisplay", "fisCheckRectangle");
                Assert.Equal("-1' 6\"", run.Do("ArithShown"));
                // Drawing an empty string with word wrap gives a height of 0.
                Assert.Equal(0f, run.Do("ArithDrawWrapped", ""));

                run.Program.Post("Menu", "File", "Default Decimal Display...");
                run.Program.OnForm("Default Decimal Display", "ArithDialog", "rbDegreesOther", null, 0);
                run.Do("Keys", "~30.25");
                run.Do("Key", Keys.F11);
                // With the other degrees display chosen, 30.25 degrees (F11) shows as 30.15.0
                // D.M.S, since 0.25 degrees is 15 minutes.
                Assert.Equal("30.15.0 D.M.S", run.Do("Keys", "="));

                run.Program.Post("Menu", "File", "Preferences...");
                run.Program.OnForm("Preferences", "ArithDialog", "rbSigFigs", "nudDigits", 3);
                // Three significant figures turn 2/3 into 0.667.
                Assert.Equal("0.667 DEC", run.Do("Keys", "~2/3="));
            }
        }
    }

    public static class ArithSteps
    {
        /// <summary>Clicks the main keypad's buttons of the named keys (KeyCommands, space-separated).</summary>
        public static string ArithPad(string keys)
        {
            Control keypad = (Control)Steps.Field(App.MainForm, "mainKeypad");
            foreach (string key in keys.Split(' '))
                UnitSteps.Press(keypad, (KeyCommands)Enum.Parse(typeof(KeyCommands), key));
            return Steps.X();
        }

        /// <summary>Whether the main keypad has been rebuilt with the RPN Enter key and is ready.</summary>
        public static bool ArithPadHasEnter()
        {
            Control keypad = (Control)Steps.Field(App.MainForm, "mainKeypad");
            // Scans the keypad every 3 pixels, asking its GetKeyPressed which key lies under each
            // point, and stops when one is the Enter key.
            for (int y = 0; y < keypad.Height; y += 3)
                for (int x = 0; x < keypad.Width; x += 3)
                    if ((KeyCommands)Steps.Call(keypad, "GetKeyPressed", x, y) == KeyCommands.KeyEnter)
                        return ArithPadReady();
            return false;
        }

        /// <summary>Whether the main keypad takes the focus that a click needs (under Mono not at once after Evaluate).</summary>
        public static bool ArithPadReady()
        {
            Control keypad = (Control)Steps.Field(App.MainForm, "mainKeypad");
            // Focus() only asks for the focus. The keypad counts as ready only when that call
            // succeeded and the keypad also reports that it has the focus.
            return keypad.Focus() && keypad.Focused;
        }

        /// <summary>Draws text with word wrap as the dialogs do; gives the height drawn.</summary>
        public static float ArithDrawWrapped(string text)
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(100, 40))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                return DrawText.DrawString(g, text, App.Fonts.Regular9, App.Brushes.Black, new System.Drawing.Rectangle(0, 0, 100, 40),
                    Valsara.Advantage.Enums.ContentAlignment.TopLeft, true, false);
        }

        public static string ArithXY() { return Steps.X() + "|" + Steps.Y(); }

        /// <summary>The X value as the display writes it out (fractions, D.M.S, H:M:S), and its remainder if any.</summary>
        public static string ArithShown()
        {
            DimensionalValue x = App.MainDisplay.XValue;
            // A remainder, when the value has one, follows " REM " in the same display form.
            return DrawValue.CleanupDisplayText(x) + (x.Remainder == null ? "" : " REM " + DrawValue.CleanupDisplayText(x.Remainder));
        }

        /// <summary>In an options dialog: clicks a radio button, sets a number box if named, and closes it.</summary>
        public static void ArithDialog(Form dialog, string radio, string number, int value)
        {
            ((RadioButton)Steps.Field(dialog, radio)).PerformClick();
            if (number != null) ((NumericUpDown)Steps.Field(dialog, number)).Value = value;
            dialog.Close();
        }
    }
}
