using System.Diagnostics;
using Xunit;

namespace IxdaRex.Tests
{
    public class StartTests
    {
        // -ServiceMode through the program's own Main: the exception reporter is set up first, and
        // its static fields read the hidden-string table, which is absent from this tree; the run
        // stops there, before any service starts.
        [Fact]
        public void ServiceModeStartStopsAtTheHiddenStringTable()
        {
            var exe = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "IxdaRex.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" -ServiceMode")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.NotEqual(0, process.ExitCode);
                Assert.Contains("IxdaRex.StubScope.Main", errors.Result);
                Assert.Contains("IxdaRex.BuilderResolver", errors.Result);
            }
        }
    }
}
