/*
 * Reports which locks blocked a lock claim, with status LockFailed. The server builds it from the
 * conflicts found by the lock manager. The client rebuilds it from LockConflict child elements.
 * GetDetails turns the list into a short readable summary.
 */
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class LockFailedResponse : CommandResponse
    {
        private IList<LockConflict> conflictingLocks;
        public IList<LockConflict> ConflictingLocks
        {
            get { return conflictingLocks; }
        }

        public LockFailedResponse(int cmdId, IList<LockConflict> conflictingLocks)
            : base(cmdId, CommandResponse.CommandStatus.LockFailed)
        {
            // The caller's list is stored as given, not copied.
            this.conflictingLocks = conflictingLocks;
        }

        public LockFailedResponse(XmlElement elem)
            : base(elem)
        {
            // Only direct children named LockConflict are read back.
            conflictingLocks = new List<LockConflict>();
            foreach (XmlElement lockElem in elem.SelectNodes("LockConflict"))
            {
                conflictingLocks.Add(new LockConflict(lockElem));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "LockFailedResponse");

            foreach (Lock lck in conflictingLocks)
            {
                elem.AppendChild(lck.Export(doc));
            }
            return elem;
        }

        /// <summary>
        /// Builds one line per conflict in the form "name is locked by owner", each starting with a
        /// newline, and shows at most ten; an empty list returns an empty string.
        /// </summary>
        public string GetDetails()
        {
            string details = "";
            int numLocks = 0;
            foreach (LockConflict lockConflict in ConflictingLocks)
            {
                numLocks += 1;
                // The counter is raised before the check, so the eleventh conflict triggers the
                // trailer: 12 conflicts give 10 lines and then "Plus other dependent lock
                // conflicts...", while exactly 10 give no trailer.
                if (numLocks > 10)
                {
                    details += "\nPlus other dependent lock conflicts...";
                    break;
                }
                details += "\n" + lockConflict.Name + " is locked by " + lockConflict.Owner;
            }
            return details;
        }

    }
}
