/*
 * Request to import a list of static-data entries under a parent path in the device tree. It
 * serializes the path as an attribute and each entry as a child element, and running it needs the
 * EDIT_DEVTREE permission.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    public class ImportStaticDataCommand : Command
    {
        protected String parentPath;

        /// <summary>
        /// Filled either from the constructor argument or from the XML children; Export walks it in
        /// order.
        /// </summary>
        private IList<StaticDataInfo> StaticData;

        public override String URL
        {
            get { return "/runtime/raclient/importstaticdata"; }
        }

        public override int HTTPMethod
        {
            get { return 2; }
        }

        public string ParentPath => parentPath;

        public ImportStaticDataCommand(string parentPath, IList<StaticDataInfo> staticData)
        {
            this.parentPath = parentPath;
            // The caller's list is stored as is, not copied, so later changes to it affect what
            // Export writes.
            StaticData = staticData;
        }

        public ImportStaticDataCommand(IXmlElement elem)
            :base(elem)
        {
            parentPath = elem.GetAttribute("ParentPath");
            StaticData = new List<StaticDataInfo>();
            // Only direct children named StaticData are read. With none, the command carries an
            // empty list rather than null.
            IXmlNodeList staticDataElems = elem.SelectNodes("StaticData");
            StaticDataInfo sdi;
            foreach (IXmlElement sdiElem in staticDataElems)
            {
                sdi = new StaticDataInfo(sdiElem);
                StaticData.Add(sdi);
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);

            elem.SetAttribute("Type", "ImportStaticDataCommand");
            elem.SetAttribute("ParentPath", parentPath);
            foreach (StaticDataInfo sdi in StaticData)
            {
                elem.AppendChild(sdi.Export(doc));
            }

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider,
                                                              ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }
    }
}
