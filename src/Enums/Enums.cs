/*
 * Enumerations shared across the calculator, covering key commands, display regions, tab and
 * keypad indexes, number bases, units and dimensions, registration states and context-menu
 * positions. Members with explicit values keep those numbers whatever their order; the others are
 * numbered from 0 in declaration order.
 */
namespace Valsara.Advantage.Enums
{
    public enum KeyCommands
    {
        /// <summary>
        /// KeyNone is 0, the default of an unset value, so Key0 is 1 and digit n is n + 1; Key10 is
        /// therefore 11.
        /// </summary>
        KeyNone,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        Key10, Key11, Key12, Key13, Key14, Key15,
        KeyA, KeyB, KeyC, KeyD, KeyE, KeyF,
        KeyDecimal, KeyEEX, KeyToggleSign, KeyBackspace, KeyCE, KeyClear, KeyClearC,
        KeyAdd, KeySubtract, KeyMultiply, KeyDivide, KeyEqual, KeyEnter,
        KeySwapXandY, KeyRollStackDown, KeyConvertUnits, KeyPercent, KeyPI,
        KeySquare, KeySquareRoot, KeyYToTheXPower, KeyLog, Key10ToTheXPower, KeyInverse, KeyLn, KeyEToTheXPower,
        KeyFactorial, KeySIN, KeyCOS, KeyTAN, KeyASIN, KeyACOS, KeyATAN,
        KeyMemory, KeyRecall, KeyMemoryPlus, KeyMemorySubtract,
        KeyUnits1, KeyUnits2, KeyUnits3, KeyUnits4, KeyUnits5, KeyUnits6,
        KeyUnits7, KeyUnits8, KeyUnits9, KeyUnits10, KeyUnits11, KeyUnits12,
        KeyOK, KeySettings, KeyHelp, KeyToggleKeypad, KeyPickSolver, KeySolverRecall, KeySolverSet
    }

    public enum CalcImageDisplayRegions
    {
        None, YValue, XValue, UnitType, ConvertUnits, Stack, FIS, DEC
    }

    public enum MainTabTypes
    {
        Keypad, Tape, Memory
    }

    public enum PanelDialogType
    {
        Memory, SelectUnits, ConvertUnits
    }

    public enum KeypadIndex
    {
        MainKeypadWithTabs, TabMini, MiniUnits, Math1, MiniMath, Memory, Tape, TabsOptionsHelp, PopupDialog
    }

    public enum ContentAlignment
    {
        TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight
    }

    public enum Bases
    {
        Bin, Oct, Dec, Hex
    }

    public enum UnitSymbolType
    {
        Base, Metric, English
    }

    public enum UnitConvertTypes
    {
        MainDisplay, MainDisplayPopup, Memory, Tape, Label
    }

    /// <summary>
    /// The explicit values fix each dimension's number, so Time is 8 whatever order the members are
    /// listed in.
    /// </summary>
    public enum Dimensions
    {
        Mass = 0,
        Length = 1,
        Temperature = 2,
        SubstanceAmount = 3,
        ElectricCurrent = 4,
        LuminousIntensity = 5,
        PlaneAngle = 6,
        SolidAngle = 7,
        Time = 8,
        Currency = 9
    }

    /// <summary>
    /// The values 0 to 2 follow the order of the mini tab names in CalcImageTabs (Units, Math,
    /// Mini), so a SelectedTab of 1 is Math.
    /// </summary>
    public enum CalcMiniTabIndexes
    {
        Units = 0,
        Math = 1,
        Minikeypad = 2
    }

    public enum RegistrationType
    {
        Demo, Registered
    }

    public enum RegisterDialogResult
    {
        Exit, Register, Evaluate
    }

    /// <summary>
    /// The numbering has gaps, since 2, 4 and 6 have no member, so Fraction is 8 even though it is
    /// the sixth member.
    /// </summary>
    public enum MainDisplayDVContextMenuItem
    {
        Copy = 0,
        Paste = 1,
        Clear = 3,
        Convert = 5,
        Decimal = 7,
        Fraction = 8
    }

    /// <summary>
    /// The gaps here are at 2, 5, 8 and 10, so Fraction is 12 even though there are nine members.
    /// </summary>
    public enum DVContextMenuItem
    {
        Copy = 0,
        Paste = 1,
        Clear = 3,
        ClearAll = 4,
        Recall = 6,
        RecallUnits = 7,
        Convert = 9,
        Decimal = 11,
        Fraction = 12
    }

    /// <summary>
    /// Mini is the only tab type, and it is the only case for which the CalcImageTabs constructor
    /// sets tab names.
    /// </summary>
    public enum TabTypes
    {
        Mini
    }

    public enum PrecisionMethods
    {
        DecimalPlaces, SignificantFigures
    }

    public enum UnitSystems
    {
        English, Metric
    }
}
