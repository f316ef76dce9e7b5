namespace Valsara.Advantage
{
    /// <summary>
    /// Window positions and the stay-on-top choice, saved in their own settings file.
    /// </summary>
    public class CalculatorWinSettings
    {
        public int MainFormLeft = 100;
        public int MainFormTop = 100;
        public int OptionsFormLeft = 100;
        public int OptionsFormTop = 100;
        public bool TopMost = false;

        /// <summary>
        /// Uses the same reader and writer, so each public field here is a line in this file; a
        /// missing file keeps these defaults.
        /// </summary>
        public void ReadSettings(string path)
        {
            CalculatorSettings.ReadFields(this, path);
        }

        public void SaveSettings(string path)
        {
            CalculatorSettings.SaveFields(this, path);
        }
    }
}
