using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response to GetModeCommand.
    /// </summary>
    public class GetModeResponse : CommandResponse
    {
        #region Members
        private Config.Mode mode;
        public bool NeedsAttention;
        #endregion //Members

        #region Properties
        /// <summary>
        /// The operating mode.
        /// </summary>
        public Config.Mode Mode
        {
            get { return mode; }
        }

        #endregion //Properties

        /// <summary>
        /// Initializes a new instance of the GetModeResponse class.
        /// </summary>
        /// <param name="cmdId">the CmdId property of the Command that 
        /// generates this reply</param>
        /// <param name="mode">specifies the valreNo Server's operating mode</param>
        public GetModeResponse(int cmdId, Config.Mode mode, bool needsAttention)
            : base(cmdId, CommandStatus.GotMode)
        {
            this.mode = mode;
            NeedsAttention = needsAttention;
        }

        /// <summary>
        /// Initializes a new instance of the GetModeResponse class using 
        /// the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetModeResponse(XmlElement elem)
            : base(elem)
        {
            // Enum.Parse throws if Mode is missing or does not name a Config.Mode member; the
            // match is case-sensitive.
            this.mode = (Config.Mode)Enum.Parse(typeof(Config.Mode), elem.GetAttribute("Mode"));

            // Replies without a NeedsAttention attribute are accepted and read as false.
            if (elem.HasAttribute("NeedsAttention") == true)
            {
                // bool.Parse accepts "True" or "false" in any letter case, and throws on other
                // text such as "1".
                NeedsAttention = bool.Parse(elem.GetAttribute("NeedsAttention"));
            }
            else
            {
                NeedsAttention = false;
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetModeResponse");
            elem.SetAttribute("Mode", this.mode.ToString());
            // The enum name and the value of bool.ToString ("True"/"False") are written, and both
            // round-trip through the parsing in the constructor.
            elem.SetAttribute("NeedsAttention", this.NeedsAttention.ToString());
            return elem;
        }
    }
}
