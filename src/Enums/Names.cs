/*
 * Maps the Dimensions and MainTabTypes enums to display names, unit symbols and tab images through
 * static switch lookups, and keeps no state of its own. GetBaseUnitSymbol picks one of three
 * symbol tables by UnitSymbolType: Metric, English, or a fallback table of one-letter codes for
 * any other type. In the Metric and English tables the Currency symbol is built from the default
 * currency code in settings on each call, so it follows changes to that setting. Unmatched enum
 * values get an empty string, "None", or a blank 2×2 bitmap rather than an exception.
 */
namespace Valsara.Advantage.Enums
{
    using System.Drawing;

    public class Names
    {
        /// <summary>
        /// The private constructor means the class is used only through its static members.
        /// </summary>
        private Names()
        {
        }

        public static string GetName(Dimensions dimension)
        {
            switch (dimension)
            {
                case Dimensions.Mass:
                    return "Mass";
                case Dimensions.Length:
                    return "Length";
                case Dimensions.Temperature:
                    return "Temperature";
                case Dimensions.SubstanceAmount:
                    return "Substance Amount";
                case Dimensions.ElectricCurrent:
                    return "Electric Current";
                case Dimensions.LuminousIntensity:
                    return "Luminous Intensity";
                case Dimensions.PlaneAngle:
                    return "Plane Angle";
                case Dimensions.SolidAngle:
                    return "Solid Angle";
                case Dimensions.Time:
                    return "Time";
                case Dimensions.Currency:
                    return "Currency";
                // Any other value yields an empty string, so callers get no label rather than an
                // exception.
                default:
                    return "";
            }
        }

        public static string GetBaseUnitSymbol(Dimensions dimension, UnitSymbolType unitSymbolType)
        {
            // The Metric and English tables are tried first; every other UnitSymbolType drops to
            // the final else.
            if (unitSymbolType == UnitSymbolType.Metric)
            {
                switch (dimension)
                {
                    case Dimensions.Mass:
                        return "kg";
                    case Dimensions.Length:
                        return "m";
                    case Dimensions.Temperature:
                        return "K";
                    case Dimensions.SubstanceAmount:
                        return "mol";
                    case Dimensions.ElectricCurrent:
                        return "A";
                    case Dimensions.LuminousIntensity:
                        return "cd";
                    case Dimensions.PlaneAngle:
                        return "rad";
                    case Dimensions.SolidAngle:
                        return "sr";
                    case Dimensions.Time:
                        return "s";
                    case Dimensions.Currency:
                        // This is resolved when called rather than fixed, so it reflects the
                        // current default currency code.
                        return App.FormatCurrencySymbolWithCode(App.Settings.DefaultCurrencyCode);
                    default:
                        return "";
                }
            }
            else if (unitSymbolType == UnitSymbolType.English)
            {
                switch (dimension)
                {
                    case Dimensions.Mass:
                        return "lb";
                    case Dimensions.Length:
                        return "ft";
                    case Dimensions.Temperature:
                        // English temperature uses degrees Rankine, the absolute scale, in the
                        // same way the metric table uses kelvin.
                        return "°R";
                    case Dimensions.SubstanceAmount:
                        return "lbmole";
                    case Dimensions.ElectricCurrent:
                        // Current, luminous intensity, both angles and time use the same symbols
                        // as the metric table.
                        return "A";
                    case Dimensions.LuminousIntensity:
                        return "cd";
                    case Dimensions.PlaneAngle:
                        return "rad";
                    case Dimensions.SolidAngle:
                        return "sr";
                    case Dimensions.Time:
                        return "s";
                    case Dimensions.Currency:
                        return App.FormatCurrencySymbolWithCode(App.Settings.DefaultCurrencyCode);
                    default:
                        return "";
                }
            }
            else
            {
                // These one-letter codes are not unit symbols and do not match the other tables;
                // for example, SubstanceAmount gives "s" and SolidAngle gives "A".
                switch (dimension)
                {
                    case Dimensions.Mass:
                        return "M";
                    case Dimensions.Length:
                        return "L";
                    case Dimensions.Temperature:
                        return "T";
                    case Dimensions.SubstanceAmount:
                        return "s";
                    case Dimensions.ElectricCurrent:
                        return "C";
                    case Dimensions.LuminousIntensity:
                        return "I";
                    case Dimensions.PlaneAngle:
                        return "a";
                    case Dimensions.SolidAngle:
                        return "A";
                    case Dimensions.Time:
                        return "t";
                    case Dimensions.Currency:
                        return "c";
                    default:
                        return "";
                }
            }
        }

        public static Bitmap GetMainTabBitmap(MainTabTypes mainTabType)
        {
            switch (mainTabType)
            {
                case MainTabTypes.Keypad:
                    return App.Images.Keypad;
                case MainTabTypes.Tape:
                    return App.Images.Tape;
                case MainTabTypes.Memory:
                    return App.Images.Memory;
                default:
                    // Returns a new blank 2×2 bitmap instead of null, so callers always get an
                    // image to draw. Each call allocates a fresh bitmap.
                    return new Bitmap(2,2);
            }
        }

        /// <summary>
        /// This overload covers tabs. Its default is "None", unlike the empty string the Dimensions
        /// overload returns.
        /// </summary>
        public static string GetName(MainTabTypes mainTabType)
        {
            switch (mainTabType)
            {
                case MainTabTypes.Keypad:
                    return "Main Keypad";
                case MainTabTypes.Tape:
                    return "Tape";
                case MainTabTypes.Memory:
                    return "Memory";
                default:
                    return "None";
            }
        }
    }
}
