using Xunit;

namespace Advantage.Tests
{
    public class StartTests
    {
        [Fact]
        public void EvaluateOpensTheCalculatorAndAWrongSerialIsRefused()
        {
            using (ProgramRun run = new ProgramRun())
            {
                Assert.True((bool)run.Do("RegisterPanelShown"));
                run.Program.Post("RegisterPanel", "Register", "ABCD-EFGH-JKLM-NPQR");
                Assert.Contains("Invalid serial number", run.Program.MessageBoxText("Registration Error"));
                run.Program.Until("RegisterPanelShown", true);
                run.Do("RegisterPanel", "Evaluate", null);
                Assert.False((bool)run.Do("RegisterPanelShown"));
                Assert.Equal("42.0000 DEC", run.Do("Keys", "12+30="));
            }
        }
    }
}
