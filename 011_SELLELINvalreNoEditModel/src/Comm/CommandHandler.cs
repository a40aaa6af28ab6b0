/*
 * Runs client commands one at a time on a single worker thread that the constructor starts.
 * ExecuteCommand only enqueues an entry. The worker dequeues it, runs it against the current
 * Config if it is a system command or passes its permission check, and turns any exception into a
 * Failure response. After a Success it calls the persistence hooks the command asks for, then
 * calls the entry's callback. ReplaceConfig swaps the Config the worker uses, and Terminate sets
 * the event the queue was built with.
 */
using System;
using System.Threading;
using log4net;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class CommandHandler : ICommandHandler
    {
        private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

        protected Config config;
        /// <summary>
        /// Shared with the queue; setting it is the only shutdown signal this class gives.
        /// </summary>
        private ManualResetEvent terminateEvent;
        private EventQueue<CommandEntry> queue;
        private ISecurityProvider provider; 

        public CommandHandler(Config config, ISecurityProvider provider)
        {
            this.config = config;
            this.provider = provider;
            terminateEvent = new ManualResetEvent(false);
            queue = new EventQueue<CommandEntry>(terminateEvent);
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // its loop ends.
            Thread thr = new Thread(new ThreadStart(CommandThread));
            thr.Start();
        }

        /// <summary>
        /// Runs on the caller's thread, not the worker. Entries dequeued afterwards use the new
        /// config, and SaveState runs straight away.
        /// </summary>
        public void ReplaceConfig(Config config)
        {
            this.config = config;
            SaveState();
        }

        public void Terminate()
        {
            terminateEvent.Set();
        }

        /// <summary>
        /// Returns at once. The response arrives later through the callback, which runs on the
        /// worker thread.
        /// </summary>
        public void ExecuteCommand(string username, Command cmd, CommandCallback callback, object contextObj)
        {
            queue.Enqueue(new CommandEntry(username, cmd, callback, contextObj));
        }

        private void CommandThread()
        {
            Thread.CurrentThread.Name = "CommandHandler-" + Thread.CurrentThread.ManagedThreadId;

            if (systemLog.IsDebugEnabled)
                systemLog.Debug(Thread.CurrentThread.Name + " started");
            while (true)
            {
                try
                {
                    CommandEntry entry = queue.Dequeue();
                    CommandResponse response;

                    // System commands skip the permission check entirely; because of short-circuit
                    // evaluation, CheckPermissions is not even called for them.
                    if (entry.cmd.IsSystemCommand || entry.cmd.CheckPermissions(entry.username, provider, config))
                    {
                        // An exception from execution becomes a Failure response carrying its
                        // message, so the callback is still called.
                        try { response = config.ExecuteCommand(entry.username, entry.cmd); }
                        catch (Exception e)
                        {
                            systemLog.Error("# Exception during command processing", e);
                            response = new CommandResponse(entry.cmd.CmdId, CommandResponse.CommandStatus.Failure,
                                "Exception while processing command: " + e.Message);
                        }
                    }
                    else
                    {
                        systemLog.Info("# " + entry.username + " failed to execute " + entry.cmd.GetType().Name + " - access denied");                        
                        // Denied commands never reach the config; they are logged with the user
                        // name and command type.
                        response = new CommandResponse(entry.cmd.CmdId, CommandResponse.CommandStatus.AccessDenied);
                    }

                    // Only Success triggers persistence, so Failure and AccessDenied leave the
                    // saved state untouched.
                    if (response.Status == CommandResponse.CommandStatus.Success)
                    {
                        try
                        {
                            // The hooks run in order: state, then startup states, then log config.
                            // An exception in one skips the rest, is logged, and the callback
                            // still runs.
                            if (entry.cmd.SaveState)
                                SaveState();
                            if (entry.cmd.SaveStartStates)
                                SaveStartupStates();
                            if (entry.cmd.ExportLogConfig)
                                ExportLogConfig();
                        }
                        catch (Exception e)
                        {
                            systemLog.Error("# Exception while saving state", e);
                        }                        
                    }

                    // A null callback throws here; the outer catch logs it and the loop moves to
                    // the next entry. An exception thrown inside the callback is handled the same
                    // way.
                    entry.callback(entry.cmd, response, entry.contextObj);
                }
                catch (ThreadInterruptedException)
                {
                    // This is the only exit from the loop.
                    break;
                }
                catch (Exception e)
                {
                    // Any other failure is logged and the worker keeps serving the queue.
                    systemLog.Error("# Exception during command processing", e);
                }
            }

            if (systemLog.IsDebugEnabled)
                systemLog.Debug("CommandHandler thread exiting");
        }
        /// <summary>
        /// These hooks do nothing here; subclasses override them to persist state. They run on the
        /// worker thread, except when ReplaceConfig calls SaveState.
        /// </summary>
        public virtual void SaveState()
        {}
        public virtual void SaveStartupStates()
        {}
        public virtual void ExportLogConfig()
        {}

        /// <summary>
        /// Also empty here; only overrides give these log-file hooks any effect.
        /// </summary>
        public virtual void CloseDeleteLogFile(string filename)
        {}
        public virtual void AddSafeLogWriterToDict(string filename, object safeLogWriter)
        {}

        public virtual void RemoveSafeLogWriterFromDict(string filename)
        {}
    }
}
