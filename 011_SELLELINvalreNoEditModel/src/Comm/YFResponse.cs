/*
 * Failure response fixed to status YFCommandFailed that adds an unsigned error code and a
 * description, written as the ErrCode and ErrDesc attributes.
 */
using System;
using System.Xml;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// YFResponse is a failure, including the YF error code and description.  Note that YF commands currently only return FAILURE.
    /// </summary>
    public class YFResponse : CommandResponse
    {
        private uint errCode;
        private string errDesc;

        public uint ErrCode
        {
            get { return errCode; }
        }

        public string ErrDesc
        {
            get { return errDesc; }
        }

        public YFResponse(int cmdId, uint errCode, string errDesc): base(cmdId, CommandStatus.YFCommandFailed)
        {
            this.errCode = errCode;
            this.errDesc = errDesc;
        }

        public YFResponse(XmlElement elem) : base(elem)
        {
            // Invariant-culture parsing matches Export. The code must be a non-negative integer
            // that fits in 32 bits, or UInt32.Parse throws, and a missing attribute throws a
            // FormatException.
            this.errCode = UInt32.Parse(elem.GetAttribute("ErrCode"), CultureInfo.InvariantCulture);
            this.errDesc = elem.GetAttribute("ErrDesc");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement child = base.Export(doc);

            child.SetAttribute("Type", "YFResponse");
            child.SetAttribute("ErrCode", errCode.ToString(CultureInfo.InvariantCulture.NumberFormat));
            child.SetAttribute("ErrDesc", errDesc);
            
            return child;
        }

    }
}
