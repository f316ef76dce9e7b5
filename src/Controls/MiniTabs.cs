/*
 * Hosts a three-tab strip with one keypad per tab. Each keypad is created the first time its tab
 * is selected and kept for reuse, and only the selected tab's keypad is visible. Key presses from
 * the shown keypad are passed on as this panel's KeypadKeyPressed event, with the panel as sender.
 * The panel spans its parent's width at the strip's height, and the Units keypad is the one shown
 * after construction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Valsara.Advantage.Enums;

namespace Valsara.Advantage.Controls
{
    public class MiniTabs : System.Windows.Forms.Panel
    {
        CalcImageTabs tabs;
        CalcImageKeypad miniKeypad;
        CalcImageKeypad unitsKeypad;
        CalcImageKeypad mathKeypad;
        CalcMiniTabIndexes selectedTab = CalcMiniTabIndexes.Units;

        public MiniTabs(Control parent, int left, int top)
        {
            Parent = parent;

            tabs = new CalcImageTabs(this, TabTypes.Mini, 0, 0, 3, 19, false, 0);
            tabs.MouseDown += new MouseEventHandler(tabs_MouseDown);

            Bounds = new Rectangle(left, top, parent.Width, tabs.Height);

            UpdateTabs();
        }

        /// <summary>
        /// Keypads that were never created are still null and are skipped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (tabs != null)
                tabs.Dispose();
            if (miniKeypad != null)
                miniKeypad.Dispose();
            if (unitsKeypad != null)
                unitsKeypad.Dispose();
            if (mathKeypad != null)
                mathKeypad.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads the new selection back from the tab strip and swaps the visible keypad.
        /// </summary>
        private void tabs_MouseDown(object sender, MouseEventArgs e)
        {
            App.KeyClick();
            selectedTab = (CalcMiniTabIndexes)tabs.SelectedTab;
            UpdateTabs();
        }

        /// <summary>
        /// Creates the selected tab's keypad if needed and hooks its key presses, then hides the
        /// other two and shows it; each keypad is placed using tabs.Right.
        /// </summary>
        private void UpdateTabs()
        {
            App.PushCursor();
            switch( selectedTab)
            {
                case CalcMiniTabIndexes.Minikeypad:
                    if (miniKeypad == null)
                    {
                        miniKeypad = new CalcImageKeypad(this, KeypadIndex.TabMini, 0, tabs.Right);
                        miniKeypad.KeypadKeyPressed += new ImageKeypadEventHandler(ChildKeypadKeyPressed);
                    }
                    if (unitsKeypad != null)
                        unitsKeypad.Visible = false;
                    if (mathKeypad != null)
                        mathKeypad.Visible = false;
                    this.miniKeypad.Visible = true;
                    break;
                case CalcMiniTabIndexes.Units:
                    if (unitsKeypad == null)
                    {
                        unitsKeypad = new CalcImageKeypad(this, KeypadIndex.MiniUnits, 0, tabs.Right);

                        unitsKeypad.KeypadKeyPressed += new ImageKeypadEventHandler(ChildKeypadKeyPressed);
                    }
                    if (miniKeypad != null)
                        miniKeypad.Visible = false;
                    if (mathKeypad != null)
                        mathKeypad.Visible = false;
                    this.unitsKeypad.Visible = true;
                    break;
                case CalcMiniTabIndexes.Math:
                    if (mathKeypad == null)
                    {
                        mathKeypad = new CalcImageKeypad(this, KeypadIndex.Math1, 0, tabs.Right);
                        mathKeypad.KeypadKeyPressed += new ImageKeypadEventHandler(ChildKeypadKeyPressed);
                    }
                    if (unitsKeypad != null)
                        unitsKeypad.Visible = false;
                    if (miniKeypad != null)
                        miniKeypad.Visible = false;
                    this.mathKeypad.Visible = true;
                    break;
            }
            App.PopCursor();
        }

        public event ImageKeypadEventHandler KeypadKeyPressed;

        protected virtual void OnKeypressed(ImageKeypadEventArgs e)
        {
            if (KeypadKeyPressed != null)
                KeypadKeyPressed(this, e);
        }

        /// <summary>
        /// Discards the units keypad so it gets rebuilt. UpdateTabs recreates it at once only if
        /// Units is the selected tab, otherwise on its next selection; nothing happens if it was
        /// never built.
        /// </summary>
        public void RefreshUnits()
        {
            if (unitsKeypad != null)
            {
                unitsKeypad.Dispose();
                unitsKeypad = null;
                UpdateTabs();
            }
        }

        private void ChildKeypadKeyPressed(object sender, ImageKeypadEventArgs e)
        {
            OnKeypressed(e);
        }

        /// <summary>
        /// The value is written to the tab strip and read back, so selectedTab follows whatever the
        /// strip accepted.
        /// </summary>
        public CalcMiniTabIndexes SelectedTab
        {
            get { return selectedTab; }
            set
            {
                tabs.SelectedTab = (int)value;
                selectedTab = (CalcMiniTabIndexes)tabs.SelectedTab;
                UpdateTabs();
            }
        }

        /// <summary>
        /// Reapplies the mini keypad's current base, passing force through. Nothing happens if that
        /// keypad was never built, and any exception is discarded.
        /// </summary>
        public void UpdateMiniKeypad(bool force)
        {
            try
            {
                if (miniKeypad != null)
                    miniKeypad.SetBase(miniKeypad.CurrentBase, force);
            }
            catch
            {
            }
        }

    }
}
