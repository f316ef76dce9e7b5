/*
 * Shows the exchange rate table in a read-only grid, with a drop-down for choosing the default
 * currency and a button that refreshes the rates from the web. Both the refresh and a currency
 * change replace the shared rates table with a fresh App.LoadExchangeRateList result and rebind
 * the grid to it. The form opens at the position stored in App.WinSettings and writes its position
 * back there when it closes. The last-update text is painted in OnPaint and redrawn directly after
 * a successful refresh.
 */
namespace Valsara.Advantage.Forms {
    using System;
    using System.Web.Services.Protocols;
    using System.Data;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

    class frmExchangeRates : Form {

        private DataGrid dataGrid;
        /// <summary>
        /// Replaced rather than edited on every reload, so the grid's DataSource must be reassigned
        /// each time.
        /// </summary>
        private DataTable rates;
        private Button btnUpdate;
        private ComboBox cboCurrency;

        public frmExchangeRates() {

            Text = App.Title;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ClientSize = new Size(240, 295);
            BackColor = Color.White;
            StartPosition = FormStartPosition.Manual;
            MaximizeBox = false;
            MinimizeBox = false;
            Icon = App.Images.GetAppIcon();
            this.ShowInTaskbar = false;
            this.Location = new Point(App.WinSettings.OptionsFormLeft, App.WinSettings.OptionsFormTop);

            rates = App.LoadExchangeRateList();

            dataGrid = new DataGrid();
            dataGrid.Bounds = new Rectangle(3, 68, 234, 200);
            dataGrid.AllowSorting = false;
            dataGrid.CaptionVisible = false;
            dataGrid.GridLineStyle = DataGridLineStyle.None;
            dataGrid.ColumnHeadersVisible = false;
            dataGrid.Font = App.Fonts.Regular8;

            dataGrid.RowHeadersVisible = false;
            DataGridTableStyle tableStyle = new DataGridTableStyle();
            tableStyle.AllowSorting = false;
            tableStyle.ColumnHeadersVisible = false;
            tableStyle.ReadOnly = true;
            tableStyle.RowHeadersVisible = false;
            tableStyle.GridLineStyle = DataGridLineStyle.None;
            // This style applies only when the bound table's TableName is "Rates"; otherwise the
            // grid shows its default columns instead of the three below.
            tableStyle.MappingName = "Rates";
            DataGridTextBoxColumn col = new DataGridTextBoxColumn();
            col.MappingName = "Symbol";
            col.Width = 50;
            tableStyle.GridColumnStyles.Add(col);
            col = new DataGridTextBoxColumn();
            col.MappingName = "Name";
            col.Width = 103;
            tableStyle.GridColumnStyles.Add(col);
            col = new DataGridTextBoxColumn();
            col.MappingName = "Value";
            col.Width = 60;
            tableStyle.GridColumnStyles.Add(col);
            dataGrid.TableStyles.Add(tableStyle);
            dataGrid.DataSource = rates;
            dataGrid.TabIndex = 1;
            Controls.Add(dataGrid);

            btnUpdate = new Button();
            btnUpdate.Bounds = new Rectangle(160, 270, 76, 19);
            btnUpdate.Text = "Update";
            btnUpdate.Font = App.Fonts.Bold8;
            btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            btnUpdate.BackColor = SystemColors.Control;
            Controls.Add(btnUpdate);

            cboCurrency = new ComboBox();
            cboCurrency.Bounds = new Rectangle(4, 20, 232, 30);
            cboCurrency.DropDownStyle = ComboBoxStyle.DropDownList;

            // Each item is the formatted column 1 value, then "  -  ", then column 0. The item
            // whose column 1 matches the default currency code becomes selected through
            // Items.Count - 1, since it was just added. If no row matches, nothing is selected.
            for (int i = 0; i < rates.Rows.Count; i++) {
                cboCurrency.Items.Add(
                    App.FormatCurrencySymbolWithCode(
                        rates.Rows[i][1].ToString()) + "  -  " + rates.Rows[i][0].ToString()
                );
                if (rates.Rows[i][1].ToString() == App.Settings.DefaultCurrencyCode) {
                    cboCurrency.SelectedIndex = cboCurrency.Items.Count - 1;
                }
            }

            // Attached only after the loop, so setting SelectedIndex while filling the list does
            // not run the handler and save settings.
            cboCurrency.SelectedValueChanged += new System.EventHandler(this.cboCurrency_SelectedValueChanged);

            cboCurrency.TabIndex = 0;
            Controls.Add(cboCurrency);
            TopMost = App.WinSettings.TopMost;

        }

        protected override void OnPaint(PaintEventArgs e) {
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Currency Exchange Rates", 1, 50, 238, 242);
            App.DrawUtilities.DrawFrameWithCaption(e.Graphics, "Default Currency", 1, 1, 238, 45);
            // DateTime.MinValue means rates were never fetched, so "none" is shown.
            e.Graphics.DrawString("Last update: " + (App.Settings.LastExchangeRateUpdateDate == DateTime.MinValue ? "none" : App.Settings.LastExchangeRateUpdateDate.ToShortDateString()), App.Fonts.Regular9, App.Brushes.Black, 3, 272);
            base.OnPaint(e);
        }

        protected override void OnClosing(CancelEventArgs e) {
            // Only the Normal state is saved, so a minimized or maximized window does not
            // overwrite the stored position.
            if (WindowState == FormWindowState.Normal) {
                App.WinSettings.OptionsFormLeft = this.Left;
                App.WinSettings.OptionsFormTop = this.Top;
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// PushCursor and PopCursor bracket the work. If GetExchangeRatesFromWeb returns false,
        /// nothing is reloaded or redrawn.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e) {

            App.PushCursor();
            if (App.GetExchangeRatesFromWeb()) {

                //1.8 - make sure all the quantity types have their conversion values set right
                App.QuantityTypes.LoadCurrencies();

                // reload the rates into the grid
                rates = App.LoadExchangeRateList();
                dataGrid.DataSource = rates;

                // Clears the old last-update text with a white rectangle at the spot OnPaint uses,
                // then draws the new date there without a full repaint.
                Graphics g = this.CreateGraphics();
                g.FillRectangle(App.Brushes.White, 3, 272, 155, 19);
                g.DrawString("Last update: " + (App.Settings.LastExchangeRateUpdateDate == DateTime.MinValue ? "none" : App.Settings.LastExchangeRateUpdateDate.ToShortDateString()), App.Fonts.Regular9, App.Brushes.Black, 3, 272);

                MessageBox.Show("Exchange rate update is complete.", "Update Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                g.Dispose();

            }

            App.PopCursor();

        }

        private void cboCurrency_SelectedValueChanged(object sender, EventArgs e) {

            string isoCode = cboCurrency.SelectedItem.ToString();
            // The first three characters of the item text are taken as the ISO code. This holds
            // only when FormatCurrencySymbolWithCode puts the code at the start of its output.
            isoCode = isoCode.Substring(0, 3);
            // Only a real change is acted on. The code is saved to the Settings file, the quantity
            // types are reset to the unit found under the formatted code, and the rates are
            // reloaded.
            if (App.Settings.DefaultCurrencyCode != isoCode) {

                App.Settings.DefaultCurrencyCode = isoCode;
                App.Settings.SaveSettings(App.ApplicationSettingsPath + "\\Settings");

                App.QuantityTypes.ResetDefaultCurrency(App.UnitDefinitions[App.FormatCurrencySymbolWithCode(isoCode)]);

                // also, update the grid to show the new prices in the new currency
                rates = App.LoadExchangeRateList();
                dataGrid.DataSource = rates;

            }

        }

    }
}
