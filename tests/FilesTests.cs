/*
 * Tests the File and Help menus of the running program. They cover exchange rates fetched from a
 * local Python rate service, the Save As and Save All As files, the text prepared for printing,
 * and the help page beside the assembly. Each test starts a ProgramRun with the Evaluate
 * registration. The dialog steps passed to Program.OnForm are the FileSteps methods, which take
 * the open form and read or press its private controls. The exchange rate test points http_proxy
 * at the service for its length and restores it afterwards.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Valsara.Advantage;
using Xunit;

namespace Advantage.Tests
{
    public class FilesTests
    {
        static ProgramRun Start()
        {
            ProgramRun run = new ProgramRun();
            run.Do("RegisterPanel", "Evaluate", null);
            return run;
        }

        /// <summary>Starts the rate service stand-in (stubs/RateService) on a free loopback port.</summary>
        static Process StartRateService(out int port)
        {
            // Listening on port 0 lets the system pick a free loopback port. The listener is then
            // stopped so the service can bind that same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs/RateService/rate_service.py"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            Process service = Process.Start(new ProcessStartInfo("python3", Path.Combine(dir, "stubs/RateService/rate_service.py") + " " + port) { UseShellExecute = false });
            // Tries to connect up to 100 times, 100 ms apart (about 10 s), and stops once the
            // service accepts. The process is returned either way.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            return service;
        }

        [Fact]
        public void ExchangeRatesListReexpressUpdateFromTheServiceAndConvert()
        {
            int port;
            Process service = StartRateService(out port);
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            // Requests that honour http_proxy then go to the local service on that port.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            try
            {
                using (ProgramRun run = Start())
                {
                    run.Program.Post("Menu", "File", "Currency Exchange Rates...");
                    // Before any update the date part reads "none", because the last update date
                    // is still DateTime.MinValue.
                    Assert.Equal("0.9645 none", run.Program.OnForm("frmExchangeRates", "FilesRate", "EUR"));
                    run.Program.OnForm("frmExchangeRates", "FilesDefaultCurrency", "CHF");
                    // Choosing CHF as the default currency changes the rate shown for EUR.
                    Assert.Equal("1.06422 none", run.Program.OnForm("frmExchangeRates", "FilesRate", "EUR"));
                    run.Program.Post("FilesUpdate");
                    Assert.Contains("Exchange rate update is complete.", run.Program.MessageBoxText("Update Complete"));
                    // After the update, the EUR rate comes from the service and the update date is
                    // today.
                    Assert.Equal("1.03551 " + DateTime.Today.ToShortDateString(), run.Program.OnForm("frmExchangeRates", "FilesRate", "EUR"));
                    service.Kill();
                    service.WaitForExit();
                    // With the service killed, a second update fails with a message.
                    run.Program.Post("FilesUpdate");
                    Assert.Contains("Unable to retrieve exchange rates from the web.", run.Program.MessageBoxText("Update Not Completed"));
                    run.Program.OnForm("frmExchangeRates", "FilesClose");

                    run.Do("Keys", "100");
                    run.Do("UnitsClickDisplay", "uDropDownRectangle");
                    run.Do("UnitsSelectUnit", "Currency", "USD[$]");
                    run.Program.Post("UnitsClickDisplay", "convertButtonRectangle");
                    run.Program.OnForm("Convert Units", "UnitsPressButton", "EUR[€]");
                    // The conversion goes through a posted dialog, so Until polls X until it shows
                    // the EUR amount.
                    run.Program.Until("X", "91.28 EUR[€]");
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("http_proxy", proxy);
                // Also kills the service when the test fails before it could do so itself.
                if (!service.HasExited) service.Kill();
            }
        }

        [Fact]
        public void SaveAsWritesTheShownValuesAndSaveAllAsStackTapeAndMemory()
        {
            using (ProgramRun run = Start())
            {
                run.Do("Keys", "12+30=");
                string shown = Path.Combine(run.DataFolder, "shown.txt"), all = Path.Combine(run.DataFolder, "all.txt");
                run.Program.Post("Menu", "File", "Save As...");
                run.Program.OnForm("Save As", "FilesSave", shown);
                run.Program.Until("FilesFileExists", true, shown);
                Assert.Equal("Advantage\n_________\nStack:\n  42.0000 DEC\n", File.ReadAllText(shown));
                run.Program.Post("Menu", "File", "Save All As...");
                run.Program.OnForm("Save As", "FilesSave", all);
                run.Program.Until("FilesFileExists", true, all);
                string text = File.ReadAllText(all);
                Assert.Contains("Stack:\n---------------------------------------------\n  42.0000 DEC\n", text);
                // The tape lists newest first: 42, then 30 and 12.
                Assert.Contains("Tape:\n---------------------------------------------\n  42.0000 DEC\n  30.0000 DEC\n  12.0000 DEC\n", text);
                Assert.Contains("Memory:\n---------------------------------------------\n  1: \n", text);
                // Memory lists slots 1 to 10, and an empty slot has nothing after its colon.
                Assert.EndsWith("  10: \n", text);
            }
        }

        [Fact]
        public void PrintAndPrintAllPrepareTheSameTextForThePrinter()
        {
            using (ProgramRun run = Start())
            {
                run.Do("Keys", "12+30=");
                run.Program.Post("Menu", "File", "Print");
                // Print leaves Temp.Txt in the current folder while the print dialog is open.
                // FilesPrintCancel reads that file and cancels, and Until waits for the file to be
                // gone.
                Assert.Equal("Advantage\n_________\nStack:\n  42.0000 DEC\n", run.Program.OnForm("Print", "FilesPrintCancel"));
                run.Program.Until("FilesFileExists", false, "Temp.Txt");
                run.Program.Post("Menu", "File", "Print All");
                Assert.Contains("Tape:\n---------------------------------------------\n  42.0000 DEC\n  30.0000 DEC\n  12.0000 DEC\n", (string)run.Program.OnForm("Print", "FilesPrintCancel"));
                run.Program.Until("FilesFileExists", false, "Temp.Txt");
            }
        }

        [Fact]
        public void HelpContentsNamesTheHelpPageNextToTheProgram()
        {
            using (ProgramRun run = Start())
            {
                run.Do("Menu", "Help", "Help Contents...");
                // The help page is looked for in a Help folder beside the program's assembly,
                // whose CodeBase URI is turned into a local path.
                string page = Path.Combine(Path.GetDirectoryName(new Uri(typeof(App).Assembly.CodeBase).LocalPath), "Help", "index.htm");
                Assert.Contains("<title>Advantage Help</title>", File.ReadAllText(page));
            }
        }
    }

    public static class FileSteps
    {
        /// <summary>The rate of that currency as the exchange rate list shows it, and the "Last update" date.</summary>
        public static string FilesRate(Form dialog, string code)
        {
            DataTable rates = (DataTable)((DataGrid)Steps.Field(dialog, "dataGrid")).DataSource;
            string last = App.Settings.LastExchangeRateUpdateDate == DateTime.MinValue ? "none" : App.Settings.LastExchangeRateUpdateDate.ToShortDateString();
            // Returns the Value of the first row whose Symbol matches, followed by the date. If no
            // row matches, it throws an ArgumentException naming the code.
            foreach (DataRow row in rates.Rows)
                if ((string)row["Symbol"] == code)
                    return row["Value"] + " " + last;
            throw new ArgumentException(code);
        }

        public static void FilesDefaultCurrency(Form dialog, string code)
        {
            ComboBox currencies = (ComboBox)Steps.Field(dialog, "cboCurrency");
            // The loop does not stop at a match, so the last item starting with the code ends up
            // selected.
            foreach (object item in currencies.Items)
                if (item.ToString().StartsWith(code))
                    currencies.SelectedItem = item;
        }

        public static void FilesUpdate() { ((Button)Steps.Field(Steps.FindForm("frmExchangeRates"), "btnUpdate")).PerformClick(); }

        public static void FilesClose(Form dialog) { dialog.Close(); }

        /// <summary>In the Save As dialog: types the file name and presses Save.</summary>
        public static void FilesSave(Form dialog, string file)
        {
            // Every ComboBox of the dialog that is still empty gets the file name.
            foreach (Control c in dialog.Controls)
                if (c.GetType() == typeof(ComboBox) && c.Text == "")
                    c.Text = file;
            Steps.Find<Button>(dialog, "Save").PerformClick();
        }

        public static bool FilesFileExists(string file) { return File.Exists(file); }

        /// <summary>While the print dialog is up: the text the program prints (its Temp.Txt); then presses Cancel.</summary>
        public static string FilesPrintCancel(Form dialog)
        {
            string text = File.ReadAllText("Temp.Txt");
            Steps.Find<Button>(dialog, "Cancel").PerformClick();
            return text;
        }
    }
}
