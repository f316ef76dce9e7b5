using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Valsara.Advantage.Enums;

namespace Valsara.Advantage
{
    /// <summary>
    /// The calculator's settings. Every public field is saved in the settings file,
    /// one "name=value" line each (array items separated by '|').
    /// </summary>
    public class CalculatorSettings
    {
        #region "Data Members"

        public bool RPNMode = false;
        public bool AppendToTopOfTape = true;
        public bool ConfirmClears = true;
        public bool Keyclick = true;
        public bool ResetUnitToDefaultOnClear = false;
        public bool RemoveZeroInches = false;
        public bool UseLCD = true;

        public string DefaultCurrencyCode = "USD";
        public DateTime LastExchangeRateUpdateDate = DateTime.MinValue;

        public bool DisplayFeetInchesAsDecimal = true;
        public bool DisplayHoursMinsSecsAsDecimal = true;
        public bool DisplayDegreesAsDecimal = true;
        public bool DisplayNumbersAsDecimal = true;
        public bool DisplayOtherUnitsAsDecimal = true;
        public bool DisplayMillisecondsOnTimeValues = false;
        public bool DisplayMillisecondsOnDegreesValues = false;

        /// <summary>
        /// Whether the mini keypad shows, one entry per MainTabTypes value.
        /// </summary>
        public bool[] DisplayMiniKeypad = new bool[] { true, true, true };

        /// <summary>
        /// Fraction denominator of feet and inches values.
        /// </summary>
        public int FractionDenominator = 16;
        public int OtherFractionDenominator = 16;

        /// <summary>
        /// Number of memory slots (picked with the keys 1..0).
        /// </summary>
        public int MemoryStackSize = 10;
        public int TapeStackSize = 50;

        public PrecisionMethods PrecisionMethod = PrecisionMethods.DecimalPlaces;
        public int PrecisionDecimalPlaces = 4;
        public int PrecisionDecimalThreshold = 10;
        public int PrecisionSigFigs = 6;
        public int PrecisionSigFigThreshold = 10;

        public UnitSystems UnitSystem = UnitSystems.English;

        /// <summary>
        /// Quantity type and unit symbol of each of the 12 unit buttons.
        /// </summary>
        public string[] quickPickQTs = new string[] {
            "Length", "Length", "Length", "Length",
            "Length", "Length", "Area", "Area",
            "Volume", "Volume", "Angle", "Time" };
        public string[] quickPickUnits = new string[] {
            "ft", "in", "yd", "m",
            "cm", "mm", "ft^2^", "m^2^",
            "ft^3^", "gal US", "deg", "hr" };

        /// <summary>
        /// This field is private, so the reflection reader and writer skip it. It is never saved,
        /// and keys restart from "1" for each new settings object.
        /// </summary>
        private int uniqueKey = 0;

        #endregion

        /// <summary>
        /// Returns a key that no other dimensional value has.
        /// </summary>
        public string GetUniqueKey()
        {
            uniqueKey++;
            return uniqueKey.ToString();
        }

        /// <summary>
        /// Whether a new value in the given units shows as a decimal, by the groups of
        /// the Default Decimal Display dialog.
        /// </summary>
        public bool GetInitDecimalDisplayForNewDV(string symbol)
        {
            // Matched case-sensitively. Any symbol not listed, including other casings, falls to
            // DisplayOtherUnitsAsDecimal.
            switch (symbol)
            {
                case "ft":
                case "in":
                    return DisplayFeetInchesAsDecimal;
                case "hr":
                case "min":
                case "s":
                    return DisplayHoursMinsSecsAsDecimal;
                case "deg":
                    return DisplayDegreesAsDecimal;
                case "DEC":
                case "%":
                    return DisplayNumbersAsDecimal;
                default:
                    return DisplayOtherUnitsAsDecimal;
            }
        }

        /// <summary>
        /// Always the Number quantity's DEC unit, whatever UnitSystem is.
        /// </summary>
        public UnitDefinition GetDefaultUnit()
        {
            return App.QuantityTypes["Number"].UnitDefinitions["DEC"];
        }

        public UnitDefinition GetDefaultUnit(string quantityTypeName)
        {
            return GetDefaultUnit(App.QuantityTypes[quantityTypeName]);
        }

        public UnitDefinition GetDefaultUnit(QuantityType qt)
        {
            // Any UnitSystem other than Metric gives the English default.
            if (UnitSystem == UnitSystems.Metric)
                return qt.DefaultSIUnitDefinition;
            return qt.DefaultEnglishUnitDefinition;
        }

        public void ReadSettings(string path)
        {
            ReadFields(this, path);
        }

        public void SaveSettings(string path)
        {
            SaveFields(this, path);
        }

        #region Settings file

        /// <summary>
        /// Sets the public fields of settings from the "name=value" lines of the file;
        /// fields without a line keep their values.
        /// </summary>
        internal static void ReadFields(object settings, string path)
        {
            // A missing file leaves every field at its current value.
            if (!File.Exists(path))
                return;

            foreach (string line in File.ReadAllLines(path))
            {
                // Split at the first '=', so a value may itself contain '='; lines without one are
                // skipped.
                int equals = line.IndexOf('=');
                if (equals < 0)
                    continue;

                // Matched exactly and case-sensitively against public fields; unknown names are
                // skipped.
                FieldInfo field = settings.GetType().GetField(line.Substring(0, equals));
                if (field == null)
                    continue;

                string text = line.Substring(equals + 1);
                if (field.FieldType.IsArray)
                {
                    Array array = (Array)field.GetValue(settings);
                    string[] items = text.Split('|');
                    // The array keeps the length of its field initializer. Extra items in the file
                    // are ignored and missing ones leave the defaults, e.g. two items for
                    // DisplayMiniKeypad change only entries 0 and 1.
                    for (int i = 0; i < array.Length && i < items.Length; i++)
                        array.SetValue(FromText(items[i], field.FieldType.GetElementType()), i);
                }
                else
                    field.SetValue(settings, FromText(text, field.FieldType));
            }
        }

        /// <summary>
        /// Writes the public fields of settings to the file, one "name=value" line each.
        /// </summary>
        internal static void SaveFields(object settings, string path)
        {
            // Overwrites the whole file. Every public field is written, including ones ReadFields
            // left at their defaults.
            StreamWriter sw = new StreamWriter(path);
            foreach (FieldInfo field in settings.GetType().GetFields())
            {
                object value = field.GetValue(settings);
                string text;
                if (value is Array)
                {
                    string[] items = new string[((Array)value).Length];
                    for (int i = 0; i < items.Length; i++)
                        items[i] = Convert.ToString(((Array)value).GetValue(i), CultureInfo.InvariantCulture);
                    text = String.Join("|", items);
                }
                else
                    text = Convert.ToString(value, CultureInfo.InvariantCulture);
                sw.WriteLine(field.Name + "=" + text);
            }
            sw.Close();
        }

        private static object FromText(string text, Type type)
        {
            // Enum values are read by name, as SaveFields writes them. An unknown name or
            // unparsable text throws, which stops ReadFields and leaves the later lines unread.
            if (type.IsEnum)
                return Enum.Parse(type, text);
            // Invariant culture matches SaveFields, so numbers and dates read back the same
            // whatever the user's locale.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
