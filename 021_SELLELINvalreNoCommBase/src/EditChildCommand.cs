using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Edit command aimed at a child of the object found at ParentPath.
    /// </summary>
    public abstract class EditChildCommand : EditCommand
    {
        /// <summary>
        /// Absolute path to the command parent. For both export and import modes.
        /// </summary>
        protected string parentPath;
        public string ParentPath
        {
            get { return parentPath; }
        }

        /// <summary>
        /// Creates a command for the given parent path.
        /// </summary>
        /// <param name="configVersion"></param>
        /// <param name="parentPath"></param>
        public EditChildCommand(int configVersion, string parentPath)
            : base(configVersion)
        {
            this.parentPath = parentPath;            
        }

        public EditChildCommand(int configVersion) : base(configVersion)
        {
            // An empty path rather than null, so Export always writes a ParentPath attribute.
            this.parentPath = "";
        }

        public EditChildCommand(IXmlElement elem)
            : base(elem)
        {
            // Read back as stored; an empty attribute gives an empty path.
            this.parentPath = elem.GetAttribute("ParentPath");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("ParentPath", this.parentPath);

            return elem;
        }
    }
}
