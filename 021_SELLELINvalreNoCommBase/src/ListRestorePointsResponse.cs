/*
 * Reply listing system restore points under the ListedRestorePoints status. Each point is
 * serialized by SystemRestorePointInfo and read back from children of that name.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class ListRestorePointsResponse : CommandResponse
    {
        /// <summary>
        /// Starts as an empty list that the XML constructor appends to; the other constructor
        /// replaces it with the caller's list, kept by reference.
        /// </summary>
        public IList<SystemRestorePointInfo> RestorePoints = new List<SystemRestorePointInfo>();

        public ListRestorePointsResponse(int cmdId, IList<SystemRestorePointInfo> restorePoints)
            : base(cmdId, CommandResponse.CommandStatus.ListedRestorePoints)
        {
            this.RestorePoints = restorePoints;
        }

        public ListRestorePointsResponse(IXmlElement elem)
            : base(elem)
        {
            // Only direct children named SystemRestorePointInfo count; with no such children the
            // list stays empty.
            IXmlNodeList restorePointsElems = elem.SelectNodes("SystemRestorePointInfo");
            foreach (IXmlElement restorePointElem in restorePointsElems)
            {
                RestorePoints.Add(new SystemRestorePointInfo(restorePointElem));
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);

            elem.SetAttribute("Type", "ListRestorePointsResponse");
            foreach (SystemRestorePointInfo restorePointInfo in RestorePoints)
            {
                elem.AppendChild(restorePointInfo.Export(doc));
            }

            return elem;
        }
    }
}
