using System.Data;
using System.Globalization;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Schemas
{
    /// <summary>
    /// A parameter of a stored procedure or function in a prototype schema: a prototype entry with
    /// its position in the parameter list and its size. The vendor subclasses add their DB type.
    /// </summary>
    public class StoredProcSchemaEntry : PrototypeSchemaEntry
    {
        public int Position { get; set; }

        public int Size { get; set; }

        public StoredProcSchemaEntry(string name, DataType type, ParameterDirection direction, int position)
            : base(name, type, direction)
        {
            Position = position;
        }

        public StoredProcSchemaEntry(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
            string position = elem.GetAttribute("Position");
            if (!string.IsNullOrEmpty(position))
                Position = int.Parse(position, CultureInfo.InvariantCulture);
            string size = elem.GetAttribute("Size");
            if (!string.IsNullOrEmpty(size))
                Size = int.Parse(size, CultureInfo.InvariantCulture);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Position", Position.ToString(CultureInfo.InvariantCulture));
            if (Size != 0)
                elem.SetAttribute("Size", Size.ToString(CultureInfo.InvariantCulture));
            return elem;
        }
    }
}
