/*
 * Reply listing locks, with the status chosen by the caller. Each lock is written as its own child
 * element and read back from children named Lock.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class ListLocksResponse : CommandResponse
    {
        private IList<Lock> locks; // List<Lock>

        public IList<Lock> Locks
        {
            get { return locks; }
        }

        public ListLocksResponse(int cmdId, IList<Lock> locks, CommandStatus status)
            : base(cmdId, status)
        {
            // The caller's list is kept by reference, so Locks shows any later changes to it.
            this.locks = locks;
        }

        public ListLocksResponse(IXmlElement elem)
            : base(elem)
        {
            // With no Lock children the list is empty, never null.
            this.locks = new List<Lock>();
            IXmlNodeList lockElems = elem.SelectNodes("Lock");
            foreach (IXmlElement lockElem in lockElems)
            {
                locks.Add(new Lock(lockElem));
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListLocksResponse");
            foreach (Lock lk in locks)
            {
                elem.AppendChild(lk.Export(doc));
            }

            return elem;
        }
    }
}
