/*
 * Asks the appliance's LockManager to claim a list of locks for the sending user; the locks travel
 * as Lock child elements of the command XML and are read back in the same order.
 */
using System;
using System.Collections.Generic;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Claims the listed locks for the user; the reply is Success or a LockFailedResponse naming
    /// who holds them. UnlockCommand releases them.
    /// </summary>
    public class LockCommand : Command
    {
        private IList<Lock> locks;
        public IList<Lock> Locks
        {
            get { return locks; }
            set { locks = value; }
        }

        /// <summary>
        /// Starts with an empty list so Export and Execute work when no lock is added.
        /// </summary>
        public LockCommand()
        {
            locks = new List<Lock>();
        }

        public LockCommand(IXmlElement elem)
            : base(elem)
        {
            locks = new List<Lock>();
            foreach (IXmlElement lockElem in elem.SelectNodes("Lock"))
            {
                locks.Add(new Lock(lockElem));
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "LockCommand");

            foreach (Lock lck in locks)
            {
                elem.AppendChild(lck.Export(doc));
            }

            return elem;
        }

        /// <summary>
        /// Any user may send it; whether the claim succeeds is up to LockManager.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }

        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            IList<LockConflict> conflicts;
            // The conflicts ClaimLocks reports go into the failure reply; on success only the
            // status is sent.
            if (cfg.LockManager.ClaimLocks(username, locks, out conflicts))
            {
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
            }
            return new LockFailedResponse(CmdId, conflicts);
        }
    }
}
