using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Valsara.Advantage;
using Valsara.Advantage.Controls;
using Valsara.Advantage.Enums;
using Xunit;

namespace Advantage.Tests
{
    public class UnitsTests
    {
        /// <summary>Types keys, then presses a unit button of the Units mini tab.</summary>
        static void Enter(ProgramRun run, string keys, KeyCommands unitButton)
        {
            // '~' in the keys sends Escape before the number.
            run.Do("Keys", keys);
            run.Do("UnitsMiniKey", 0, unitButton);
        }

        /// <summary>Types keys, then picks a temperature unit in the Select Units panel (click on the unit area).</summary>
        static object Enter(ProgramRun run, string keys, string temperatureUnit)
        {
            run.Do("Keys", keys);
            run.Do("UnitsClickDisplay", "uDropDownRectangle");
            return run.Do("UnitsSelectUnit", "Temperature", temperatureUnit);
        }

        /// <summary>Runs a step that opens the Convert Units dialog, presses a button there; gives the buttons and X.</summary>
        static string Convert(ProgramRun run, string step, string arg, string button)
        {
            // Posted because the Convert Units dialog is modal; OnForm then works on it while the
            // step waits.
            run.Program.Post(step, arg);
            object buttons = run.Program.OnForm("Convert Units", "UnitsPressButton", button);
            // X is read only after the posted step has returned, when the conversion has been
            // applied.
            run.Program.Until("UnitsIdle", true);
            return buttons + ": " + run.Do("X");
        }

        [Fact]
        public void UnitButtonsAndFKeysSetUnitsAndArithmeticKeepsDimensions()
        {
            using (ProgramRun run = new ProgramRun())
            {
                run.Do("RegisterPanel", "Evaluate", null);
                // F1 to F12 are consecutive Keys values, so Keys.F1 + i reaches each of the 12
                // unit buttons in turn.
                for (int i = 0; i < 12; i++)
                {
                    run.Do("Keys", "~1");
                    run.Do("Key", Keys.F1 + i);
                    Assert.Equal(run.Do("UnitsButtonUnit", i), run.Do("UnitsXUnit"));
                }
                Enter(run, "~6", KeyCommands.KeyUnits2);
                Enter(run, "+5", KeyCommands.KeyUnits1);
                // 6 of the second unit plus 5 of the first comes out as 5.5000 ft, which the
                // feet-and-inches view shows as 5' 6".
                Assert.Equal("5.5000 ft", run.Do("Keys", "="));
                run.Do("UnitsClickDisplay", "fisCheckRectangle");
                Assert.Equal("5' 6\"", run.Do("UnitsXText"));
                Enter(run, "~3", KeyCommands.KeyUnits1);
                Enter(run, "*4", KeyCommands.KeyUnits1);
                // A length times a length is an area: 3 × 4 gives 12 ft².
                Assert.Equal("12.0000 ft^2^", run.Do("Keys", "="));
                Enter(run, "~3", KeyCommands.KeyUnits1);
                Enter(run, "+4", KeyCommands.KeyUnits12);
                // Posted because the dimension error opens a modal message box.
                run.Program.Post("Keys", "=");
                Assert.Contains("Cannot add values that have different dimensions.", run.Program.MessageBoxText("Error"));
            }
        }

        [Fact]
        public void SelectUnitsAndConvertTemperatures()
        {
            using (ProgramRun run = new ProgramRun())
            {
                run.Do("RegisterPanel", "Evaluate", null);
                Assert.Equal("212 °F", Enter(run, "212", "°F"));
                // The dialog's buttons come back in order; pressing °C turns 212 °F into 100 °C.
                Assert.Equal("°R °C °F K Cancel: 100.0000 °C", Convert(run, "UnitsClickDisplay", "convertButtonRectangle", "°C"));
                // Cancel leaves X unchanged.
                Assert.EndsWith(": 100.0000 °C", Convert(run, "UnitsClickDisplay", "convertButtonRectangle", "Cancel"));
                // 100 °C is 373.15 K.
                Assert.EndsWith(": 373.1500 K", Convert(run, "UnitsContextMenu", "Convert", "K"));
                Enter(run, "~10", "°C");
                Enter(run, "+5", "°C");
                // 10 °C + 5 °C adds plainly to 15 °C.
                Assert.Equal("15.0000 °C", run.Do("Keys", "="));
            }
        }
    }

    public static class UnitSteps
    {
        /// <summary>
        /// Shared by all steps; set around a step that may wait on a dialog, so UnitsIdle shows
        /// when a posted step has returned.
        /// </summary>
        static bool busy;

        public static string UnitsButtonUnit(int index) { return App.Settings.quickPickUnits[index]; }

        public static string UnitsXUnit() { return App.MainDisplay.XValue.UnitDefinition.Symbol; }

        public static string UnitsXText() { return DrawValue.CleanupDisplayText(App.MainDisplay.XValue); }

        /// <summary>Whether the last posted step has returned (its dialog closed and its command finished).</summary>
        public static bool UnitsIdle() { return !busy; }

        /// <summary>Clicks a mini tab (0 Units, 1 Math, 2 Mini), then the button of that key on its keypad.</summary>
        public static string UnitsMiniKey(int tab, KeyCommands key)
        {
            Control mini = (Control)Steps.Field(App.MainForm, "miniTabs");
            // The mini tab headers are hit at x 10 and 19 px apart downwards, e.g. tab 2 at y 48.
            Steps.Call(Steps.Find<CalcImageTabs>(mini), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, tab * 19 + 10, 0));
            // Only the keypad of the tab just chosen is visible and gets the press.
            foreach (Control c in mini.Controls)
                if (c is CalcImageKeypad && c.Visible)
                    Press(c, key);
            return Steps.X();
        }

        /// <summary>Clicks the button of that key on a keypad: the keypad raises the key as its mouse-up does
        /// (the mouse handlers themselves need the X input focus, which the test display does not always give).</summary>
        internal static void Press(Control keypad, KeyCommands key)
        {
            busy = true;
            // Scanned in 3 px steps; the first point that maps to the key is used, and
            // ArgumentException follows when none does.
            for (int y = 0; y < keypad.Height; y += 3)
                for (int x = 0; x < keypad.Width; x += 3)
                    if ((KeyCommands)Steps.Call(keypad, "GetKeyPressed", x, y) == key)
                    {
                        Steps.Call(keypad, "OnKeypressed", new ImageKeypadEventArgs(key, x, y));
                        busy = false;
                        return;
                    }
            throw new System.ArgumentException(key.ToString());
        }

        /// <summary>Clicks the middle of a region of the display, named by its rectangle field.</summary>
        public static void UnitsClickDisplay(string region)
        {
            busy = true;
            Rectangle r = (Rectangle)Steps.Field(App.MainDisplay, region);
            // The middle of the rectangle, e.g. (10, 20, 40, 10) gives (30, 25); the region comes
            // from the display's own hit test.
            object hit = Steps.Call(App.MainDisplay, "GetRegion", r.X + r.Width / 2, r.Y + r.Height / 2);
            Steps.Call(App.MainDisplay, "OnDisplayClicked", new CalcImageDisplayEventArgs((CalcImageDisplayRegions)hit, r));
            busy = false;
        }

        /// <summary>In the Select Units panel: clicks the quantity, then the unit.</summary>
        public static string UnitsSelectUnit(string quantity, string unit)
        {
            ListBox quantities = (ListBox)Steps.Field(App.MainForm, "quantitiesListBox");
            // IndexOf gives -1 for a name not in the list, which clears the selection instead of
            // throwing.
            quantities.SelectedIndex = quantities.Items.IndexOf(quantity);
            ListBox units = (ListBox)Steps.Field(App.MainForm, "unitsListBox");
            units.SelectedIndex = units.Items.IndexOf(unit);
            // Selecting alone does not apply the unit; the click handler does.
            Steps.Call(units, "OnClick", System.EventArgs.Empty);
            return Steps.X();
        }

        /// <summary>Right-clicks the X value and chooses an item of the display's context menu.</summary>
        public static void UnitsContextMenu(string item)
        {
            busy = true;
            // The context menu acts on the last region clicked, so this is set to the X value, as
            // a right-click there would set it.
            typeof(CalcImageDisplay).GetField("lastRegionClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(App.MainDisplay, CalcImageDisplayRegions.XValue);
            // Every item with that text is clicked; none matching does nothing.
            foreach (MenuItem m in App.MainDisplay.ContextMenu.MenuItems)
                if (m.Text == item)
                    m.PerformClick();
            busy = false;
        }

        /// <summary>In a question dialog: presses the button with that text; gives the texts of all its buttons.</summary>
        public static string UnitsPressButton(Form dialog, string text)
        {
            // Each button's Tag indexes buttonText; the texts are returned in array order, e.g.
            // "°R °C °F K Cancel".
            string[] texts = (string[])Steps.Field(dialog, "buttonText");
            foreach (Control c in dialog.Controls)
                if (c is Button && texts[(int)c.Tag] == text)
                {
                    Steps.Call(c, "OnClick", System.EventArgs.Empty);
                    return string.Join(" ", texts);
                }
            throw new System.ArgumentException(text);
        }
    }
}
