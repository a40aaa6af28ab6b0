using System.Collections.Generic;
using System.Threading;
using SELLELIN.valreNo.Tools;
using Xunit;

namespace Program.Tests.ValreNoTools
{
    public class CommandLineProcessTests
    {
        [Fact]
        public void StartReportsTheOutputLinesAndTheExitCode()
        {
            CommandLineProcess process = new CommandLineProcess();
            List<string> lines = new List<string>();
            ManualResetEventSlim exited = new ManualResetEventSlim();
            int exitCode = 0;
            process.OutputLine += (sender, e) => { lock (lines) lines.Add(e.OutputType + " " + e.Text); };
            process.Exited += (sender, e) => { exitCode = e.ExitCode; exited.Set(); };

            // The child lives on a moment after writing, so the output reader is running before it ends.
            Assert.True(process.Start("sh", "-c \"echo out; echo err >&2; sleep 0.3; exit 3\""));

            Assert.True(exited.Wait(10000));
            Assert.Equal(3, exitCode);
            lock (lines)
            {
                Assert.Contains("StdOut out", lines);
                Assert.Contains("StdErr err", lines);
            }
        }

        [Fact]
        public void StartRunsTheCommandGivenToTheConstructor()
        {
            CommandLineProcess process = new CommandLineProcess("sh", "-c \"exit 4\"");
            ManualResetEventSlim exited = new ManualResetEventSlim();
            int exitCode = 0;
            process.Exited += (sender, e) => { exitCode = e.ExitCode; exited.Set(); };

            Assert.True(process.Start());
            Assert.True(exited.Wait(10000));
            Assert.Equal(4, exitCode);
        }
    }
}
