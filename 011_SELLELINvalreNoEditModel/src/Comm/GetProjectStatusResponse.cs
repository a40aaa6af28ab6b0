using System;
using System.Xml;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response to GetProjectStatusCommand.
    /// </summary>
    public class GetProjectStatusResponse : CommandResponse
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the GetProjectStatusResponse class.
        /// </summary>
        /// <param name="cmdId">the CmdId property of the Command that 
        /// generates this reply</param>
        public GetProjectStatusResponse(int cmdId)
            : base(cmdId, CommandStatus.GotProjectStatus)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GetProjectStatusResponse class using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetProjectStatusResponse(XmlElement elem)
            : base(elem)
        {
            XmlNodeList nodeList = elem.SelectNodes("ProjectStatusData");
            foreach (XmlElement child in nodeList)
            {
                this.projectStatusList.Add(new ProjectStatusData(child));
            }
        }
        #endregion //Constructors

        #region Methods and Properties

        /// <summary>
        /// Each entry is written as a child element that the XML constructor reads back under the
        /// name "ProjectStatusData".
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetProjectStatusResponse");
            foreach (ProjectStatusData pinfo in this.projectStatusList)
            {
                elem.AppendChild(pinfo.Export(doc));
            }
            return elem;
        }

        /// <summary>
        /// The list is never null and is filled by adding to it; the int constructor leaves it
        /// empty.
        /// </summary>
        public IList<ProjectStatusData> ProjectStatusList
        {
            get
            {
                return this.projectStatusList;
            }
        }

        private IList<ProjectStatusData> projectStatusList = new List<ProjectStatusData>();
        #endregion //Methods and Properties
    }
}
