/*
 * Describes the appliance manager UI a device offers: its version, the UI file, and the files it
 * depends on. The first constructor builds it in code with the GotApplianceManagerInfo status. The
 * XML constructor reads the layout that Export writes: a Version attribute, an ApplianceManagerUI
 * element wrapping one File, and a Dependencies element wrapping any number of File elements.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase.Commands.Files
{
	public class GetApplianceManagerInfoResponse : CommandResponse
	{
	    private readonly FileDetails[] m_dependencies;

        public Version AppMgrUIVersion { get; private set; }

        public FileDetails AppMgrUIFile { get; private set; }

        public IEnumerable<FileDetails> Dependencies
        {
            get { return m_dependencies; }
        }

        public GetApplianceManagerInfoResponse(int cmdId, Version appmgruiVersion, FileDetails appmgruiFile, IEnumerable<FileDetails> dependencies)
            : base(cmdId, CommandStatus.GotApplianceManagerInfo)
        {
            AppMgrUIVersion = appmgruiVersion;
	        AppMgrUIFile = appmgruiFile;
            // ToArray copies the sequence, so later changes to the caller's collection do not
            // reach this response.
            m_dependencies = dependencies.ToArray();
        }

		public GetApplianceManagerInfoResponse(IXmlElement elem) : base( elem )
		{
			AppMgrUIVersion = new Version(elem.GetAttribute("Version"));

            IXmlElement appmguiFileElem = elem.SelectSingleNode("ApplianceManagerUI/File") as IXmlElement;
            AppMgrUIFile = new FileDetails(appmguiFileElem);

            // Nodes under Dependencies that are not elements are skipped, and a Dependencies
            // element with no File children yields an empty array.
            var dependencies
                = from node in (IEnumerable<IXmlNode>)elem.SelectNodes("Dependencies/File")
                  let fileElem = node as IXmlElement
                  where fileElem != null
                  select new FileDetails(fileElem);

            m_dependencies = dependencies.ToArray();
		}

        public override IXmlElement Export(IXmlDocument doc)
        {
        	IXmlElement elem = base.Export(doc);
	        elem.SetAttribute("Type", "GetApplianceManagerInfoResponse");

			elem.SetAttribute("Version", AppMgrUIVersion.ToString());

            IXmlElement appmgruiElem = doc.CreateElement("ApplianceManagerUI");
            appmgruiElem.AppendChild(AppMgrUIFile.Export(doc));
            elem.AppendChild(appmgruiElem);

            // The Dependencies element is written even when there are no dependencies.
            IXmlElement dependencyElem = doc.CreateElement("Dependencies");
            Dependencies.ForEach(dependency => dependencyElem.AppendChild(dependency.Export(doc)));
            elem.AppendChild(dependencyElem);

            return elem;
        }
	}
}
