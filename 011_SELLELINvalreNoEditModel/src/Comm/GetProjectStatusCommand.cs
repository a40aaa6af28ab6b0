using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Gets runtime status of a project.
    /// </summary>
    public class GetProjectStatusCommand : Command
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the GetProjectStatusCommand class.
        /// </summary>
        /// <param name="projectNames">the list of project names for which project status 
        /// is requested. If null, then returns project status of all 
        /// loaded projects.</param>
        /// <param name="getEndpointAndTriggerStatus">true if additional endpoint and trigger 
        /// status need to be obtained; false otherwise</param>
        public GetProjectStatusCommand(IList<string> projectNames, bool getEndpointAndTriggerStatus)
            : base()
        {
            // Replaces the default empty list, so a null here is kept; Export then writes no
            // Project elements.
            this.projectNames = projectNames;
            this.GetEndpointAndTriggerStatus = getEndpointAndTriggerStatus;
        }

        /// <summary>
        /// Initializes a new instance of the GetProjectStatusCommand class using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetProjectStatusCommand(XmlElement elem)
            : base(elem)
        {
            // Relies on the field initialiser's empty list. When there are no Project elements,
            // the result is an empty list, not null.
            XmlNodeList nodeList = elem.SelectNodes("Project");
            foreach (XmlElement child in nodeList)
            {
                this.projectNames.Add(child.GetAttribute("Name"));
            }

            // The attribute is required: bool.Parse throws if it is missing.
            this.GetEndpointAndTriggerStatus = bool.Parse(elem.GetAttribute("GetEndpointAndTriggerStatus"));
        }
        #endregion  //Constructors

        #region Methods and Properties

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetProjectStatusCommand");
            elem.SetAttribute("GetEndpointAndTriggerStatus", this.GetEndpointAndTriggerStatus.ToString());

            if (this.projectNames != null)
            {
                foreach (string s in projectNames)
                {
                    XmlElement child = doc.CreateElement("Project");
                    child.SetAttribute("Name", s);
                    elem.AppendChild(child);
                }
            }

            return elem;
        }

        /// <summary>
        /// Plain project status is allowed before login, but asking for endpoint and trigger status
        /// requires a login.
        /// </summary>
        public override bool AllowBeforeLogin
        {
            get
            {
                return !this.GetEndpointAndTriggerStatus;
            }
        }

        /// <summary>
        /// May be null for an instance built with the list constructor and null; a command read
        /// from XML never holds null.
        /// </summary>
        public IList<string> ProjectNames
        {
            get
            {
                return this.projectNames;
            }
        }

        public bool GetEndpointAndTriggerStatus;

        //list of projects for which status retrieval is requested
        private IList<string> projectNames = new List<string>();

        /// <summary>
        /// This method has to be overriden by child classes for specifying the 
        /// permissions that are required by the command
        /// </summary>
        /// <param name="username">the name of the user</param>
        /// <param name="provider">the ISecurityProvider instance</param>
        /// <param name="config">the Config object</param>
        /// <returns>true if access is allowed; false otherwise</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Every user is allowed to run this command.
            return true;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="username">the name of the user</param>
        /// <param name="config">the Config object</param>
        /// <returns>a CommandResponse object whose valreNo command status is Failure 
        /// if the command failed; otherwise, the CommandResponse object would 
        /// have information based upon the type of the command.</returns>
        public override CommandResponse Execute(string username, Config config)
        {
            // This implementation always answers with Failure and returns no project status.
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Failure);
        }

        #endregion  //Methods and Properties
    }
}
