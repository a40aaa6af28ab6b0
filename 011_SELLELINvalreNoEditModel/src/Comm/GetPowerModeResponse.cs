using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response to GetPowerModeCommand.
    /// </summary>
    public class GetPowerModeResponse : CommandResponse
    {
        public PowerMode PowerMode;

        /// <summary>
        /// Initializes a new instance of the GetPowerModeResponse class.
        /// </summary>
        /// <param name="cmdId">the CmdId property of the Command that 
        /// generates this reply</param>
        /// <param name="mode">specifies initial power mode</param>
        public GetPowerModeResponse(int cmdId, PowerMode mode)
            : base(cmdId, CommandStatus.GotPowerMode)
        {
            this.PowerMode = mode;
        }

        /// <summary>
        /// Initializes a new instance of the GetPowerModeResponse class 
        /// using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetPowerModeResponse(XmlElement elem)
            : base(elem)
        {
            // Enum.Parse throws if PowerMode is missing or names no member; the match is
            // case-sensitive.
            this.PowerMode = (PowerMode)Enum.Parse(typeof(PowerMode), elem.GetAttribute("PowerMode"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetPowerModeResponse");
            // The enum member name is written, which Enum.Parse reads back.
            elem.SetAttribute("PowerMode", this.PowerMode.ToString());
            return elem;
        }
    }
}
