/*
 * Identifies a lockable item by a lock type and a name. Its string form "Type:Name" is the
 * dictionary key in LockManager and is parsed back by the string constructor.
 */
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class Lock : IXMLExportable
    {
        private string name;
        private LockType type;

        public string Name
        {
            get { return name; }
        }

        public LockType Type
        {
            get { return type; }
        }

        public Lock(LockType type, string name)
        {
            this.type = type;
            this.name = name;
        }

        /// <summary>
        /// Reads the form made by ToString: the text before the first colon is parsed as a
        /// LockType, and the second part is the name.
        /// </summary>
        public Lock(string s)
        {
            string[] split = s.Split(new char[]{':'});
            this.type = (LockType)Enum.Parse(typeof(LockType), split[0]);
            this.name = split[1];
        }

        public Lock(XmlElement elem)
        {
            string typeStr = elem.GetAttribute("Type");
            this.type = (LockType)Enum.Parse(typeof(LockType), typeStr);

            this.name = elem.GetAttribute("Name");
            // Only this constructor rejects an empty name.
            if(this.name.Length == 0)
                throw new ConfigException("Name is required");
        }

        public virtual XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("Lock");
            elem.SetAttribute("Type", type.ToString());
            elem.SetAttribute("Name", name);

            return elem;
        }

        public override string ToString()
        {
            return type.ToString() + ":" + name;
        }

        public override bool Equals(object obj)
        {
            Lock otherLock = (Lock)obj;
            return type == otherLock.type && name == otherLock.name;
        }

        /// <summary>
        /// Equal locks share type and name, so summing the two hash codes gives them equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return type.GetHashCode() + name.GetHashCode();
        }
    }
}
