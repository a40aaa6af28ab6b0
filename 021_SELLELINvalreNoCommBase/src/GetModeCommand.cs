using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;
using System.Web.Script.Serialization;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This class is used to get the state of an AEE module.
    /// </summary>
    public class GetModeCommand : Command
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GetModeCommand()
        {
        }
        
        /// <summary>
        /// Constructor invoked when command is received over the network.
        /// </summary>
        /// <param name="elem">Element representing the command</param>
        public GetModeCommand(IXmlElement elem) : base(elem)
        {
        }
        
        /// <summary>
        /// Lets the mode be read before a user has logged in.
        /// </summary>
        public override bool AllowBeforeLogin
        {
            get { return true; }
        }

        public override string URL
        {
            get { return "/runtime/core/system"; }
        }

        /// <summary>
        /// Defaults to Halted. Only a "status" value of exactly "running" gives Running; a missing
        /// key or any other value stays Halted.
        /// </summary>
        public override CommandResponse ConvertResponse(string strResponse, CommandFactorySet commandFactories)
        {
            ConfigBase.Mode mode = ConfigBase.Mode.Halted;

            JavaScriptSerializer ser = new JavaScriptSerializer();
            
            // Malformed JSON or non-string values make this throw, and the caller receives no
            // response object.
            Dictionary<string, string> dict = ser.Deserialize<Dictionary<string, string>>(strResponse);

            foreach (KeyValuePair<string, string> kvp in dict)
            {
                if (kvp.Key == "status")
                {
                    if (kvp.Value == "running")
                    {
                        mode = ConfigBase.Mode.Running;
                        break;
                    }
                    else
                    {
                        mode = ConfigBase.Mode.Halted;
                        break;
                    }
                }
            }

            // NeedsAttention is always false here, because the REST reply carries no such flag.
            GetModeResponse response = new GetModeResponse(CmdId, mode, false);
            return response;
        }

        /// <summary>
        /// Exports the configuration as an XML element.
        /// </summary>
        /// <param name="doc">The XML document to which this instance will
        ///   be exported.  This method can use this reference to create XML sub-elements.</param>
        /// <returns>The XML element that was created for this instance</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetModeCommand");
            return elem;
        }

        /// <summary>
        /// This method is used to see if this command can be executed by the specified user
        /// </summary>
        /// <param name="username">Name of the user to authenticate</param>
        /// <param name="provider">Provider that could test credentials for validity and permissions</param>
        /// <param name="cfg">Configuration that might be interrogated to check permissions</param>
        /// <returns>true if the command can be executed</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Anyone may read the mode.
            return true;
        }
    }
}
