using System.Collections.Generic;
using System.Xml;

using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>Data structure used for status over the wire, it is really simply
    /// a wrapper for the various types of status data.</summary>
    public class ProjectStatusData : IXMLExportable
    {
        private ProjectStatus projectStatus;
        public ProjectStatus ProjectStatus
        {
            get { return projectStatus; }
            set { projectStatus = value; }
        }

        /// <summary>Trigger status is used for edit model trigger endpoints
        /// only, it is a list of trigger statuses</summary>
        private IList<TriggerStatus> triggerStatusList = new List<TriggerStatus>();
        /// <summary>
        /// This list has only a getter, so callers add to it rather than replace it. The same holds
        /// for MissingTriggerList. The endpoint and SFQ lists are public fields and can be
        /// replaced.
        /// </summary>
        public IList<TriggerStatus> TriggerStatusList
        {
            get { return triggerStatusList; }
        }

        /// <summary>A list of any missing triggers, this is kept track of on the
        /// edit model since source model does not currently maintain a list of
        /// missing triggers</summary>
        private IList<string> missingTriggerList = new List<string>();
        public IList<string> MissingTriggerList
        {
            get { return missingTriggerList; }
        }

        /// <summary>A list of the endpoints statuses</summary>
        public IList<EndpointStatus> EndpointStatusList = new List<EndpointStatus>();
        
        /// <summary>A list of the SFQ statuses</summary>
        public IList<SFQStatus> SFQStatusList = new List<SFQStatus>();

        /// <summary>Constructor</summary>
        public ProjectStatusData()
        {
        }

        /// <summary>Constructor</summary>
        /// <param name="elem">XML element containing the status data</param>
        public ProjectStatusData(XmlElement elem)
        {
            // SelectSingleNode returns null when no ProjectStatus child exists, and that null is
            // passed straight to the ProjectStatus constructor.
            projectStatus = new ProjectStatus((XmlElement)elem.SelectSingleNode("ProjectStatus"));

            // Each group is read from direct children by element name. Order between groups does
            // not matter when reading, but order within a group is kept.
            foreach (XmlElement trigStatusElem in elem.SelectNodes("TriggerStatus"))
            {
                triggerStatusList.Add(new TriggerStatus(trigStatusElem));
            }
            
            // Missing triggers are kept as path strings only, with no status object.
            foreach (XmlElement missingTrigElem in elem.SelectNodes("MissingTrigger"))
            {
                missingTriggerList.Add(missingTrigElem.GetAttribute("Path"));
            }

            foreach (XmlElement endptElem in elem.SelectNodes("EndpointStatus"))
            {
                EndpointStatusList.Add(new EndpointStatus(endptElem));
            }

            foreach (XmlElement sfqStatusElem in elem.SelectNodes("SFQStatus"))
            {
                SFQStatusList.Add(new SFQStatus(sfqStatusElem));
            }
        }

        /// <summary>
        /// The default constructor leaves projectStatus null, and Export calls Export on it.
        /// ProjectStatus must be set before exporting.
        /// </summary>
        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("ProjectStatusData");
            elem.AppendChild(projectStatus.Export(doc));
            foreach (TriggerStatus trigStatus in triggerStatusList)
            {
                elem.AppendChild(trigStatus.Export(doc));
            }
            foreach (string missingTrig in missingTriggerList)
            {
                XmlElement missingTrigElem = doc.CreateElement("MissingTrigger");
                missingTrigElem.SetAttribute("Path", missingTrig);
                elem.AppendChild(missingTrigElem);
            }
            foreach (EndpointStatus endptStatus in EndpointStatusList)
            {
                elem.AppendChild(endptStatus.Export(doc));
            }
            foreach (SFQStatus sfqStatus in SFQStatusList)
            {
                elem.AppendChild(sfqStatus.Export(doc));
            }
            return elem;
        }
    }
}
