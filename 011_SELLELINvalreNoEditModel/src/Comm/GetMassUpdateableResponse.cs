using System;
using System.Xml;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response to GetMassUpdateableCommand.
    /// </summary>
    public class GetMassUpdateableResponse : CommandResponse
    {
        /// <summary>
        /// Carried as an int rather than a bool. Absent or empty XML gives 0.
        /// </summary>
        public int MassUpdateable;

        /// <summary>
        /// Initializes a new instance of the GetMassUpdateableResponse class.
        /// </summary>
        /// <param name="cmdId">the CmdId property of the Command that 
        /// generates this reply</param>
        /// <param name="massUpdateableValue">the value of the mass updateable flag</param>
        public GetMassUpdateableResponse(int cmdId, int massUpdateableValue)
            : base(cmdId, CommandStatus.GotMassUpdateable)
        {
            this.MassUpdateable = massUpdateableValue;
        }

        /// <summary>
        /// Initializes a new instance of the GetMassUpdateableResponse class 
        /// using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetMassUpdateableResponse(XmlElement elem)
            : base(elem)
        {
            // An empty or absent attribute falls back to 0. Any other non-integer text, such as
            // "yes", makes int.Parse throw a FormatException.
            string s = elem.GetAttribute("MassUpdateable");
            if (!string.IsNullOrEmpty(s))
            {
                this.MassUpdateable = int.Parse(s, CultureInfo.InvariantCulture);
            }
            else
            {
                this.MassUpdateable = 0;
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetMassUpdateableResponse");
            // Written with the current culture but parsed with the invariant one; both write plain
            // integers such as "1" the same way.
            elem.SetAttribute("MassUpdateable", this.MassUpdateable.ToString());
            return elem;
        }
    }
}
