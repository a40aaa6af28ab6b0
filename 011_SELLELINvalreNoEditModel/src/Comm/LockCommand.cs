/*
 * Asks the server to claim a set of locks for the calling user. The locks travel as child Lock
 * elements, which the XML constructor reads and Export writes. Execute hands the list to
 * config.LockManager.ClaimLocks. On success it returns a plain Success response; otherwise it
 * returns a LockFailedResponse holding the conflicts that ClaimLocks reported. CheckPermissions
 * lets any user send it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class LockCommand : Command
    {
        private IList<Lock> locks;
        /// <summary>
        /// Export and Execute both use this list, so the setter must not be given null.
        /// </summary>
        public IList<Lock> Locks
        {
            get { return locks; }
            set { locks = value; }
        }

        /// <summary>Constructor</summary>
        public LockCommand()
        {
            locks = new List<Lock>();
        }

        /// <summary>Constructor</summary>
        public LockCommand(XmlElement elem)
            : base(elem)
        {
            locks = new List<Lock>();
            // Only direct children named Lock are read, and an element with none gives an empty
            // list.
            foreach (XmlElement lockElem in elem.SelectNodes("Lock"))
            {
                locks.Add(new Lock(lockElem));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "LockCommand");

            foreach (var lck in locks)
            {
                elem.AppendChild(lck.Export(doc));
            }

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return true;
        }

        public override CommandResponse Execute(string username, Config config)
        {
            IList<LockConflict> conflicts;
            // The conflicts from the out parameter are used only in the failure branch.
            if (config.LockManager.ClaimLocks(username, locks, out conflicts))
            {
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
            }
            else
            {
                return new LockFailedResponse(CmdId, conflicts);
            }
        }
    }
}
