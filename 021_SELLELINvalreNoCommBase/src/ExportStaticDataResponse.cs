using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    ///  This is the response information returned by the ExportStaticDataCommand
    /// </summary>
    public class ExportStaticDataResponse : CommandResponse
    {
        /// <summary>
        /// The initializer matters only for the XML constructor; the other constructor replaces the
        /// list with the caller's.
        /// </summary>
        public IList<StaticDataInfo> StaticData = new List<StaticDataInfo>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cmdId">Command Id to which this is a response</param>
        /// <param name="staticData">Array of static data entries</param>
        public ExportStaticDataResponse(int cmdId, IList<StaticDataInfo> staticData)
            : base(cmdId, CommandStatus.Success)
        {
            this.StaticData = staticData;
        }

        /// <summary>
        /// Constructor invoked when command is received over the network.
        /// </summary>
        /// <param name="elem">Element representing the command</param>
        public ExportStaticDataResponse(IXmlElement elem)
            : base(elem)
        {
            // Only children named "StaticData" are read, so the element StaticDataInfo.Export
            // writes must carry that name.
            IXmlNodeList staticinfoList = (IXmlNodeList)elem.SelectNodes("StaticData");

            foreach (IXmlElement staticElem in staticinfoList)
            {
                StaticDataInfo staticinfo = new StaticDataInfo(staticElem);
                StaticData.Add(staticinfo);
            }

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
            elem.SetAttribute("Type", "ExportStaticDataResponse");

            foreach (StaticDataInfo staticinfo in StaticData)
            {
                elem.AppendChild(staticinfo.Export(doc));
            }

            return elem; 
        }
    }
}
