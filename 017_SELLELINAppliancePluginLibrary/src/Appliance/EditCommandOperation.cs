using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools;

using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    /// <summary>
    /// A command operation that fetches locks before sending and chooses a create, edit or delete
    /// command according to CurrentOperationType.
    /// </summary>
    public class EditCommandOperation : CommandOperation
    {
        #region Inner Classes and Enum

        public enum OperationType {Create, Edit, Delete};

        #endregion

        #region Member Variables

        /// <summary>
        /// A delegate to generate a lock query command
        /// </summary>
        Func<IEnumerable<Lock>> m_getLocks;

        /// <summary>
        /// The command generator
        /// </summary>
        Func<EditCommand> m_createCommand; //For creates

        Func<UndoableCommand> m_editCommand; //For edits
        
        Func<EditCommand> m_deleteCommand; //For deletes

        /// <summary>
        /// The last acquired locks
        /// </summary>
        IEnumerable<Lock> m_lastLocks;

        /// <summary>
        /// The command a run sends to the appliance; each run keeps its own, so a parallel run's
        /// GenerateCommand does not replace it
        /// </summary>
        readonly AsyncLocal<UndoableCommand> m_curCmd = new AsyncLocal<UndoableCommand>();

        /// <summary>
        /// The operation type a run was started with; it flows with the run's task from the call
        /// that started it, so a later Create, Edit or Delete does not change it.
        /// </summary>
        readonly AsyncLocal<OperationType?> m_runType = new AsyncLocal<OperationType?>();
        #endregion

        #region Constructor

        /// <summary>
        /// With a single generator, every operation type, including Create and Delete, falls back
        /// to createCommand.
        /// </summary>
        public EditCommandOperation(object owner,
                                IComm comm,
                                Func<IEnumerable<Lock>> getLocks,
                                Func<UndoableCommand> createCommand,
                                Func<CommandResponse, StatusResult> handleResponse,
                                DuplicateProcessMode duplicationMode = DuplicateProcessMode.Allow)
            : base(owner, comm, duplicationMode)
        {
            m_getLocks = getLocks;
            // Stored as the edit generator on purpose, so GenerateCommand uses it for every
            // operation type.
            m_editCommand = createCommand;

            SetCommandGenerator(GenerateCommand);
            SetResponseHandlers(handleResponse);

            // Defaults to Edit, so a plain Start() sends the edit command.
            CurrentOperationType = OperationType.Edit;
        }
        
        public EditCommandOperation(object owner,
                                    IComm comm,
                                    Func<IEnumerable<Lock>> getLocks,

                                    Func<EditCommand> getCreateCommand,
                                    Func<EditCommand> getEditCommand,
                                    Func<EditCommand> getDeleteCommand,
                                    
                                    Func<CommandResponse, StatusResult> handleResponse = null,
                                    DuplicateProcessMode duplicationMode = DuplicateProcessMode.Allow)
            : base(owner, comm, duplicationMode)
        {
            m_getLocks = getLocks;
           
            m_createCommand = getCreateCommand;
            m_editCommand = getEditCommand;
            m_deleteCommand = getDeleteCommand;

            SetCommandGenerator(GenerateCommand);
            SetResponseHandlers(handleResponse);

            CurrentOperationType = OperationType.Edit;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The current type of edit command operation
        /// </summary>
        public OperationType CurrentOperationType { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Call a create command operation
        /// </summary>
        /// <returns></returns>
        public Task<StatusResult> Create()
        {
            CurrentOperationType = OperationType.Create;
            // CurrentOperationType stays set after the call, so a later plain Start() repeats the
            // last kind of operation.
            return StartRun(CurrentOperationType);
        }

        /// <summary>
        /// Call an edit command operation
        /// </summary>
        /// <returns></returns>
        public Task<StatusResult> Edit()
        {
            CurrentOperationType = OperationType.Edit;
            return StartRun(CurrentOperationType);
        }

        /// <summary>
        /// Call a delete command operation
        /// </summary>
        /// <returns></returns>
        public Task<StatusResult> Delete()
        {
            CurrentOperationType = OperationType.Delete;
            return StartRun(CurrentOperationType);
        }

        /// <summary>
        /// Starts a run whose command is generated for the given type, whatever
        /// CurrentOperationType is by the time the run generates it
        /// </summary>
        Task<StatusResult> StartRun(OperationType type)
        {
            m_runType.Value = type;
            try
            {
                return base.Start();
            }
            finally
            {
                // Only the started run keeps the type; a plain Start() reads CurrentOperationType.
                m_runType.Value = null;
            }
        }

        /// <summary>
        /// Acquire locks
        /// </summary>
        protected override Task<StatusResult> DoCommandOperation(CancellationToken token)
        {
            //Reset locks
            if (m_getLocks != null)
            {
                // Locks are fetched again on every run, before the command is generated and sent.
                m_lastLocks = m_getLocks();
            }
            else
            {
                m_lastLocks = null;
            }

            return base.DoCommandOperation(token);
        }

        /// <summary>
        /// Release locks
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override StatusResult HandleResponse(CommandResponse response)
        {
            //Reset locks
            m_lastLocks = null;

            return base.HandleResponse(response);
        }

        /// <summary>
        /// Send the command to the appliance
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        protected override Task<DataResult<CommandResponse>> SendCommand(CancellationToken token)
        {
            // Sends the command this run's GenerateCommand call made, so it relies on
            // GenerateCommand having run first in the same operation.
            return Comm.Execute(m_curCmd.Value, token,
                                OperationDescription.RequiresApplianceStop,
                                OperationDescription.RequestStop,
                                OperationDescription.RequestRestart,
                                OperationDescription.HandleReconnect);
        }

        /// <summary>
        /// Generate a command for the different operation types
        /// </summary>
        UndoableCommand GenerateCommand()
        {
            // A Create or Delete without its own generator falls through to the edit generator
            // below.
            switch (m_runType.Value ?? CurrentOperationType)
            {
                case OperationType.Create:
                {
                    if (m_createCommand != null)
                    {
                        m_curCmd.Value = m_createCommand();
                        return m_curCmd.Value;
                    }
                    break;
                }

                case OperationType.Delete:
                {
                    if (m_deleteCommand != null)
                    {
                        m_curCmd.Value = m_deleteCommand();
                        return m_curCmd.Value;
                    }
                    break;
                }
            }

            if (m_editCommand != null)
            {
                m_curCmd.Value = m_editCommand();
                return m_curCmd.Value;
            }

            // A null command goes to the base class when no generator applies.
            return null; //if editCommand is null for some reason
        }
        #endregion
    }
}
