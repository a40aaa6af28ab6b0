using System;
using System.Xml;
using System.Windows.Threading;

using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.EditModel
{
   /// <summary>
   /// Called when an edit command has been answered (and applied when it succeeded).
   /// </summary>
   public delegate void EditCommandCallback(CommandResponse resp, Command cmd, Object contextObj);

   public class EditCommandInfo
   {
      public Command cmd;
      public EditCommandCallback callback;
      public Dispatcher dispatcher;
      public Object contextObj;

      public EditCommandInfo(Command cmd, EditCommandCallback callback, Dispatcher dispatcher, Object contextObj)
      {
         this.cmd = cmd;
         this.callback = callback;
         this.dispatcher = dispatcher;
         this.contextObj = contextObj;
      }
   }

 
   //
   // This class handles the handoff of a command from the Editor to the App Module.  It executes pre-commit and post-commit logic
   // before and after sending the command.  Also there is the logic to deal with sending commands via the Communications thread which 
   // is a system-level thread.
   //
   public class EditCommandHandler : IEditHandler
   {
      private ICommClient                       m_commClient;
      private Config                            m_config;
      /// <summary>
      /// Supplies the mode passed to executeStops when each command completes.
      /// </summary>
      private ManagerObjects.Appliance          m_appliance;
      private ICommandFactory                   m_commandFactory;

      // flag used to specify we are working on a offline .cfg file and not
      // a live connection to an Agent
      private bool                              m_isOffline;
      // valid only when the IEditHandler interface was created with
      // an .cfg file. specifies the full path to the .cfg file on the
      // hard drive that the user opened
      private string                            m_fileName;
      public bool isOffline
      {
         get { return m_isOffline; }
         set { m_isOffline = value; }
      }

      public string fileName
      {
         get { return m_fileName; }
         set { m_fileName = value; }
      }

      ///<summary>
      /// Constructor
      ///</summary>
      public EditCommandHandler(ManagerObjects.Appliance appliance, Config config, ICommClient commClient, ICommandFactory commandFactory,
         bool IsOffline = false, string filename = null)
      {
         m_appliance = appliance;
         m_config = config;

         m_commClient = commClient;
         m_commandFactory = commandFactory;
         m_fileName = filename;
         m_isOffline = IsOffline;
      }

      ///<summary>
      ///Special method that wraps a command in a wrapper command that causes it to execute 'reference resolution' (ResolveReferences)
      ///This is a workaround for the issue where we try to do things when we don't have ALL environment details ready -- 
      ///for example --while creating a new module we don't know the parent slot yet (so we cannot do ResolveReferences)
      ///Once we have full xml with us, we can do ResolveReferences
      ///To  solve this, we wrap the edit command with a wrapper command that resolves references before and after the 'real command' is applied
      /// </summary>
      public static EditCommands.CompositeEditCommand CreateResolveReferencesWrapperCommand(EditCommands.EditCommand cmd)
      {
         // Order matters: resolve with true, then the real command, then resolve with false. All
         // three share cmd's ConfigVersion.
         EditCommands.CompositeEditCommand wrapperCmd = new EditCommands.CompositeEditCommand(cmd.ConfigVersion);
         EditCommands.ResolveReferencesCommand pre = new EditCommands.ResolveReferencesCommand(cmd.ConfigVersion, true);
         wrapperCmd.AddCommand(pre);
         wrapperCmd.AddCommand(cmd);
         EditCommands.ResolveReferencesCommand post = new EditCommands.ResolveReferencesCommand(cmd.ConfigVersion, false);
         wrapperCmd.AddCommand(post);

         return wrapperCmd;
      }

      ///<summary>
      ///See CreateResolveReferencesWrapperCommand
      ///</summary>
      ///
      public void ExecuteCommandWithResolveReferences(EditCommands.EditCommand cmd, EditCommandCallback callback, Dispatcher dispatcher, Object contextObj = null)
      {
         EditCommands.CompositeEditCommand wrapperCmd = CreateResolveReferencesWrapperCommand(cmd);
         ExecuteCommand(wrapperCmd, callback, dispatcher, contextObj);
      }


      public void ExecuteCommandImmediate(Command cmd)
      {
         if (m_commClient != null)
         {
            CommandResponse resp = m_commClient.SendCommand(cmd);
            EditCommandComplete(resp, new EditCommandInfo(cmd, null, null, null));
         }
         else
         {
            // With no comm client, the command is treated as accepted and applied locally at once.
            EditCommandComplete(new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Success), new EditCommandInfo(cmd,null,null,null));
         }
      }

      public void ExecuteCommand(Command cmd, EditCommandCallback callback, Dispatcher dispatcher, Object contextObj = null)
      {
         if (m_commClient != null)
         {
            m_commClient.SendCommandAsync(cmd, new EditCommandInfo(cmd, callback, dispatcher, contextObj), EditCommandComplete, dispatcher);
         }
         else
         {
            // With no comm client, the callback runs synchronously on the caller's thread instead
            // of through the dispatcher.
            EditCommandComplete(new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Success), new EditCommandInfo(cmd, callback, dispatcher, contextObj));
         }
      }

      ///<summary>
      ///This special method (called after accepted command at server) is where the Edit Model (aka FD Object tree) is updated by calling ExecuteCommand on self
      ///and also for testing sake, when network server is not involved, called by EditCommandHandler.ExecuteCommand itself
      ///</summary>
      public void EditCommandComplete(CommandResponse resp, Object contextObj)
      {
         // contextObj must be the EditCommandInfo built by ExecuteCommand or
         // ExecuteCommandImmediate; any other object gives a null dereference below.
         EditCommandInfo cmdInfo = contextObj as EditCommandInfo;

         EditCommands.CompositeEditCommand repositoryCommands= cmdInfo.cmd as EditCommands.CompositeEditCommand;

         // don't execute the Stops when the lock failed
         if (resp.Status != CommandResponse.CommandStatus.LockFailed)
            repositoryCommands?.executeStops(m_config, m_appliance.Mode);

           // execute the command on the UI --this 'executes' the command on the Edit Model/FD object tree(not to be confused with actual Cfg file)
         if (resp.Status == CommandResponse.CommandStatus.Success)
         {

            // Perform cleanup on the command
            // In cases where we do complicated and command intensive things
            // the same command gets re-executed; without cleaning  the command EditCommands keep appending
            // to the repo/undo/redo and redo/undo members
            //
            Command cmd = cmdInfo.cmd.CleanCommand(m_commandFactory);

            // apply the command to the Edit Model
            resp = m_config.ExecuteCommand("user", cmd);
         }

         // when working offline, save the config into the opened file
         if(isOffline && fileName != null)
         {
            XmlDocument doc = new XmlDocument();
            m_config.Export(doc);
            doc.Save(fileName);
         }
                
         if (cmdInfo.callback != null)
         {
            // The callback receives the original command, not the cleaned copy that was applied.
            cmdInfo.callback(resp, cmdInfo.cmd, cmdInfo.contextObj);
         }
      }

   }
}
