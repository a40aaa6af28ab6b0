using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This is the response information returned by the GetModeCommand
    /// </summary>
    public class GetModeResponse : CommandResponse
    {
        private ConfigBase.Mode mode;
        public bool NeedsAttention;

        public GetModeResponse(int cmdId, ConfigBase.Mode mode, bool needsAttention)
            : base(cmdId, CommandStatus.GotMode)
        {
            this.mode = mode;
            this.NeedsAttention = needsAttention;
        }

        /// <summary>
        /// Constructor invoked when response is received over the network.
        /// </summary>
        /// <param name="elem">Element representing the response</param>
        public GetModeResponse(IXmlElement elem)
            : base(elem)
        {
            this.mode = (ConfigBase.Mode)Enum.Parse(typeof(ConfigBase.Mode), elem.GetAttribute("Mode"));

            // The attribute is optional and defaults to false.
            this.NeedsAttention = elem.HasAttribute("NeedsAttention") ? bool.Parse(elem.GetAttribute("NeedsAttention")) : false;
        }

        public ConfigBase.Mode Mode
        {
            get { return mode; }
        }

        /// <summary>
        /// Exports the data model and converter information as an XML element.
        /// </summary>
        /// <param name="doc">The XML document to which this instance will
        ///   be exported.  This method can use this reference to create XML sub-elements.</param>
        /// <returns>The XML element that was created for this instance</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetModeResponse");
            elem.SetAttribute("Mode", mode.ToString());
            elem.SetAttribute("NeedsAttention", NeedsAttention.ToString()); 
            return elem; 
        }
    }
}
