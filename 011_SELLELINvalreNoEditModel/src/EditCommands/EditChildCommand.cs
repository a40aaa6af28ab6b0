/*
 * Base for edit commands that act on an object under a parent path. It stores that path, reads it
 * from the ParentPath attribute when rebuilt from XML, and writes it back in Export after the base
 * attributes, so the path survives a save and reload.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;


namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public abstract class EditChildCommand : EditCommand
    {
        protected String parentPath;

        public String ParentPath
        {
            get { return parentPath; }
        }

        public EditChildCommand(int configVersion, String parentPath)
            : base(configVersion)
        {
            this.parentPath = parentPath;
        }

        public EditChildCommand(XmlElement elem)
            : base(elem)
        {
            parentPath = elem.GetAttribute("ParentPath");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("ParentPath", parentPath);
            return elem;
        }
    }
}
