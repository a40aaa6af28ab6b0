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
    /// Same as EditCommandOperation, but each delegate receives the argument passed to Create, Edit
    /// or Delete.
    /// </summary>
    public class EditCommandOperation<Arg1Type> : CommandOperation<Arg1Type>
    {
        #region Member Variables

        /// <summary>
        /// A delegate to generate a lock query command
        /// </summary>
        Func<Arg1Type, IEnumerable<Lock>> m_getLocks;

        /// <summary>
        /// The command generator
        /// </summary>
        Func<Arg1Type, EditCommand> m_createCommand; //For creates

        Func<Arg1Type, UndoableCommand> m_editCommand; //For edits
        
        Func<Arg1Type, EditCommand> m_deleteCommand; //For deletes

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
        readonly AsyncLocal<EditCommandOperation.OperationType?> m_runType = new AsyncLocal<EditCommandOperation.OperationType?>();
        #endregion

        #region Constructor

        /// <summary>
        /// With a single generator, every operation type, including Create and Delete, falls back
        /// to createCommand.
        /// </summary>
        public EditCommandOperation(object owner,
                                IComm comm,
                                Func<Arg1Type, IEnumerable<Lock>> getLocks,
                                Func<Arg1Type, UndoableCommand> createCommand,
                                Func<Arg1Type, CommandResponse, StatusResult> handleResponse,
                                DuplicateProcessMode duplicationMode = DuplicateProcessMode.Allow)
            : base(owner, comm, duplicationMode)
        {
            m_getLocks = getLocks;
            // Stored as the edit generator on purpose, so GenerateCommand uses it for every
            // operation type.
            m_editCommand = createCommand;

            SetCommandGenerator(GenerateCommand);
            SetResponseHandlers(handleResponse);

            // Defaults to Edit, so a plain Start(arg) sends the edit command.
            CurrentOperationType = EditCommandOperation.OperationType.Edit;
        }
        
        public EditCommandOperation(object owner,
                                    IComm comm,
                                    Func<Arg1Type, IEnumerable<Lock>> getLocks,

                                    Func<Arg1Type, EditCommand> getCreateCommand,
                                    Func<Arg1Type, EditCommand> getEditCommand,
                                    Func<Arg1Type, EditCommand> getDeleteCommand,
                                    
                                    Func<Arg1Type, CommandResponse, StatusResult> handleResponse = null,
                                    DuplicateProcessMode duplicationMode = DuplicateProcessMode.Allow)
            : base(owner, comm, duplicationMode)
        {
            m_getLocks = getLocks;
           
            m_createCommand = getCreateCommand;
            m_editCommand = getEditCommand;
            m_deleteCommand = getDeleteCommand;

            SetCommandGenerator(GenerateCommand);
            SetResponseHandlers(handleResponse);

            CurrentOperationType = EditCommandOperation.OperationType.Edit;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The current type of edit command operation
        /// </summary>
        public EditCommandOperation.OperationType CurrentOperationType { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Call a create command operation
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public Task<StatusResult> Create(Arg1Type arg)
        {
            CurrentOperationType = EditCommandOperation.OperationType.Create;
            // The type stays set after the call; a later plain Start(arg) repeats it.
            return StartRun(CurrentOperationType, arg);
        }

        /// <summary>
        /// Call an edit command operation
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public Task<StatusResult> Edit(Arg1Type arg)
        {
            CurrentOperationType = EditCommandOperation.OperationType.Edit;
            return StartRun(CurrentOperationType, arg);
        }

        /// <summary>
        /// Call a delete command operation
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public Task<StatusResult> Delete(Arg1Type arg)
        {
            CurrentOperationType = EditCommandOperation.OperationType.Delete;
            return StartRun(CurrentOperationType, arg);
        }

        /// <summary>
        /// Starts a run whose command is generated for the given type, whatever
        /// CurrentOperationType is by the time the run generates it
        /// </summary>
        Task<StatusResult> StartRun(EditCommandOperation.OperationType type, Arg1Type arg)
        {
            m_runType.Value = type;
            try
            {
                return base.Start(arg);
            }
            finally
            {
                // Only the started run keeps the type; a plain Start(arg) reads CurrentOperationType.
                m_runType.Value = null;
            }
        }

        /// <summary>
        /// Acquire locks
        /// </summary>
        protected override Task<StatusResult> DoCommandOperation(Arg1Type arg, CancellationToken token)
        {
            //Reset locks
            if (m_getLocks != null)
            {
                // The same arg is passed to the lock query and then to the command generator, so
                // both act on the same item.
                m_lastLocks = m_getLocks(arg);
            }
            else
            {
                m_lastLocks = null;
            }

            return base.DoCommandOperation(arg, token);
        }

        /// <summary>
        /// Release locks
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override StatusResult HandleResponse(Arg1Type arg, CommandResponse response)
        {
            //Reset locks
            m_lastLocks = null;

            return base.HandleResponse(arg, response);
        }

        /// <summary>
        /// Send the command to the appliance
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        protected override Task<DataResult<CommandResponse>> SendCommand(CancellationToken token)
        {
            // Sends the command this run's GenerateCommand call made.
            return Comm.Execute(m_curCmd.Value, token,
                                OperationDescription.RequiresApplianceStop,
                                OperationDescription.RequestStop,
                                OperationDescription.RequestRestart,
                                OperationDescription.HandleReconnect);
        }

        /// <summary>
        /// Generate a command for the different operation types
        /// </summary>
        UndoableCommand GenerateCommand(Arg1Type arg)
        {
            // A Create or Delete without its own generator falls through to the edit generator.
            switch (m_runType.Value ?? CurrentOperationType)
            {
                case EditCommandOperation.OperationType.Create:
                {
                    if (m_createCommand != null)
                    {
                        m_curCmd.Value = m_createCommand(arg);
                        return m_curCmd.Value;
                    }
                    break;
                }

                case EditCommandOperation.OperationType.Delete:
                {
                    if (m_deleteCommand != null)
                    {
                        m_curCmd.Value = m_deleteCommand(arg);
                        return m_curCmd.Value;
                    }
                    break;
                }
            }

            if (m_editCommand != null)
            {
                m_curCmd.Value = m_editCommand(arg);
                return m_curCmd.Value;
            }

            // A null command goes to the base class when no generator applies.
            return null; //if editCommand is null for some reason
        }
        #endregion
    }
}
