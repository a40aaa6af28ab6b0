/*
 * Releases a set of locks for the calling user through the config's LockManager. The locks travel
 * as Lock child elements, each built and exported by the Lock type. Execute reports success or,
 * when some locks could not be released, a ListLocksResponse naming those locks with status
 * LocksRequired.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Unlock command releases one or more locks.
    /// </summary>
    public class UnlockCommand : Command
    {
        private IList<SELLELIN.valreNo.EditModel.EditCommands.Lock> locks;

        public IList<SELLELIN.valreNo.EditModel.EditCommands.Lock> Locks
        {
            get { return locks; }
            set { locks = value; }
        }


        public UnlockCommand()
        {
            locks = new List<SELLELIN.valreNo.EditModel.EditCommands.Lock>();
        }

        public UnlockCommand(XmlElement elem) : base(elem)
        {
            locks = new List<SELLELIN.valreNo.EditModel.EditCommands.Lock>();
            // Only direct Lock children are read; an element without any gives an empty list.
            foreach (XmlElement lockElem in elem.SelectNodes("Lock"))
            {
                locks.Add(new SELLELIN.valreNo.EditModel.EditCommands.Lock(lockElem));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement child = base.Export(doc);

            child.SetAttribute("Type", "UnlockCommand");

            foreach (SELLELIN.valreNo.EditModel.EditCommands.Lock lk in locks)
            {
                child.AppendChild(lk.Export(doc));
            }

            return child;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return true;
        }

        public override CommandResponse Execute(string username, Config config)
        {
            IList<SELLELIN.valreNo.EditModel.EditCommands.Lock> unreleased;
            // ReleaseLocks gets the username along with the list and fills unreleased with the
            // locks it did not release; that list is sent back only on a false result.
            if (!config.LockManager.ReleaseLocks(username, locks, out unreleased))
            {
                return new ListLocksResponse(CmdId, unreleased, CommandResponse.CommandStatus.LocksRequired);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
