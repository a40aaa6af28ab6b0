using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response to GetNetworkSettingsCommand command.
    /// </summary>
    public class GetNetworkSettingsResponse : CommandResponse
    {
        /// <summary>
        /// Required by Export, which dereferences it.
        /// </summary>
        public NetworkSettings Settings;
        

        /// <summary>
        /// Initializes a new instance of the GetNetworkSettingsResponse class.
        /// </summary>
        /// <param name="cmdId">the CmdId property of the Command that 
        /// generates this reply</param>
        /// <param name="settings">the network settings</param>
        public GetNetworkSettingsResponse(int cmdId, NetworkSettings settings)
            : base(cmdId, CommandStatus.GotNetworkSettings)
        {
            this.Settings = settings;
        }

        /// <summary>
        /// Initializes a new instance of the GetNetworkSettingsResponse class using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetNetworkSettingsResponse(XmlElement elem)
            : base(elem)
        {
            // A missing NetworkSettings child passes null to the NetworkSettings constructor.
            this.Settings = new NetworkSettings((XmlElement)elem.SelectSingleNode("NetworkSettings"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetNetworkSettingsResponse");
            // The child element's name has to be "NetworkSettings" for the XML constructor to find
            // it.
            elem.AppendChild(this.Settings.Export(doc));
            return elem;
        }
    }
}
