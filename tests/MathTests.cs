/*
 * Drives the Math mini tab, the main keypad and a standalone MiniMath keypad in a running program,
 * and checks the X text each press leaves, including the prompt for an angle unit before a trig
 * function. Tests reach the program only through ProgramRun. Do runs a named static step on the UI
 * thread and waits for it. Post queues a step without waiting, so a modal dialog it opens can then
 * be handled with OnForm. Each press acts on the value the previous one left, so the assertions
 * form a chain and their order matters.
 */
using Valsara.Advantage;
using Valsara.Advantage.Controls;
using Valsara.Advantage.Enums;
using Xunit;

namespace Advantage.Tests
{
    public class MathTests
    {
        [Fact]
        public void MathTabFunctions()
        {
            using (ProgramRun run = new ProgramRun())
            {
                // Evaluate dismisses the registration panel so keys reach the calculator; the null
                // code leaves the code field as it is.
                run.Do("RegisterPanel", "Evaluate", null);
                // "~" is Escape, which clears before 3 is typed, so the chain starts from X = 3.
                run.Do("Keys", "~3");
                Assert.Equal("9.0000 DEC", run.Do("MathKey", KeyCommands.KeySquare));
                Assert.Equal("3.0000 DEC", run.Do("MathKey", KeyCommands.KeySquareRoot));
                run.Do("MathKey", KeyCommands.KeyYToTheXPower);
                // y^x waits for the exponent: 3, then 4 and Enter, gives 3^4 = 81.
                Assert.Equal("81.0000 DEC", run.Do("Keys", "4="));
                // log10(81) ≈ 1.9085; 10^x then restores 81, and 1/x gives 1/81 ≈ 0.0123.
                Assert.Equal("1.9085 DEC", run.Do("MathKey", KeyCommands.KeyLog));
                Assert.Equal("81.0000 DEC", run.Do("MathKey", KeyCommands.Key10ToTheXPower));
                Assert.Equal("0.0123 DEC", run.Do("MathKey", KeyCommands.KeyInverse));
                run.Do("Keys", "~2");
                // ln 2 ≈ 0.6931, and e^x brings back 2.
                Assert.Equal("0.6931 DEC", run.Do("MathKey", KeyCommands.KeyLn));
                Assert.Equal("2.0000 DEC", run.Do("MathKey", KeyCommands.KeyEToTheXPower));
                run.Do("Keys", "~5");
                // 5! = 120, which the main keypad's percent key then works on.
                Assert.Equal("120.0000 DEC", run.Do("MathKey", KeyCommands.KeyFactorial));
                Assert.Equal("1.2000 DEC", run.Do("MathMainKey", KeyCommands.KeyPercent));
                Assert.Equal("3.1416 DEC", run.Do("MathMainKey", KeyCommands.KeyPI));
                // MathMod calls DimensionalMath.MOD directly without the UI, so 5 mod 3 = 2 comes
                // back as a plain double.
                Assert.Equal(2.0, run.Do("MathMod", 5.0, 3.0));
                Assert.Equal("4.0000 DEC", run.Do("MathMiniMathKey", 2.0, KeyCommands.KeySquare));
            }
        }

        [Fact]
        public void TrigAsksForAnAngleEscapeLeavesXAndInverseTrigGivesDegrees()
        {
            using (ProgramRun run = new ProgramRun())
            {
                run.Do("RegisterPanel", "Evaluate", null);
                run.Do("Keys", "~2");
                // TAN on a plain number opens the modal "Angle Required" dialog, so it is posted;
                // Until UnitsIdle waits for Press to return after Escape, and X stays the
                // untouched "2 DEC".
                run.Program.Post("MathKey", KeyCommands.KeyTAN);
                run.Program.OnForm("Angle Required", "MathEscape");
                run.Program.Until("UnitsIdle", true);
                Assert.Equal("2 DEC", run.Do("X"));
                run.Do("Keys", "~30");
                run.Program.Post("MathKey", KeyCommands.KeySIN);
                // The step returns all button texts joined by spaces; choosing degrees makes X 30
                // deg, so sin gives 0.5.
                Assert.Equal("Change X to deg Change X to rad Cancel",
                    run.Program.OnForm("Angle Required", "UnitsPressButton", "Change X to deg"));
                run.Program.Until("UnitsIdle", true);
                Assert.Equal("0.5000 DEC", run.Do("X"));
                // Inverse trig results carry the deg unit: asin 0.5 = 30, cos 30 ≈ 0.8660, tan 30
                // ≈ 0.5774.
                Assert.Equal("30.0000 deg", run.Do("MathKey", KeyCommands.KeyASIN));
                Assert.Equal("0.8660 DEC", run.Do("MathKey", KeyCommands.KeyCOS));
                Assert.Equal("30.0000 deg", run.Do("MathKey", KeyCommands.KeyACOS));
                Assert.Equal("0.5774 DEC", run.Do("MathKey", KeyCommands.KeyTAN));
                Assert.Equal("30.0000 deg", run.Do("MathKey", KeyCommands.KeyATAN));
            }
        }
    }

    public static class MathSteps
    {
        /// <summary>Presses a button of the Math mini tab.</summary>
        public static string MathKey(KeyCommands key) { return UnitSteps.UnitsMiniKey(1, key); }

        /// <summary>Presses a button of the main keypad.</summary>
        public static string MathMainKey(KeyCommands key)
        {
            // mainKeypad is a private field of the main form read by reflection; Press finds the
            // key's button on it, and X is read once the key has been handled.
            UnitSteps.Press((System.Windows.Forms.Control)Steps.Field(Valsara.Advantage.App.MainForm, "mainKeypad"), key);
            return Steps.X();
        }

        public static double MathMod(double a, double b)
        {
            // Both operands get the settings' default unit, so MOD sees two values of the same
            // dimension.
            UnitDefinition number = Valsara.Advantage.App.Settings.GetDefaultUnit();
            return DimensionalMath.MOD(new DimensionalValue(a, number, false), new DimensionalValue(b, number, false)).CurrentValue;
        }

        /// <summary>Builds a keypad of the MiniMath kind, enters x and presses a key on it.</summary>
        public static string MathMiniMathKey(double x, KeyCommands key)
        {
            // The panel only parents the temporary keypad and is disposed when the step ends.
            using (System.Windows.Forms.Panel parent = new System.Windows.Forms.Panel { Width = 203 })
            {
                CalcImageKeypad keypad = new CalcImageKeypad(parent, KeypadIndex.MiniMath, 0, 0);
                // Forwarding KeypadKeyPressed to the main form's private handler makes a press on
                // this detached keypad act on the main display.
                keypad.KeypadKeyPressed += (sender, e) => Steps.Call(Valsara.Advantage.App.MainForm, "ImageKeypadKeyPressed", sender, e);
                // A double such as 2.0 prints as "2", so this sends Escape and then 2.
                Steps.Keys("~" + x);
                UnitSteps.Press(keypad, key);
                return Steps.X();
            }
        }

        /// <summary>Presses Escape in a dialog.</summary>
        public static void MathEscape(System.Windows.Forms.Form dialog)
        {
            // Calls the dialog's protected OnKeyDown directly with Escape, as a real key press
            // would reach it.
            Steps.Call(dialog, "OnKeyDown", new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Escape));
        }
    }
}
