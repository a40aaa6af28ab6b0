/*
 * Reply carrying a plugin's interface version, version number, main file and dependency files. Its
 * XML read and write mirror each other: the main file sits under a Plugin element and each
 * dependency under a Dependencies element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.Commands.Files
{
    public class GetPluginInfoResponse : CommandResponse
    {
        private FileDetails[] m_dependencies;
        
        public FileDetails PluginFile { get; private set; }

        public IEnumerable<FileDetails> Dependencies { get { return m_dependencies; } }

        public Version PluginVersion { get; private set; }

        public String InterfaceVersion { get; private set; }

        public GetPluginInfoResponse(int cmdId, String interfaceVersion, Version pluginVersion, FileDetails pluginFile, IEnumerable<FileDetails> dependencies)
            : base(cmdId, CommandStatus.GotPluginInfo) 
        {
            InterfaceVersion = interfaceVersion;
            PluginVersion = pluginVersion;
            PluginFile = pluginFile;
            // ToArray takes a snapshot, so later changes to the caller's sequence don't show in
            // Dependencies. A null sequence throws.
            m_dependencies = dependencies.ToArray<FileDetails>();
        }

        public GetPluginInfoResponse(IXmlElement elem)
            : base(elem)
        {
            InterfaceVersion = elem.GetAttribute("Interface");
            // System.Version needs a dotted numeric string such as "2.1.0"; a missing or malformed
            // attribute throws here.
            PluginVersion = new Version(elem.GetAttribute("Version"));
            IXmlElement pluginFileElem = elem.SelectSingleNode("Plugin/File") as IXmlElement;
            PluginFile = new FileDetails(pluginFileElem);
            // Nodes under Dependencies/File that are not elements are skipped. An empty or absent
            // Dependencies element gives an empty array.
            IEnumerable<FileDetails> dependencies =
                from e in elem.SelectNodes("Dependencies/File").Select(node => new { node, fileElem = node as IXmlElement })
                where e.fileElem != null
                select new FileDetails(e.fileElem);

            m_dependencies = dependencies.ToArray();
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetPluginInfoResponse");
            elem.SetAttribute("Interface", InterfaceVersion);
            elem.SetAttribute("Version", PluginVersion.ToString());
            IXmlElement pluginElem = doc.CreateElement("Plugin");
            pluginElem.AppendChild(PluginFile.Export(doc));
            elem.AppendChild(pluginElem);
            IXmlElement dependencyElem = doc.CreateElement("Dependencies");
            // The Dependencies wrapper is written even when there are no dependencies, so it
            // matches the path the reading constructor selects.
            Dependencies.ForEach(dependency => dependencyElem.AppendChild(dependency.Export(doc)));
            elem.AppendChild(dependencyElem);

            return elem;
        }

    }
}
