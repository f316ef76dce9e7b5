/*
 * Shared user actions on the main window: typing keys, clicking menus and pressing registration
 * buttons. It also holds reflection helpers that reach private fields and methods of the program's
 * forms and controls. Inside.Do finds a step by name among the test assembly's static classes and
 * runs it on the UI thread, so every method here runs there. Keys returns X as text, so a test can
 * assert on the display right after typing.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Valsara.Advantage;
using Valsara.Advantage.Controls;

namespace Advantage.Tests
{
    /// <summary>What a user does, run on the program's UI thread (see Inside.Do).</summary>
    public static class Steps
    {
        /// <summary>
        /// Public and non-public, instance and static, so Field and Call reach private members of
        /// the program's types.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static object Field(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }

        public static object Call(object o, string name, params object[] args)
        {
            // GetMethod by name alone throws AmbiguousMatchException when the name is overloaded,
            // so a method called this way needs a unique name on its type.
            return o.GetType().GetMethod(name, Any).Invoke(o, args);
        }

        public static Form FindForm(string typeOrCaption)
        {
            // Returns the first open form whose type name or caption matches, or null;
            // Inside.OnForm polls this until a form appears.
            foreach (Form f in Application.OpenForms)
                if (f.GetType().Name == typeOrCaption || f.Text == typeOrCaption)
                    return f;
            return null;
        }

        public static T Find<T>(Control parent, string text = null) where T : Control
        {
            // Depth-first: each child is tested, then searched inside, before its next sibling. A
            // null text accepts any control of type T.
            foreach (Control c in parent.Controls)
            {
                if (c is T && (text == null || c.Text == text)) return (T)c;
                T inner = Find<T>(c, text);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>Presses a button of the registration panel: Register, Evaluate or Exit.</summary>
        public static void RegisterPanel(string button, string code)
        {
            CalcRegister panel = Find<CalcRegister>(App.MainForm);
            // A null code leaves the registration code field as it is.
            if (code != null) panel.RegistrationCode = code;
            // The button is found by its Text, so button must match a caption exactly.
            Find<Button>(panel, button).PerformClick();
        }

        public static bool RegisterPanelShown() { return Find<CalcRegister>(App.MainForm) != null; }

        /// <summary>Types on the keyboard: digits . + - * / =; a letter is its key, an upper-case letter with Shift.</summary>
        public static string Keys(string text)
        {
            foreach (char c in text)
            {
                Keys k;
                switch (c)
                {
                    case '.': k = System.Windows.Forms.Keys.OemPeriod; break;
                    case '+': k = System.Windows.Forms.Keys.Add; break;
                    case '-': k = System.Windows.Forms.Keys.Subtract; break;
                    case '*': k = System.Windows.Forms.Keys.Multiply; break;
                    case '/': k = System.Windows.Forms.Keys.Divide; break;
                    case '=': k = System.Windows.Forms.Keys.Enter; break;
                    case '~': k = System.Windows.Forms.Keys.Escape; break;
                    case '<': k = System.Windows.Forms.Keys.Back; break;
                    default:
                        // Letters and digits cast straight to Keys because Keys.A–Z and D0–D9
                        // equal the upper-case character codes: 'm' becomes Keys.M, and 'M'
                        // becomes Keys.M | Shift.
                        k = (Keys)char.ToUpper(c);
                        if (char.IsUpper(c)) k |= System.Windows.Forms.Keys.Shift;
                        break;
                }
                Key(k);
            }
            return X();
        }

        public static void Key(Keys k)
        {
            // Every key goes to the main form's private ProcessKeyUp with the main display as
            // sender, so only the key-up path is exercised.
            Call(App.MainForm, "ProcessKeyUp", App.MainDisplay, new KeyEventArgs(k));
        }

        /// <summary>The X value as the display shows it, units included.</summary>
        public static string X() { return App.MainDisplay.XValue.ToString() + " " + App.MainDisplay.XValue.UnitSymbol; }

        /// <summary>
        /// Gives an empty string when there is no Y value.
        /// </summary>
        public static string Y() { return App.MainDisplay.YValue == null ? "" : App.MainDisplay.YValue.ToString() + " " + App.MainDisplay.YValue.UnitSymbol; }

        public static void Menu(string top, string item)
        {
            // Captions are compared with '&' removed, and only the direct items of a top-level
            // menu are searched; no match throws with "top > item".
            foreach (MenuItem m in App.MainForm.Menu.MenuItems)
                if (m.Text.Replace("&", "") == top)
                    foreach (MenuItem i in m.MenuItems)
                        if (i.Text.Replace("&", "") == item)
                        {
                            i.PerformClick();
                            return;
                        }
            throw new ArgumentException(top + " > " + item);
        }

        public static void Exit() { Menu("File", "Exit"); }

        public static string CloseMessageBox(Form box)
        {
            string text = "";
            // Collects every string field of the box, public or private, one per line, before
            // closing it; callers therefore test the result with Contains.
            foreach (FieldInfo f in box.GetType().GetFields(Any))
                if (f.FieldType == typeof(string))
                    text += f.GetValue(box) + "\n";
            box.Close();
            return text;
        }
    }
}
