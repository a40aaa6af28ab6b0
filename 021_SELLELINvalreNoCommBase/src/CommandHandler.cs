using System;
using SELLELIN.valreNo.CommBase.Security;
using System.Threading;
using log4net;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This class handles incoming commands on a separate thread.  This is
    /// necessary so that long running commands don't block other clients
    /// from issuing commands.
    /// 
    /// It is a virtual class and will need to be implemented differently by the Service COnfigBase and the
    /// Device ConfigBase
    /// </summary>
    public class CommandHandler : ICommandHandler
    {
        /// <summary>
        /// Swapped by ReplaceConfig while the worker thread may be reading it, and no lock guards
        /// the swap.
        /// </summary>
        protected ConfigBase config;
        private ManualResetEvent terminateEvent;
        private EventQueue<CommandEntry> queue;
        private ISecurityProvider provider;

        /// <summary>
        /// Starts the worker thread at once, so commands can be queued as soon as the handler
        /// exists.
        /// </summary>
        public CommandHandler(ConfigBase cfg, ISecurityProvider provider)
        {
            this.config = cfg;
            this.provider = provider;

            terminateEvent = new ManualResetEvent(false);
            // The queue shares the terminate event, so Terminate can wake a thread blocked in
            // Dequeue.
            queue = new EventQueue<CommandEntry>(terminateEvent);
            new Thread(this.CommandThread).Start();
        }

        public void ReplaceConfig(ConfigBase cfg)
        {
            this.config = cfg;

            // Save the new state so the service module will use it when it is started
            // This is done here and not in ExecuteChildCommand in the device driver so that the
            // device driver module does not need to know what state the service module should use
            // on its next startup.
            SaveState();
        }

        public void Terminate()
        {
            terminateEvent.Set();
        }

        /// <summary>
        /// Returns at once; the response arrives later through the callback on the worker thread,
        /// in queue order.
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

            // Leaves only on ThreadInterruptedException; any other exception is logged and the
            // loop moves on to the next command.
            while (true)
            {
                try
                {
                    CommandEntry entry = queue.Dequeue();
                    CommandResponse response;

                    // Decided before execution, against the config as it was before the command
                    // changes it.
                    bool restart = (entry.cmd.WillRequireRestart(config) > 0);

                    // System commands skip the permission check completely.
                    if (entry.cmd.IsSystemCommand || entry.cmd.CheckPermissions(entry.username, provider, config))
                    {
                        try
                        {
                            response = config.ExecuteCommand(entry.username, entry.cmd);
                        }
                        catch (Exception ex)
                        {
                            response = new CommandResponse(entry.cmd.CmdId, CommandResponse.CommandStatus.Failure,
                                    "Exception while processing command: " + ex.Message);
                            systemLog.Error("# Exception during command processing", ex);
                        }
                    }
                    else
                    {
                        systemLog.Info("# " + entry.username + " failed to execute " + entry.cmd.GetType().Name + " - access denied");
                        response = new CommandResponse(entry.cmd.CmdId, CommandResponse.CommandStatus.AccessDenied);
                    }

                    // Saving state, log export and restart run only on Success. A failure in any
                    // of them is logged and does not change the response already built.
                    if (response.Status == CommandResponse.CommandStatus.Success)
                    {
                        try
                        {
                            if (entry.cmd.SaveState)
                                SaveState();
                            // Each save runs in order, and an exception stops the later steps,
                            // restart included.
                            if (entry.cmd.SaveStartStates)
                                SaveStartupStates();
                            if (entry.cmd.ExportLogConfig)
                                ExportLogConfig();
                            if (restart)
                            {
                                CBUtil.RestartAppliance(entry.username, entry.cmd);
                            }
                        }
                        catch (Exception ex)
                        {
                            systemLog.Error("# Exception while saving state", ex);
                        }
                    }

                    // Runs for every dequeued command, denied or failed ones too. An exception
                    // thrown by the callback is caught by the outer handler.
                    entry.callback(entry.cmd, response, entry.contextObj);
                }
                catch (ThreadInterruptedException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    systemLog.Error("# Exception during command processing", ex);
                }
            }

            if (systemLog.IsDebugEnabled)
                systemLog.Debug("CommandHandler thread exiting");
        }

        /// <summary>
        /// Virtual method used by the derived classes to save the XML settings to file
        /// </summary>
        public virtual void SaveState()
        {

        }

        /// <summary>
        /// Virtual method used by the derived classes to save the XML settings to
        /// the start state file.
        /// </summary>
        public virtual void SaveStartupStates()
        {
 
        }

        /// <summary>
        /// Virtual method used by the derived classes to export the log config xml
        /// for the next startup.
        /// </summary>
        protected virtual void ExportLogConfig()
        {

        }

        private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");
    }

    /// <summary>
    /// This internal class is used to keep track of commands in the command queue
    /// </summary>
    class CommandEntry
    {
        /// <summary>
        /// Plain carrier of one queued request; the worker thread reads it once and then drops it.
        /// </summary>
        public string username;
        public Command cmd;
        public CommandCallback callback;
        public object contextObj;

        public CommandEntry(string username, Command cmd, CommandCallback callback, object contextObj)
        {
            this.username = username;
            this.cmd = cmd;
            this.callback = callback;
            this.contextObj = contextObj;
        }
    }
}
