using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// An entry in a schema representing an independent column in some relation.
	/// </summary>
	public class PrototypeSchemaEntry : SchemaEntry
	{
		#region Public Properties

		/// <summary>
		/// The list is created here, so it is empty rather than null for entries that have no
		/// record set.
		/// </summary>
		private List<RecordSetEntry> recordSetEntries = new List<RecordSetEntry>();
		/// <summary>
		/// Each SchemaEntry can contain a record set
		/// </summary>
		public List<RecordSetEntry> RecordSetEntries
		{
			get { return recordSetEntries; }
		}

		private DataType type;
		/// <summary>
		/// The datatype of the schema entry
		/// </summary>
		public override DataType Type
		{
			set { type = value; }
			get { return type; }
		}

		/// <summary>
		/// Gets the parameter type (not applicable for the prototype).
		/// </summary>
		/// <returns>empty string</returns>
		public virtual string GetParamType()
		{
			return "";
		}

		#endregion Public Properties

		#region ctors
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">the name</param>
		/// <param name="type">the data type</param>
		/// <param name="direction">Input, Output. etc.</param>
		public PrototypeSchemaEntry(string name, DataType type, ParameterDirection direction) 
			: base(name, type)
		{
			// The direction set here replaces the InputOutput default applied by the base
			// constructor.
			Direction = direction;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="factory">the object factory</param>
		/// <param name="elem">the xml element containing the serialized contents</param>
		public PrototypeSchemaEntry(IConfigObjectFactory factory, XmlElement elem) : base(elem)
		{
			// A missing DataType child gives a null element, which is passed to the factory as is.
			XmlElement typeElem = (XmlElement) elem.SelectSingleNode("DataType");
			type = factory.CreateDataType(typeElem);
			// Only direct SchemaEntry children are read, and each must come back from the factory
			// as a RecordSetEntry or the cast throws.
			foreach (XmlElement recSetElem in elem.SelectNodes("SchemaEntry"))
			{
				this.recordSetEntries.Add((RecordSetEntry)((RecordSetEntry)factory.CreateSchemaEntry(recSetElem)));
			}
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
			// The element is built here instead of by the base Export, so any attribute the base
			// would add is not written for this class.
			XmlElement elem = doc.CreateElement("SchemaEntry");
			elem.SetAttribute("Type", "PrototypeSchemaEntry");
			elem.SetAttribute("Name", this.Name);
			elem.SetAttribute("Direction", Direction.ToString());
			// The DataType child is written before the record set entries, matching the order the
			// constructor reads them.
			elem.AppendChild(this.type.Export(doc));
			foreach (RecordSetEntry recSetEntry in recordSetEntries)
			{
				elem.AppendChild(recSetEntry.Export(doc));
			}
			return elem;
		}

		/// <summary>
		/// Resolves any references in the DataType and in the record set entries.
		/// </summary>
		/// <param name="config">the config to look for the ref'ed data</param>
		/// <returns>true if all references are resolved and valid</returns>
		public override bool ResolveReferences(Config config)
		{
			// The base result sets IsValid from the data type; a record set failure below can only
			// turn it false, never back to true.
			base.ResolveReferences(config);
			foreach (RecordSetEntry recSetEntry in recordSetEntries)
			{
				if (!recSetEntry.ResolveReferences(config))
				{
					// When several record set entries fail, the last failure's reason is the one
					// kept.
					this.ReasonInvalid = recSetEntry.ReasonInvalid;
					this.IsValid = false;
				}
			}
			return IsValid;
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
			// The indexer throws KeyNotFoundException when the document holds no value for this
			// name, unlike RecordSetEntry which returns null.
			return ((PrototypeData)doc.Data).Values[Name];
		}

		/// <summary>
		/// Converts an ODBC string to a ParameterDirection.
		/// </summary>
		/// <param name="dir">Input, Output, Inputoutput, ReturnValue</param>
		/// <returns>the related System.Data.ParameterDirection</returns>
		public static ParameterDirection StringToDirection(string dir)
		{
			// The match is case sensitive, so "input" is rejected with a ConfigException.
			switch (dir)
			{
				case "Input":		return ParameterDirection.Input;
				case "InputOutput":	return ParameterDirection.InputOutput;
				case "Output":		return ParameterDirection.Output;
				case "ReturnValue":	return ParameterDirection.ReturnValue;
				default: throw new ConfigException("Unknown direction: " + dir);
			}
		}

        public override object Clone()
        {
            // The base clone already cloned the data type; the list is then replaced so the copy
            // never shares record set entries with the original.
            PrototypeSchemaEntry entry = (PrototypeSchemaEntry)base.Clone();
            entry.recordSetEntries = new List<RecordSetEntry>();
            foreach(RecordSetEntry r in this.recordSetEntries)
            {
                entry.recordSetEntries.Add((RecordSetEntry)r.Clone());
            }
            // The type field is cloned again from this instance, so the copy's type is independent
            // of both the original and the base clone.
            entry.type = (DataType)this.type.Clone();
            return entry;
        }

		#endregion Public/Protected Methods
    }
}
