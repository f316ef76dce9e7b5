/*
 * Lets the user assign a quantity type and a unit to each of twelve quick-pick buttons kept in the
 * CalculatorSettings passed in. Three lists form a cascade. Picking a button selects its stored
 * type and unit. Picking a type fills the unit list and selects its first unit. Picking a unit
 * writes both choices into that button's slot and refreshes its label. loadingDisplay silences the
 * handlers while code changes selections, so only the user's choices reach the settings. Closing
 * saves those settings and stores the position shared with the other option dialogs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valsara.Advantage.Controls;

namespace Valsara.Advantage.Forms
{
    public class frmQuickPickUnits : Form
    {
        bool loadingDisplay = false;
        /// <summary>
        /// Changes are written into this object as the user picks them, and closing saves it on
        /// every path.
        /// </summary>
        CalculatorSettings settings;
        SuperscriptListBox lstButtons;
        SuperscriptListBox lstQuantityTypes;
        SuperscriptListBox lstUnits;

        public frmQuickPickUnits(CalculatorSettings settings)
        {
            App.PushCursor();
            this.settings = settings;
            LoadControls();
            this.Closing += new CancelEventHandler(this.frmQuickPickUnits_Closing);
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(this.frmQuickPickUnits_KeyDown);
            LoadSettings();
            this.TopMost = App.WinSettings.TopMost;
            App.PopCursor();
        }

        private void frmQuickPickUnits_Closing(object sender, CancelEventArgs e)
        {
            settings.SaveSettings(App.ApplicationSettingsPath + "\\Settings");
            if (WindowState == FormWindowState.Normal)
            {
                App.WinSettings.OptionsFormLeft = this.Left;
                App.WinSettings.OptionsFormTop = this.Top;
            }
        }

        private void LoadControls()
        {
            lstButtons = new SuperscriptListBox();
            // Each list sits inside one of the three frames that OnPaint draws, 80 pixels apart.
            lstButtons.Bounds = new Rectangle(3, 17, 74, 274);
            lstButtons.BorderStyle = BorderStyle.None;
            lstButtons.SelectedIndexChanged += new EventHandler(this.lstButtons_SelectedIndexChanged);

            lstQuantityTypes = new SuperscriptListBox();
            lstQuantityTypes.Bounds = new Rectangle(83, 17, 74, 274);
            lstQuantityTypes.BorderStyle = BorderStyle.None;
            lstQuantityTypes.SelectedIndexChanged += new EventHandler(this.lstQuantityTypes_SelectedIndexChanged);

            lstUnits = new SuperscriptListBox();
            lstUnits.Bounds = new Rectangle(163, 17, 74, 274);
            lstUnits.BorderStyle = BorderStyle.None;
            lstUnits.SelectedIndexChanged += new EventHandler(this.lstUnits_SelectedIndexChanged);

            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ClientSize = new Size(240, 295);
            this.Controls.Add(lstButtons);
            this.Controls.Add(lstQuantityTypes);
            this.Controls.Add(lstUnits);
            this.Text = "Unit Buttons";
            this.BackColor = Color.White;
            this.StartPosition = FormStartPosition.Manual;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Icon = App.Images.GetAppIcon();
            this.ShowInTaskbar = false;
            this.Location = new Point(App.WinSettings.OptionsFormLeft, App.WinSettings.OptionsFormTop);
        }

        private void LoadSettings()
        {
            loadingDisplay = true;
            // Only built-in types with at least one unit are listed; a stored type missing from
            // this list gives IndexOf -1, and no type is selected.
            foreach (QuantityType qt in App.QuantityTypes)
            {
                if (qt.IsBuiltIn && qt.UnitDefinitions.Count > 0)
                    lstQuantityTypes.Items.Add(qt.Name);
            }
            // Indexes 0 to 11 of quickPickUnits and quickPickQTs are read, so each must hold at
            // least twelve entries.
            for (int i = 0; i < 12; i++)
            {
                lstButtons.Items.Add(ButtonText(i));
            }
            // The flag is cleared before the first button is selected, so
            // lstButtons_SelectedIndexChanged runs and loads that button's type and unit.
            loadingDisplay = false;
            lstButtons.SelectedIndex = 0;
        }

        private string ButtonText(int index)
        {
            // For example, index 0 holding the unit "ft" gives the label "1:  ft".
            return (index + 1).ToString() + ":  " + settings.quickPickUnits[index];
        }

        // lists the units of the selected quantity type and selects the given unit
        private void LoadUnits(string unitSymbol)
        {
            lstUnits.Items.Clear();
            // With no type selected, the unit list stays empty.
            if (lstQuantityTypes.SelectedIndex < 0) return;
            foreach (UnitDefinition ud in App.QuantityTypes[lstQuantityTypes.SelectedItem.ToString()].UnitDefinitions)
            {
                lstUnits.Items.Add(ud.Symbol);
            }
            // IndexOf returns -1 when the symbol is absent, for example for the empty string
            // passed from the type handler, which leaves no unit selected.
            lstUnits.SelectedIndex = lstUnits.Items.IndexOf(unitSymbol);
        }

        private void lstButtons_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay && lstButtons.SelectedIndex >= 0)
            {
                loadingDisplay = true;
                // Selecting the type would otherwise run lstQuantityTypes_SelectedIndexChanged and
                // replace the button's stored unit with the first unit of the type.
                lstQuantityTypes.SelectedIndex = lstQuantityTypes.Items.IndexOf(settings.quickPickQTs[lstButtons.SelectedIndex]);
                LoadUnits(settings.quickPickUnits[lstButtons.SelectedIndex]);
                loadingDisplay = false;
            }
        }

        private void lstQuantityTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay && lstQuantityTypes.SelectedIndex >= 0)
            {
                loadingDisplay = true;
                // An empty symbol leaves no unit selected. The flag is then cleared before index 0
                // is chosen, so lstUnits_SelectedIndexChanged stores the first unit for the
                // current button. Index 0 exists because only types with units are listed.
                LoadUnits("");
                loadingDisplay = false;
                lstUnits.SelectedIndex = 0;
            }
        }

        private void lstUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!loadingDisplay && lstUnits.SelectedIndex >= 0)
            {
                // The type and unit are stored at the same button index, so the two arrays stay
                // paired.
                int index = lstButtons.SelectedIndex;
                settings.quickPickQTs[index] = lstQuantityTypes.SelectedItem.ToString();
                settings.quickPickUnits[index] = lstUnits.SelectedItem.ToString();
                loadingDisplay = true;
                // The selection is set again after the label is replaced, with the flag on so
                // lstButtons_SelectedIndexChanged does not reload the other two lists.
                lstButtons.Items[index] = ButtonText(index);
                lstButtons.SelectedIndex = index;
                loadingDisplay = false;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Each frame encloses one list set in LoadControls; for example, "Quantity" at x 81
            // holds the list at x 83.
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Button", 1, 1, 78, 292);
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Quantity", 81, 1, 78, 292);
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Unit", 161, 1, 78, 292);
            base.OnPaint(e);
        }

        private void frmQuickPickUnits_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                this.Close();
        }
    }
}
