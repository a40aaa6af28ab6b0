using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// The repsonse to a ListRestorePointsCommand.
    /// </summary>
    public class ListRestorePointsResponse: CommandResponse
    {
        /// <summary>
        /// The restore points
        /// </summary>
        public IList<SystemRestorePointInfo> RestorePoints = new List<SystemRestorePointInfo>();

        /// <summary>
        /// Create a list restore points response.
        /// </summary>
        /// <param name="cmdId">The command ID of the ListRestorePointsCommand that generated this response.</param>
        /// <param name="restorePoints">The restore points</param>
        public ListRestorePointsResponse(int cmdId, IList<SystemRestorePointInfo> restorePoints): base(cmdId, CommandStatus.ListedRestorePoints)
        {
            // Replaces the initial empty list with the caller's list, which is held by reference.
            this.RestorePoints = restorePoints;
        }

        /// <summary>
        /// Create a list restore points response from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListRestorePointsResponse (XmlElement elem) : base(elem)
        {
            // Adds to the list created by the field initializer, so no children yields an empty
            // list.
            foreach(XmlElement restorePointElem in elem.SelectNodes("SystemRestorePointInfo"))
            {
                RestorePoints.Add(new SystemRestorePointInfo(restorePointElem));
            }
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListRestorePointsResponse");

            foreach(SystemRestorePointInfo restorePoint in RestorePoints)
            {
                // Each element must be named SystemRestorePointInfo for the xml constructor to
                // read it back. Order is preserved.
                elem.AppendChild(restorePoint.Export(doc));
            }
            return elem;
        }
    }
}
