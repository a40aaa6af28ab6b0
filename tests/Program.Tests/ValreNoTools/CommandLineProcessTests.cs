/*
 * Runs real child processes through sh and seq to check that CommandLineProcess reports each
 * output line, tagged StdOut or StdErr, through OutputLine and the exit code through Exited. The
 * tests need a POSIX shell and seq on the path. Each waits on Exited for up to ten seconds, and
 * those with large output abort the child on timeout so it is not left running. One test points
 * COMSPEC at a script that behaves as an interactive shell, because Start with the shell flag runs
 * the program that variable names; it restores the variable afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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
            // Locked because the handler can run on another thread than the test's; each entry
            // joins the stream tag and the text.
            process.OutputLine += (sender, e) => { lock (lines) lines.Add(e.OutputType + " " + e.Text); };
            process.Exited += (sender, e) => { exitCode = e.ExitCode; exited.Set(); };

            // The child lives on a moment after writing, so the output reader is running before it ends.
            Assert.True(process.Start("sh", "-c \"echo out; echo err >&2; sleep 0.3; exit 3\""));

            Assert.True(exited.Wait(10000));
            // The child's exit 3 arrives as ExitCode.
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
            // The command and arguments given here are what the parameterless Start runs.
            CommandLineProcess process = new CommandLineProcess("sh", "-c \"exit 4\"");
            ManualResetEventSlim exited = new ManualResetEventSlim();
            int exitCode = 0;
            process.Exited += (sender, e) => { exitCode = e.ExitCode; exited.Set(); };

            Assert.True(process.Start());
            Assert.True(exited.Wait(10000));
            Assert.Equal(4, exitCode);
        }

        [Fact]
        public void StartWithoutAnOutputHandlerRunsAChildWithMuchOutputToItsEnd()
        {
            CommandLineProcess process = new CommandLineProcess();
            ManualResetEventSlim exited = new ManualResetEventSlim();
            int exitCode = 0;
            process.Exited += (sender, e) => { exitCode = e.ExitCode; exited.Set(); };

            // No OutputLine handler is attached, yet the child writes about 30000 lines to each
            // stream; it can only reach exit 5 if both pipes are still drained.
            Assert.True(process.Start("sh", "-c \"seq 1 30000; seq 1 30000 >&2; exit 5\""));

            bool ended = exited.Wait(10000);
            // Aborting on timeout keeps a stuck child from outliving the test.
            if (!ended) process.Abort();
            Assert.True(ended);
            Assert.Equal(5, exitCode);
        }

        [Fact]
        public void StartWithTheShellReportsTheCommandsOutputLines()
        {
            // A stand-in for the shell as it behaves with redirected input: a banner, then each line read is
            // echoed after the prompt, and after an empty line, until echo is switched off.
            string shell = Path.GetTempFileName();
            // The script prints a banner and a blank line, echoes each line read after a $PWD
            // prompt, runs it, prints a blank line, and stops echoing after "echo off".
            File.WriteAllText(shell, "#!/bin/sh\necho 'Shell [Version 1.0]'\necho\non=1\n" +
                "while IFS= read -r line; do\n" +
                "  [ $on = 1 ] && echo \"$PWD>$line\"\n" +
                "  case \"$line\" in 'echo off') on=0 ;; exit) exit 0 ;; *) eval \"$line\" ;; esac\n" +
                "  [ $on = 1 ] && echo\n" +
                "done\n");
            // The temp file must be executable to be launched as a shell.
            Process.Start("chmod", "+x " + shell).WaitForExit();
            string comSpec = Environment.GetEnvironmentVariable("COMSPEC");
            // Changed for the whole process, so Start with the shell flag runs this script; the
            // finally block puts back the old value.
            Environment.SetEnvironmentVariable("COMSPEC", shell);
            try
            {
                CommandLineProcess process = new CommandLineProcess();
                List<string> lines = new List<string>();
                ManualResetEventSlim exited = new ManualResetEventSlim();
                process.OutputLine += (sender, e) => { lock (lines) lines.Add(e.OutputType + " " + e.Text); };
                process.Exited += (sender, e) => exited.Set();

                // The arguments of an earlier start are not typed after the command.
                Assert.False(process.Start("no-such-command", "stale"));
                // The command is typed into the shell, and only its own output line may reach
                // OutputLine: the banner, prompts, echoed commands and blank lines must all be
                // kept out.
                Assert.True(process.Start("echo hello", true));

                Assert.True(exited.Wait(10000));
                lock (lines)
                    Assert.Equal(new[] { "StdOut hello" }, lines);
            }
            finally
            {
                Environment.SetEnvironmentVariable("COMSPEC", comSpec);
                File.Delete(shell);
            }
        }

        [Fact]
        public void ExitedComesAfterEveryOutputLineInOrder()
        {
            CommandLineProcess process = new CommandLineProcess();
            List<string> lines = new List<string>();
            ManualResetEventSlim exited = new ManualResetEventSlim();
            int linesAtExit = 0;
            // The handler takes a moment now and then, as one updating a screen would.
            process.OutputLine += (sender, e) => { lock (lines) lines.Add(e.Text); if (lines.Count % 50 == 0) Thread.Sleep(1); };
            // Counts the lines at the moment Exited is raised; 20000 means no line is reported
            // after Exited.
            process.Exited += (sender, e) => { lock (lines) linesAtExit = lines.Count; exited.Set(); };

            // More than a pipe holds, so the child ends while the reader still has lines to read.
            Assert.True(process.Start("seq", "1 20000"));

            Assert.True(exited.Wait(10000));
            Assert.Equal(20000, linesAtExit);
            // Each line must arrive in the order written, 1 to 20000.
            for (int i = 0; i < 20000; i++)
                Assert.Equal((i + 1).ToString(), lines[i]);
        }

        [Fact]
        public void StartReadsMoreErrorOutputThanAPipeHoldsBeforeTheOutputEnds()
        {
            CommandLineProcess process = new CommandLineProcess();
            List<string> lines = new List<string>();
            ManualResetEventSlim exited = new ManualResetEventSlim();
            process.OutputLine += (sender, e) => { lock (lines) lines.Add(e.OutputType + " " + e.Text); };
            process.Exited += (sender, e) => exited.Set();

            // The stderr lines come before the stdout line and are more than a pipe holds, so
            // stderr has to be read while stdout is still open.
            Assert.True(process.Start("sh", "-c \"seq 1 30000 >&2; echo out\""));

            bool ended = exited.Wait(10000);
            if (!ended) process.Abort();
            Assert.True(ended);
            lock (lines)
            {
                // 30001 lines in all, with the stdout line first and the last stderr line at the
                // end, so the stderr lines are reported after the stdout line.
                Assert.Equal(30001, lines.Count);
                Assert.Equal("StdOut out", lines[0]);
                Assert.Equal("StdErr 30000", lines[30000]);
            }
        }
    }
}
