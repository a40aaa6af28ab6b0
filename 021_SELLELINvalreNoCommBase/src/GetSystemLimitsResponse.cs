using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using System.Web.Script.Serialization;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This is the response information returned by the GetSystemLimitsCommand
    /// </summary>
    public class GetSystemLimitsResponse : CommandResponse
    {

        public SystemLimits SysLimits;
        public Dictionary<string, string> SysLimitsDict = new Dictionary<string, string>();

        public GetSystemLimitsResponse(int cmdId, SystemLimits limits) : base(cmdId, CommandStatus.GotSystemLimits)
        {
            this.SysLimits = limits;
        }

        /// <summary>
        /// Throws if no SystemLimits child exists. A repeated attribute name makes Add throw.
        /// </summary>
        public GetSystemLimitsResponse(IXmlElement elem) : base(elem)
        {
            IXmlElement limitsElement = (IXmlElement)elem.SelectSingleNode("SystemLimits");
            SysLimits = new SystemLimits(limitsElement); 

            foreach (IXmlAttribute attr in limitsElement.Attributes)
            {
                SysLimitsDict.Add(attr.Name, attr.Value); 
            }
            
        }

        /// <summary>
        /// Writes only the base response fields, with no Type or limits.
        /// </summary>
        public IXmlElement PreExport(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc); 

            return elem; 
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
            elem.SetAttribute("Type", "GetSystemLimitsResponse");

            elem.AppendChild(SysLimits.Export(doc));

            return elem;
        }


        #region OPC Methods
        /**
         * Initialize the Dictionary of attribute names to attribute values,
         * excluding any that contain Prosys
         */
        public void InitOPCSysLimitsDict(IXmlElement elem)
        {
            foreach (IXmlAttribute attr in elem.Attributes)
            {
                // The match is case-sensitive. A name already in the dictionary makes Add throw.
                if (attr.Name.IndexOf("Prosys") == -1)
                {
                    SysLimitsDict.Add(attr.Name, attr.Value);
                }
            }
        }
        #endregion
    }
}
