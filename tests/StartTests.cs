/*
 * Checks the unregistered start: a wrong serial is refused with a message box, Evaluate opens the
 * calculator, the About box shows the evaluation notice, Help > Register... brings the panel back,
 * and its Exit ends the program.
 */
using Xunit;

namespace Advantage.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheTrialPanelLetsTheUserEvaluateButNotRegisterWithAWrongSerial()
        {
            using (ProgramRun run = new ProgramRun())
            {
                Assert.True((bool)run.Do("RegisterPanelShown"));
                // Register is posted because the error box is modal; MessageBoxText waits for the
                // box by caption, closes it and returns its string fields.
                run.Program.Post("RegisterPanel", "Register", "ABCD-EFGH-JKLM-NPQR");
                Assert.Contains("Invalid serial number", run.Program.MessageBoxText("Registration Error"));
                // Polled, since the posted Register step finishes only after the box has closed.
                run.Program.Until("RegisterPanelShown", true);
                run.Do("RegisterPanel", "Evaluate", null);
                Assert.False((bool)run.Do("RegisterPanelShown"));
                Assert.Equal("42.0000 DEC", run.Do("Keys", "12+30="));

                run.Program.Post("Menu", "Help", "About Advantage...");
                Assert.True((bool)run.Program.OnForm("frmAbout", "StartAboutShowsTheEvaluationNotice"));

                run.Do("Menu", "Help", "Register...");
                Assert.True((bool)run.Do("RegisterPanelShown"));
                // Exit ends the program, so it is posted and the test waits for the UI thread to
                // finish instead of calling back into the form.
                run.Program.Post("RegisterPanel", "Exit", null);
                run.Program.WaitForExit();
            }
        }
    }

    public static class StartSteps
    {
        /// <summary>The About box draws the evaluation notice in blue (a registered copy's text is black).</summary>
        public static bool StartAboutShowsTheEvaluationNotice(System.Windows.Forms.Form about)
        {
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(about.Width, about.Height))
            {
                // The form is drawn before Close, and the scan then works on the bitmap alone.
                about.DrawToBitmap(b, new System.Drawing.Rectangle(0, 0, b.Width, b.Height));
                about.Close();
                // Scans every pixel. Only an exact match with pure Blue's ARGB counts, so a
                // blended edge pixel does not, and the first match returns true.
                for (int x = 0; x < b.Width; x++)
                    for (int y = 0; y < b.Height; y++)
                        if (b.GetPixel(x, y).ToArgb() == System.Drawing.Color.Blue.ToArgb())
                            return true;
                return false;
            }
        }
    }
}
