/*
 * Tests the memory slots, the tape, the stack list and the context menus of the main window in the
 * running program. Each test starts a ProgramRun with the Evaluate registration and enters values
 * with Type, which sends digits and then a function key that sets the unit. The ListSteps methods
 * reach the window's private keypads, list boxes and memory pad through Steps. They raise
 * protected event methods such as OnKeypressed or OnMouseDown directly instead of sending real
 * input, and read list contents back in display form, joined with '|'.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Valsara.Advantage;
using Valsara.Advantage.Controls;
using Valsara.Advantage.Enums;
using Xunit;

namespace Advantage.Tests
{
    public class ListsTests
    {
        static ProgramRun Start()
        {
            ProgramRun run = new ProgramRun();
            run.Do("RegisterPanel", "Evaluate", null);
            return run;
        }

        /// <summary>
        /// Digits come first, then a unit key: in these tests F1 gives feet and F2 gives inches.
        /// </summary>
        static void Type(ProgramRun run, string digits, Keys unitButton)
        {
            run.Do("Keys", digits);
            run.Do("Key", unitButton);
        }

        [Fact]
        public void MemorySlotsStoreAddSubtractAndRecallAndTheMemoryTabConvertsAndClears()
        {
            using (ProgramRun run = Start())
            {
                Type(run, "3", Keys.F1);
                run.Do("ListsPress", "mainKeypad", "KeyMemory");
                Assert.True((bool)run.Do("ListsMemoryPanelShown"));
                // Index 1 is the second slot. Choosing a slot stores X there and closes the panel.
                run.Do("ListsClickSlot", 1);
                Assert.False((bool)run.Do("ListsMemoryPanelShown"));
                Type(run, "6", Keys.F2);
                run.Do("ListsPress", "mainKeypad", "KeyMemoryPlus");
                run.Do("ListsClickSlot", 1);
                Type(run, "1", Keys.F1);
                run.Do("ListsPress", "mainKeypad", "KeyMemorySubtract");
                // 3 ft, plus 6 in, minus 1 ft leaves 2.5 ft in the second slot. The first slot
                // stays empty, hence the leading '|'.
                run.Do("ListsClickSlot", 1);
                Assert.Equal("|2.5000 ft", run.Do("ListsValues", "memory"));
                run.Do("ListsPress", "mainKeypad", "KeyRecall");
                run.Do("ListsClickSlot", 1);
                Assert.Equal("2.5000 ft", run.Do("X"));

                run.Do("Menu", "View", "Memory");
                run.Do("ListsSelect", "memory", 1);
                run.Program.Post("ListsPress", "memoryKeypad", "KeyConvertUnits");
                // The conversion asks for a unit in a question dialog, so the key press is posted
                // and OnForm answers the dialog.
                run.Program.OnForm("frmQuestionDialog", "ListsAnswer", "in");
                run.Program.Until("ListsValues", "|30.0000 in", "memory");
                // Typing 9 changes X first, so the next assertion shows that the recall worked.
                run.Do("Keys", "9");
                run.Do("ListsPress", "memoryKeypad", "KeyRecall");
                Assert.Equal("30.0000 in", run.Do("X"));
                run.Program.Post("ListsPress", "memoryKeypad", "KeyClear");
                run.Program.OnForm("Confirm Memory Clear", "ListsAnswer", "Clear Selected Item");
                run.Program.Until("ListsValues", "", "memory");
            }
        }

        [Fact]
        public void TheTapeRecordsEnteredAndComputedValuesAndItsTabRecallsConvertsAndClears()
        {
            using (ProgramRun run = Start())
            {
                Type(run, "3", Keys.F1);
                run.Do("Keys", "+");
                Type(run, "4", Keys.F1);
                run.Do("Keys", "=");
                // The tape lists newest first: the result 7, then 4 and 3.
                Assert.Equal("7.0000 ft|4.0000 ft|3.0000 ft", run.Do("ListsValues", "tape"));

                run.Do("Menu", "View", "Tape");
                run.Do("ListsSelect", "tape", 1);
                run.Program.Post("ListsPress", "tapeKeypad", "KeyConvertUnits");
                run.Program.OnForm("frmQuestionDialog", "ListsAnswer", "in");
                // Only the selected entry, 4 ft, becomes 48 in.
                run.Program.Until("ListsValues", "7.0000 ft|48.0000 in|3.0000 ft", "tape");
                run.Do("ListsPress", "tapeKeypad", "KeyRecall");
                Assert.Equal("48.0000 in", run.Do("X"));
                run.Program.Post("ListsPress", "tapeKeypad", "KeyClear");
                run.Program.OnForm("Confirm Tape Clear", "ListsAnswer", "Clear Selected Item");
                run.Program.Until("ListsValues", "7.0000 ft|3.0000 ft", "tape");
                run.Program.Post("ListsPress", "tapeKeypad", "KeyClear");
                run.Program.OnForm("Confirm Tape Clear", "ListsAnswer", "Clear All");
                run.Program.Until("ListsValues", "", "tape");
            }
        }

        [Fact]
        public void MemoryRefusesAddingOtherDimensionsAndTheTapeSkipsRepeatsAndDropsTheOldest()
        {
            using (ProgramRun run = Start())
            {
                // The tape holds three entries, so older ones are dropped below.
                run.Do("ListsSetTapeSize", 3);
                run.Do("Keys", "5");
                run.Do("ListsPress", "mainKeypad", "KeyMemory");
                run.Do("ListsClickSlot", 0);
                Type(run, "2", Keys.F1);
                run.Do("ListsPress", "mainKeypad", "KeyMemoryPlus");
                run.Program.Post("ListsClickSlot", 0);
                // Adding 2 ft to a slot holding a unitless 5 is refused with an error message, and
                // the slot keeps its 5.
                Assert.Contains("different dimensions", run.Program.MessageBoxText("Error"));
                run.Program.Until("ListsMemoryPanelShown", false);
                Assert.Equal("5.0000 DEC", run.Do("ListsValues", "memory"));
                Assert.Equal("2.0000 ft|5.0000 DEC", run.Do("ListsValues", "tape"));
                run.Do("Keys", "4+4=");
                // 4 + 4 gives 8 ft. The tape holds one 4 even though 4 was entered twice, and with
                // room for three entries the unitless 5 has dropped off.
                Assert.Equal("8.0000 ft|4.0000 ft|2.0000 ft", run.Do("ListsValues", "tape"));
            }
        }

        [Fact]
        public void TheStackButtonListsTheStackAndAClickRecallsAValue()
        {
            using (ProgramRun run = Start())
            {
                run.Do("Keys", "3+4");
                run.Do("ListsClickDisplay", "Stack");
                // While 4 is still being typed it is listed as entered, without four decimals.
                Assert.Equal("3.0000 DEC|4 DEC", run.Do("ListsValues", "stack"));
                run.Do("ListsClick", "stack", 0);
                // Clicking the first item recalls 3 to X, pushes the finished 4 to Y, and closes
                // the list.
                Assert.Equal("3.0000 DEC", run.Do("X"));
                Assert.Equal("4.0000 DEC", run.Do("Y"));
                Assert.False((bool)run.Do("ListsStackShown"));
            }
        }

        [Fact]
        public void TheContextMenusCopyPasteClearConvertAndSwitchDecimalAndFraction()
        {
            using (ProgramRun run = Start())
            {
                Type(run, "3", Keys.F1);
                run.Program.Post("ListsMenu", "display");
                // Opening the menu with a value in X raises no error form.
                Assert.Null(run.Do("FindForm", "Error"));
                Assert.Equal("Copy Clear Convert Decimal F I F", run.Do("ListsMenu", "display"));
                run.Do("ListsSetClipboardText", "text from another program");
                // Text put on the clipboard by another program does not add Paste to the menu.
                Assert.Equal("Copy Clear Convert Decimal F I F", run.Do("ListsMenu", "display"));
                // After Copy the menu must show Paste, because ListsMenuClick throws for an item
                // that is not shown.
                run.Do("ListsMenuClick", "display", "Copy");
                run.Do("ListsMenuClick", "display", "Clear");
                // Clear keeps the unit, so X becomes 0 ft.
                Assert.Equal("0 ft", run.Do("X"));
                run.Do("ListsMenuClick", "display", "Paste");
                Assert.Equal("3.0000 ft", run.Do("X"));
                run.Do("ListsMenuClick", "display", "F I F");
                Assert.Equal("3' 0\"", run.Do("ListsShownX"));
                run.Do("ListsMenuClick", "display", "Decimal");
                run.Program.Post("ListsMenuClick", "display", "Convert");
                run.Program.OnForm("frmQuestionDialog", "ListsAnswer", "yd");
                // 3 ft converted to yards is 1 yd.
                run.Program.Until("X", "1.0000 yd");

                run.Do("Keys", "=");
                run.Do("Menu", "View", "Tape");
                run.Do("ListsSelect", "tape", 0);
                Assert.Equal("Copy Clear Clear All Recall Recall Units Convert Decimal Fraction", run.Do("ListsMenu", "tape"));
                run.Program.Post("ListsMenuClick", "tape", "Convert");
                run.Program.OnForm("frmQuestionDialog", "ListsAnswer", "in");
                // 1 yd on the tape converted to inches is 36 in. Its menu then offers I F, which
                // shows the value as 36".
                run.Program.Until("ListsValues", "36.0000 in", "tape");
                run.Do("ListsMenuClick", "tape", "I F");
                run.Do("ListsMenuClick", "tape", "Copy");
                Assert.Equal("36\"", run.Do("ListsValues", "tape"));

                run.Do("Menu", "View", "Memory");
                run.Do("ListsSelect", "memory", 4);
                run.Do("ListsMenuClick", "memory", "Paste");
                // The value was pasted into index 4, the fifth slot, so four empty slots come
                // before it.
                Assert.Equal("||||36\"", run.Do("ListsValues", "memory"));
                run.Do("ListsMenuClick", "memory", "Clear");
                Assert.Equal("", run.Do("ListsValues", "memory"));
            }
        }
    }

    public static class ListSteps
    {
        /// <summary>Presses a key of a keypad of the main window (mainKeypad, memoryKeypad, tapeKeypad) by its KeyCommands name.</summary>
        public static void ListsPress(string keypad, string key)
        {
            KeyCommands kc = (KeyCommands)Enum.Parse(typeof(KeyCommands), key);
            // Calls the keypad's OnKeypressed with the parsed command and the point (0, 0),
            // without any mouse input.
            Steps.Call(Steps.Field(App.MainForm, keypad), "OnKeypressed", new ImageKeypadEventArgs(kc, 0, 0));
        }

        /// <summary>Clicks a numbered button of the memory slots (0 is slot 1).</summary>
        public static void ListsClickSlot(int slot)
        {
            Control pad = (Control)Steps.Field(App.MainForm, "memoryListPad");
            // Slot rows are taken as 18 pixels high and y is the middle of a row, so slot 1 gives
            // 27. Both the down and the up event are sent at x = 10.
            int y = slot * 18 + 9;
            Steps.Call(pad, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, y, 0));
            Steps.Call(pad, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 10, y, 0));
        }

        public static bool ListsMemoryPanelShown()
        {
            // The panel counts as shown only when the window's popupVisible flag is set and the
            // memory panel itself is visible.
            return (bool)Steps.Field(App.MainForm, "popupVisible") && ((Control)Steps.Field(App.MainForm, "memoryPanel")).Visible;
        }

        public static bool ListsStackShown()
        {
            Control list = (Control)Steps.Field(App.MainForm, "stackListBox");
            // A list box that is visible but has no parent counts as not shown.
            return list.Visible && list.Parent != null;
        }

        static DimensionalValueListBox List(string list)
        {
            // "stack" maps to stackListBox, and any other name maps to that name plus "DVList",
            // such as tapeDVList.
            return (DimensionalValueListBox)Steps.Field(App.MainForm, list == "stack" ? "stackListBox" : list + "DVList");
        }

        /// <summary>X as the display shows it.</summary>
        public static string ListsShownX() { return DrawValue.CleanupDisplayText(App.MainDisplay.XValue); }

        /// <summary>The values of the list (tape, memory or stack) as shown, an empty memory slot as nothing.</summary>
        public static string ListsValues(string list)
        {
            string[] texts = new string[List(list).Items.Count];
            for (int i = 0; i < texts.Length; i++)
            {
                DimensionalValue dv = (DimensionalValue)List(list).Items[i];
                texts[i] = DrawValue.CleanupDisplayText(dv);
            }
            // Trailing separators from empty slots at the end are trimmed. A memory with only the
            // second slot filled gives "|2.5000 ft", and an all-empty one gives "".
            return string.Join("|", texts).TrimEnd('|');
        }

        public static void ListsSetTapeSize(int size) { App.Settings.TapeStackSize = size; }

        public static void ListsSelect(string list, int index) { List(list).SelectedIndex = index; }

        /// <summary>Clicks an item of the list.</summary>
        public static void ListsClick(string list, int index)
        {
            DimensionalValueListBox box = List(list);
            box.SelectedIndex = index;
            Steps.Call(box, "OnClick", EventArgs.Empty);
        }

        /// <summary>Clicks a region of the display (Stack, XValue, ...).</summary>
        public static void ListsClickDisplay(string region)
        {
            CalcImageDisplayRegions r = (CalcImageDisplayRegions)Enum.Parse(typeof(CalcImageDisplayRegions), region);
            Rectangle rect = (Rectangle)Steps.Call(App.MainDisplay, "GetRegionRectangle", r);
            Steps.Call(App.MainDisplay, "OnDisplayClicked", new CalcImageDisplayEventArgs(r, rect));
        }

        /// <summary>In a question dialog: presses the button showing that text.</summary>
        public static void ListsAnswer(Form dialog, string text)
        {
            // Finds the text in the dialog's buttonText array and presses each button whose Tag
            // holds that index. A text missing from the array gives -1.
            int index = Array.IndexOf((string[])Steps.Field(dialog, "buttonText"), text);
            foreach (Control c in dialog.Controls)
                if (c is Button && (int)c.Tag == index)
                    ((Button)c).PerformClick();
        }

        public static void ListsSetClipboardText(string text) { Clipboard.SetDataObject(text); }

        static ContextMenu Menu(string control)
        {
            ContextMenu menu = control == "display" ? App.MainDisplay.ContextMenu : List(control).ContextMenu;
            // Raising OnPopup lets the program update the menu's items as it does when the menu
            // opens.
            Steps.Call(menu, "OnPopup", EventArgs.Empty);
            return menu;
        }

        /// <summary>Right-clicks the display or a list (tape, memory): the items the context menu shows.</summary>
        public static string ListsMenu(string control)
        {
            string text = "";
            foreach (MenuItem item in Menu(control).MenuItems)
                if (item.Visible && item.Text != "-")
                    text += " " + item.Text;
            return text.Trim();
        }

        /// <summary>Right-clicks the display or a list and chooses a shown item.</summary>
        public static void ListsMenuClick(string control, string text)
        {
            foreach (MenuItem item in Menu(control).MenuItems)
                if (item.Visible && item.Text == text)
                {
                    item.PerformClick();
                    return;
                }
            // When no visible item has that text, the step fails with an ArgumentException.
            throw new ArgumentException(text + " is not in the menu");
        }
    }
}
