/*
 * Asks to release a list of locks, kept as Lock objects and carried as Lock child elements of the
 * command element in list order. The XML constructor rebuilds them from those children, so Export
 * and that constructor must use the same element name.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using System.Threading;
using log4net;

namespace SELLELIN.valreNo.CommBase
{
    public class UnlockCommand: Command
    {
		IList<Lock> locks;

		public IList<Lock> Locks
		{
			get { return locks; }
			set { locks = value; }
		}

		public UnlockCommand()
		{
			locks = new List<Lock>();
		}
		public UnlockCommand(IXmlElement elem)
			: base(elem)
		{
			locks = new List<Lock>();
			IXmlNodeList lockList = elem.SelectNodes("Lock");
			foreach(IXmlElement lockElem in lockList)
			{
				locks.Add(new Lock(lockElem));
			}
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "UnlockCommand");

			foreach (Lock l in locks)
				elem.AppendChild(l.Export(doc));

			return elem;
		}

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Every user passes this check, whatever the locks name.
            return true;
        }
    }
}
