using System;
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Response to a command that cannot be executed because one or more lock is not available
    /// </summary>
    public class LockFailedResponse : CommandResponse
    {
        private IList<LockConflict> conflictingLocks;

        /// <summary>
        /// The locks that prevent the command from being performed.
        /// </summary>
        public IList<LockConflict> ConflictingLocks
        {
            get
            {
                return conflictingLocks;
            }
        }

        /// <summary>
        /// Create a response to a command that could not be performed because of lock conflicts.
        /// </summary>
        /// <param name="cmdId">the command ID</param>
        /// <param name="conflictingLocks">the locks that prevent the command from being performed</param>
        public LockFailedResponse(int cmdId, IList<LockConflict> conflictingLocks) : 
            base(cmdId, CommandStatus.LockFailed)
        {
            this.conflictingLocks = conflictingLocks;
        }

        /// <summary>
        /// Create a response to a command that could not be performed because of lock conflicts.
        /// </summary>
        /// <param name="elem">an XML description of the response</param>
        public LockFailedResponse(IXmlElement elem) : base(elem)
        {
            // An element with no LockConflict children gives an empty list, not null, so
            // GetDetails and Export still work.
            conflictingLocks = new List<LockConflict>();
            IXmlNodeList locks = elem.SelectNodes("LockConflict");
            foreach (IXmlElement lockElem in locks)
            {
                conflictingLocks.Add(new LockConflict(lockElem));
            }
        }

        /// <summary>
        /// Export the response to an XML document
        /// </summary>
        /// <param name="doc">the XML document</param>
        /// <returns>an XML node containing the response description</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement response = base.Export(doc);
            response.SetAttribute("Type", "LockFailedResponse");
            // Export writes each conflict through the Lock type, so LockConflict items must be
            // Locks. A null list passed to the other constructor would throw here.
            foreach (Lock l in conflictingLocks)
            {
                response.AppendChild(l.Export(doc));
            }
            return response;
        }

        /// <summary>
        /// Gets the details string for this error.
        /// </summary>
        /// <returns>the detail for this error</returns>
        public string GetDetails()
        {
            String lockText = "";
            int l = 0;
            foreach (LockConflict lc in ConflictingLocks)
            {
                l++;
                // At most 10 conflicts are listed; on the 11th a single summary line is added and
                // the loop stops. With 25 conflicts that makes 10 lines plus the "Plus other"
                // line.
                if (l > 10) // truncate after 10
                {
                    lockText += "\nPlus other dependent lock conflicts...";
                    break;
                }
                // Each line starts with a newline, so the result begins with "\n" and is empty
                // when there are no conflicts.
                lockText += "\n" + lc.Name + " is locked by " + lc.Owner;
            }
            return lockText;
        }
    }
}
