/*
 * Extends CommandLineProcess with public fields holding bfId, an exit code, a completion event and
 * client exit and abort handlers.
 */
using System.Threading;
using SELLELIN.valreNo.Tools;

namespace Win32Utils
{
    public class BFCommandLineProcess : CommandLineProcess
    {
        public int bfId;

        public AutoResetEvent completeEvent = new AutoResetEvent(false);
        public int exitCode;

        public CommandLineProcess.ExitedEventHandler clientExitHandler;
        public CommandLineProcess.AbortedEventHandler clientAbortHandler;
    }
}
