/*
 * Exercises the main window's layout and its persistence: unit buttons, main tab order, the View
 * menu's tab and mini keypad switches, and always-on-top. A restart must then bring back the
 * stack, tape, memory, tab order, unit button and window position. Each test starts through Start,
 * which dismisses the registration panel. A step that opens a dialog or menu is posted, and the
 * dialog is then handled with OnForm or polled with Until. The restart test hands the first run's
 * data folder to a second run, so the second sees only what the first wrote to disk.
 */
using System.Drawing;
using System.Windows.Forms;
using Valsara.Advantage;
using Valsara.Advantage.Controls;
using Valsara.Advantage.Enums;
using Xunit;

namespace Advantage.Tests
{
    public class ViewTests
    {
        /// <summary>
        /// A given dataFolder reuses that folder's settings; null makes ProgramRun create a new,
        /// empty one.
        /// </summary>
        static ProgramRun Start(string dataFolder = null)
        {
            ProgramRun run = new ProgramRun(dataFolder);
            run.Do("RegisterPanel", "Evaluate", null);
            return run;
        }

        [Fact]
        public void AUnitButtonChangedToMileTypesMile()
        {
            using (ProgramRun run = Start())
            {
                // The dialog is modal, so the menu click is posted and the dialog is handled once
                // it shows.
                run.Program.Post("Menu", "File", "Unit Buttons...");
                // The line is read after the selections, so "1:  mile" shows the first button
                // already set to mile.
                Assert.Equal("1:  mile", run.Program.OnForm("Unit Buttons", "ViewPickUnitButton", 0, "Length", "mile"));
                run.Do("Keys", "5");
                // F1 applies unit button 0 to X, which must now carry mile.
                run.Do("Key", Keys.F1);
                Assert.Equal("mile", run.Do("ViewXUnit"));
            }
        }

        [Fact]
        public void ANewTabOrderShowsOnTheTabsAndTheKeypadTabBringsTheKeypadBack()
        {
            using (ProgramRun run = Start())
            {
                // The Options menu runs its own loop, so the press is posted; Until polls the item
                // step, which returns false until the menu exists and then chooses the item.
                run.Program.Post("ViewPressOptions");
                run.Program.Until("ViewOptionsMenuItem", true, "Main Tab Order...");
                // Moving Tape up twice puts it first; Until waits because the order changes only
                // after the dialog's OK has been handled.
                run.Program.OnForm("frmTabOrder", "ViewMoveTabUp", "Tape", 2);
                run.Program.Until("ViewTabOrder", "Tape Keypad Memory");
                // Tab 0 is now Tape, which shows the tape with the mini tabs; tab 1 brings the
                // keypad back alone.
                run.Do("ViewClickTab", 0);
                Assert.Equal("Tape mini", run.Do("ViewShown"));
                run.Do("ViewClickTab", 1);
                Assert.Equal("Keypad", run.Do("ViewShown"));
            }
        }

        [Fact]
        public void TheViewMenuSwitchesTabsAndTheMiniKeypadAndAlwaysOnTopToggles()
        {
            using (ProgramRun run = Start())
            {
                run.Do("Menu", "View", "Math");
                Assert.Equal("Math", run.Do("ViewMiniTab"));
                run.Do("Menu", "View", "Memory");
                Assert.Equal("Memory mini", run.Do("ViewShown"));
                // Hiding the mini keypad leaves only the memory panel, so ViewShown drops "mini".
                run.Do("ViewMenuItem", "miMiniKeypad");
                Assert.Equal("Memory", run.Do("ViewShown"));
                run.Do("Menu", "View", "Keypad");
                Assert.Equal("Keypad", run.Do("ViewShown"));
                run.Do("Menu", "File", "Always on Top");
                // ViewTopMost needs both the form's TopMost and the menu item's check mark.
                Assert.True((bool)run.Do("ViewTopMost"));
            }
        }

        [Fact]
        public void SettingsStackMemoryTapeTabOrderAndPositionSurviveARestart()
        {
            string folder;
            using (ProgramRun run = Start())
            {
                folder = run.DataFolder;
                run.Program.Post("Menu", "File", "Unit Buttons...");
                run.Program.OnForm("Unit Buttons", "ViewPickUnitButton", 0, "Length", "mile");
                run.Program.Post("Menu", "File", "Main Tab Order...");
                run.Program.OnForm("frmTabOrder", "ViewMoveTabUp", "Tape", 2);
                run.Program.Until("ViewTabOrder", "Tape Keypad Memory");
                run.Do("Menu", "File", "Always on Top");
                run.Do("ViewMoveWindow", 130, 140);
                // The second run expects 5.0000 both on the tape and in memory slot 2 after these
                // steps.
                run.Do("Keys", "5m");
                run.Do("ViewClickMemorySlot", 2);
                // Leaves 42 as Y and 7 as X, and puts 12, 30 and 42 on the tape.
                run.Do("Keys", "12+30=+7");
                // Ctrl+Q ends the program, so the run waits for the UI thread; the second run can
                // only pass if the settings were written during this exit.
                run.Do("Key", Keys.Control | Keys.Q);
                run.Program.WaitForExit();
            }
            // Same data folder, so this program reads the settings the first run left.
            using (ProgramRun run = Start(folder))
            {
                Assert.Equal("7.0000 DEC", run.Do("X"));
                Assert.Equal("42.0000 DEC", run.Do("Y"));
                Assert.Equal("Tape Keypad Memory", run.Do("ViewTabOrder"));
                run.Do("ViewClickTab", 0);
                Assert.Equal("Tape mini", run.Do("ViewShown"));
                run.Do("Menu", "View", "Memory");
                // Tape values newest first, then slot 2's value.
                Assert.Equal("42.0000 30.0000 12.0000 5.0000 5.0000", run.Do("ViewTapeAndMemorySlot", 2));
                Assert.Equal("mile", run.Do("ViewUnitButton", 0));
                Assert.True((bool)run.Do("ViewTopMost"));
                Assert.Equal("130,140", run.Do("ViewWindowPosition"));
            }
        }
    }

    public static class ViewSteps
    {
        /// <summary>In the Unit Buttons dialog: picks the button, its quantity and unit, closes; gives the button's line.</summary>
        public static string ViewPickUnitButton(Form dialog, int button, string quantity, string unit)
        {
            ListBox buttons = (ListBox)Steps.Field(dialog, "lstButtons");
            ListBox quantities = (ListBox)Steps.Field(dialog, "lstQuantityTypes");
            ListBox units = (ListBox)Steps.Field(dialog, "lstUnits");
            buttons.SelectedIndex = button;
            // IndexOf gives -1 for a name not in the list, which leaves that list with nothing
            // selected.
            quantities.SelectedIndex = quantities.Items.IndexOf(quantity);
            units.SelectedIndex = units.Items.IndexOf(unit);
            // Read before Close, so it is the button's line as the dialog shows it after these
            // selections.
            string line = buttons.Items[button].ToString();
            dialog.Close();
            return line;
        }

        /// <summary>In the Tab Order dialog: moves that tab up the given times and presses OK.</summary>
        public static void ViewMoveTabUp(Form dialog, string tab, int times)
        {
            // The first ListBox found depth-first in the dialog is taken as the tab list.
            ListBox tabs = Steps.Find<ListBox>(dialog);
            tabs.SelectedIndex = tabs.FindStringExact(tab);
            for (int i = 0; i < times; i++)
                Steps.Find<Button>(dialog, "Up").PerformClick();
            Steps.Find<Button>(dialog, "OK").PerformClick();
        }

        /// <summary>Presses the Options button right of the main tabs (its menu stays open until an item is chosen).</summary>
        public static void ViewPressOptions()
        {
            // Calls the main form's private handler as the tabs keypad would for its settings key,
            // with no sender and a 0,0 position.
            Steps.Call(App.MainForm, "tabsKeypad_KeypadKeyPressed", null, new ImageKeypadEventArgs(KeyCommands.KeySettings, 0, 0));
        }

        /// <summary>Chooses an item of the Options menu once it is open.</summary>
        public static bool ViewOptionsMenuItem(string text)
        {
            ContextMenu menu = (ContextMenu)Steps.Field(App.MainForm, "optionsMenu");
            // Null until the menu has been built, so Until keeps polling.
            if (menu == null) return false;
            foreach (MenuItem item in menu.MenuItems)
                if (item.Text == text)
                {
                    Steps.Call(menu, "Hide"); // Mono's ContextMenu: ends the menu's loop as a click does
                    // Queued so that the item's action, which may open a modal dialog, runs after
                    // this step has returned to Inside.Do.
                    App.MainForm.BeginInvoke(new MethodInvoker(item.PerformClick));
                    return true;
                }
            throw new System.ArgumentException(text);
        }

        /// <summary>Clicks a menu item of the main window by its field (two View items read "Mini Keypad").</summary>
        public static void ViewMenuItem(string field) { ((MenuItem)Steps.Field(App.MainForm, field)).PerformClick(); }

        public static string ViewTabOrder()
        {
            // Joins the enum names of the tabs control's private tabTypes, e.g. "Tape Keypad
            // Memory".
            return string.Join(" ", (MainTabTypes[])Steps.Field(Steps.Field(App.MainForm, "tabs"), "tabTypes"));
        }

        /// <summary>Clicks the main tab at that position.</summary>
        public static void ViewClickTab(int index)
        {
            // The click lands at x = index × 29 + 10, y = 10; index 1 gives x = 39.
            Steps.Call(Steps.Field(App.MainForm, "tabs"), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, index * 29 + 10, 10, 0));
        }

        /// <summary>Which main tab's controls show, and "mini" when the mini tabs show with the Tape or Memory tab.</summary>
        public static string ViewShown()
        {
            Form f = App.MainForm;
            // Each visible part adds a leading space and its name, trimmed at the end.
            string shown = "";
            if (((Control)Steps.Field(f, "mainKeypad")).Visible) shown += " Keypad";
            if (((Control)Steps.Field(f, "tapeDVList")).Visible) shown += " Tape";
            if (((Control)Steps.Field(f, "memoryPanel")).Visible) shown += " Memory";
            // " mini" is added unless the keypad alone shows: memory panel plus mini tabs gives
            // "Memory mini", while the keypad alone gives "Keypad".
            if (shown != " Keypad" && ((Control)Steps.Field(f, "miniTabs")).Visible) shown += " mini";
            return shown.Trim();
        }

        public static string ViewMiniTab()
        {
            // The selected mini tab's enum name, e.g. "Math".
            return ((MiniTabs)Steps.Field(App.MainForm, "miniTabs")).SelectedTab.ToString();
        }

        public static bool ViewTopMost()
        {
            // True only when the form is on top and the menu item is checked as well.
            return App.MainForm.TopMost && ((MenuItem)Steps.Field(App.MainForm, "miTopMost")).Checked;
        }

        public static string ViewXUnit() { return App.MainDisplay.XValue.UnitSymbol; }

        public static string ViewUnitButton(int index) { return App.Settings.quickPickUnits[index]; }

        public static void ViewMoveWindow(int left, int top) { App.MainForm.Location = new Point(left, top); }

        public static string ViewWindowPosition() { return App.MainForm.Left + "," + App.MainForm.Top; }

        /// <summary>Clicks a numbered slot of the memory panel.</summary>
        public static void ViewClickMemorySlot(int slot)
        {
            CalcListImagePad pad = (CalcListImagePad)Steps.Field(App.MainForm, "memoryListPad");
            // y = slot × ItemHeight + 2, two pixels into the row; with an ItemHeight of 16, slot 2
            // gives y = 34.
            int y = slot * pad.ItemHeight + 2;
            // Down, then up at the same point, as a click would send them.
            Steps.Call(pad, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, y, 0));
            Steps.Call(pad, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, y, 0));
        }

        /// <summary>The tape values, newest first, then the value of that memory slot.</summary>
        public static string ViewTapeAndMemorySlot(int slot)
        {
            string text = "";
            // Each tape item's text is followed by a space, then the slot's item is appended.
            foreach (object dv in ((ListBox)Steps.Field(App.MainForm, "tapeDVList")).Items)
                text += dv + " ";
            return text + ((ListBox)Steps.Field(App.MainForm, "memoryDVList")).Items[slot];
        }
    }
}
