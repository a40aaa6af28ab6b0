using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// SchemaEntry for recordsets. 
	/// <para>Note data must be added to the recordset multiple times, once for each position in the 'column'.</para>
	/// </summary>
	public class RecordSetEntry : SchemaEntry
	{
		#region Public Properties

		private int position;
		/// <summary>
		/// The column position in the record set
		/// </summary>
		public int Position
		{
			get { return position; }
			set { position = value; }
		}

		private DataType type;
		/// <summary>
        /// The datatype in this column
		/// </summary>
        public override DataType Type
		{	
			set { type = value; }
			get { return type; }
		}
		#endregion Public Properties

		#region ctors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">the name</param>
		/// <param name="position">the position in the recordset</param>
		/// <param name="type">the datatype to use</param>
		public RecordSetEntry(string name, int position, DataType type) : base (name, type)
		{
			// The position is kept as given; nothing here checks it against the other columns of
			// the record set.
			this.position = position;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="factory">the object factory</param>
		/// <param name="elem">the xml element containing the serialized contents</param>
		public RecordSetEntry(IConfigObjectFactory factory, XmlElement elem) : base(elem)
		{
			XmlElement typeElem = (XmlElement) elem.SelectSingleNode("DataType");
			type = factory.CreateDataType(typeElem);
			// The Position attribute is required and must be an integer; a missing attribute makes
			// int.Parse throw.
			position = int.Parse(elem.GetAttribute("Position"));
		}
		#endregion ctors

		#region Serialization

		/// <summary>
		/// Exports the class to XML in a format suitable for serialization.
		/// </summary>
		/// <param name="doc">the document to use for creating the new element</param>
		/// <returns>the exported schema entry</returns>
        public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = doc.CreateElement("SchemaEntry");
			elem.SetAttribute("Type", "RecordSetEntry");
			elem.SetAttribute("Name", this.Name);
			elem.SetAttribute("Position", position.ToString());
            // Direction is written for record set entries too, so it is restored on load by the
            // SchemaEntry constructor.
            elem.SetAttribute("Direction", Direction.ToString());
			// no device for proto
			elem.AppendChild(this.type.Export(doc));
			return elem;
		}

		#endregion Serialization

		#region Public/Protected Methods
		/// <summary>
		/// Gets the value for this SchemaEntry inside the doc.
		/// </summary>
		/// <param name="doc">the document to get the data from</param>
		/// <returns>the value for this SchemaEntry inside the doc</returns>
		public override object GetData(BFDocument doc)
		{
			PrototypeData protoData = (PrototypeData) doc.Data;
			object val = null;
			// A value missing from the document yields null instead of an exception.
			protoData.Values.TryGetValue(Name, out val);
			return val;
		}
		

		#endregion Public/Protected Methods
    }
}
