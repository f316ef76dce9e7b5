using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Valsara.Advantage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Advantage.Tests
{
    /// <summary>
    /// One run of the program: App.Main in an AppDomain of its own (App keeps its state in statics),
    /// with its own settings folder. Steps run on the program's UI thread as static methods of Steps.
    /// </summary>
    public class ProgramRun : IDisposable
    {
        public readonly string DataFolder;
        public Inside Program;

        public ProgramRun(string dataFolder = null)
        {
            // A fresh folder per run unless one is given, so runs never share settings.
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "advantage-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            // The program keeps its settings under XDG_DATA_HOME, so they land in SettingsFolder.
            // The variable is process-wide, which is why test parallelization is disabled.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            // The domain is not unloaded: Mono waits forever for the program's finished UI thread.
            AppDomain domain = AppDomain.CreateDomain("run", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            // Inside is a MarshalByRefObject, so Program is a proxy and every call runs in the new
            // domain, where App's statics are its own.
            Program = (Inside)domain.CreateInstanceAndUnwrap(typeof(Inside).Assembly.FullName, typeof(Inside).FullName);
            Program.Start();
        }

        public string SettingsFolder { get { return Path.Combine(DataFolder, "Advantage"); } }

        public object Do(string step, params object[] args) { return Program.Do(step, args); }

        public void Dispose()
        {
            // Cleanup only: a failed test keeps its own message.
            try
            {
                // Exit is posted only while the UI thread is alive.
                if (Program.Running) Program.Post("Exit");
                Program.WaitForExit();
            }
            catch (Exception)
            {
            }

        }
    }

    public class Inside : MarshalByRefObject
    {
        Thread ui;
        static string error;

        public void Start()
        {
            // Main is private static, hence NonPublic.
            MethodInfo main = typeof(App).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            ui = new Thread(() =>
            {
                try { main.Invoke(null, null); }
                catch (Exception e) { error = e.ToString(); }
            });
            // Windows Forms needs an STA thread for the clipboard and common dialogs.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Steps invoke on App.MainForm, so its handle has to exist first.
            WaitFor(() => App.MainForm != null && App.MainForm.IsHandleCreated && App.MainForm.Visible);
        }

        public bool Running { get { return ui.IsAlive; } }

        public void WaitForExit()
        {
            if (!ui.Join(60000))
            {
                string forms = "";
                foreach (Form f in Application.OpenForms) forms += " " + f.GetType().Name + ":" + f.Text;
                throw new Exception("the program did not exit" + forms);
            }
        }

        /// <summary>Runs Steps.step on the UI thread and returns its result.</summary>
        public object Do(string step, params object[] args)
        {
            MethodInfo m = Step(step);
            try
            {
                // Invoke blocks until the step returns.
                return App.MainForm.Invoke(new Func<object>(() => m.Invoke(null, args)));
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the step's own exception text instead of the reflection wrapper.
                throw new Exception(e.InnerException.ToString());
            }
        }

        /// <summary>The public static method of that name in the test assembly's static classes.</summary>
        static MethodInfo Step(string name)
        {
            foreach (Type t in typeof(Steps).Assembly.GetTypes())
                if (t.IsAbstract && t.IsSealed && t.GetMethod(name) != null)
                    return t.GetMethod(name);
            throw new ArgumentException("no step " + name);
        }

        /// <summary>Waits until Steps.step gives the expected result.</summary>
        public void Until(string step, object expected, params object[] args)
        {
            // Polls through Do until the result equals expected; expected needs the step's return
            // type, true for bool.
            WaitFor(() => expected.Equals(Do(step, args)));
        }

        /// <summary>Starts Steps.step on the UI thread without waiting: for steps that open a modal dialog.</summary>
        public void Post(string step, params object[] args)
        {
            MethodInfo m = Step(step);
            // BeginInvoke returns at once, so a step that opens a modal dialog does not block the
            // test.
            App.MainForm.BeginInvoke(new MethodInvoker(() => m.Invoke(null, args)));
        }

        /// <summary>Waits for a shown form of the given type name or caption, then runs Steps.step on it.</summary>
        public object OnForm(string typeOrCaption, string step, params object[] args)
        {
            Form form = null;
            WaitFor(() => (form = Steps.FindForm(typeOrCaption)) != null && form.Visible);
            object[] all = new object[args.Length + 1];
            all[0] = form;
            args.CopyTo(all, 1);
            MethodInfo m = Step(step);
            return form.Invoke(new Func<object>(() => m.Invoke(null, all)));
        }

        /// <summary>Waits for a message box with that caption, closes it and returns its text.</summary>
        public string MessageBoxText(string caption)
        {
            return (string)OnForm(caption, "CloseMessageBox");
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Gives up after 60 seconds, polling every 50 ms. A failure in the program's thread is
            // reported first, a timeout with the open forms.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!condition())
            {
                if (error != null) throw new Exception(error);
                if (DateTime.Now > end)
                {
                    string forms = "";
                    foreach (Form f in Application.OpenForms) forms += " " + f.GetType().Name + ":" + f.Text;
                    throw new Exception("timed out; open forms:" + forms + " main " + (App.MainForm != null));
                }
                Thread.Sleep(50);
            }
        }
    }
}
