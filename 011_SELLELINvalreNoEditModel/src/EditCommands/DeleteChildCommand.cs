/*
 * Adds a child name and its XML round trip on top of the parent path handled by EditChildCommand,
 * for delete commands that target one named child.
 */
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    /// <summary>
    /// This abstract class is used for all edit commands that delete from a parents name list
    /// </summary>
    public abstract class DeleteChildCommand : EditChildCommand
    {
        /// <summary>
        /// Name of the child within the parent; subclasses use it as their lookup key.
        /// </summary>
        protected string name;

        public string Name
        {
            get { return name; }
        }

        public DeleteChildCommand(int configVersion, string parentPath, string name) : base(configVersion, parentPath)
        {
            this.name = name;
        }

        /// <summary>
        /// A missing or empty Name attribute gives an empty string, which is rejected with
        /// ConfigException, so a command rebuilt from XML always has a non-empty name.
        /// </summary>
        public DeleteChildCommand(XmlElement elem) : base(elem)
        {
            this.name = elem.GetAttribute("Name");
            if (name.Length == 0)
                throw new ConfigException("Name is required");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement root = base.Export(doc);
            root.SetAttribute("Name", name);
            return root;
        }
    }
}
