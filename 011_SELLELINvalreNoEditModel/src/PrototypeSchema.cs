using System;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// A schema type for relational data (e.g. stored procedures).
	/// </summary>
	public class PrototypeSchema : Schema
	{
		#region Public Properties
                 
		/// <summary>
		/// The SchemaType (Prototype).
		/// </summary>
		public override UISchemas.SchemaType SchemaType
		{
			get { return UISchemas.SchemaType.Prototype; }
		}

		private string procName;
		/// <summary>
		/// The stored procedure name.
		/// </summary>
		public string ProcName
		{
			get { return procName; }
			set { procName = value; }
		}

		private string procType;
		/// <summary>
		/// The native ADO.Net prototype used.
		/// </summary>
		public string ProcType
		{
			get { return procType; }
			set { procType = value; }
		}
		#endregion Public Properties

		#region ctors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">the schema's name</param>
		/// <param name="procName">the name of the proc</param>
		/// <param name="procType">the ADO.Net prototype used</param>
		public PrototypeSchema(string name, string procName, string procType = "")
			: base(name)
		{
			this.procName = procName;
			this.procType = procType;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="factory">the object factory</param>
		/// <param name="elem">the xml element containing the serialized contents</param>
		public PrototypeSchema(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem)
		{
			procName = elem.GetAttribute("ProcName");
			// ProcName is mandatory when loading, while ProcType may be empty because GetAttribute
			// returns an empty string for a missing attribute.
			if (procName.Length == 0) 
			{
				throw new ConfigException("ProcName is required");
			}
			procType = elem.GetAttribute("ProcType");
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
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "PrototypeSchema");
			elem.SetAttribute("ProcName", procName);
			// ProcType is always written, even when empty, so a round trip keeps it as an empty
			// string.
			elem.SetAttribute("ProcType", procType);
			return elem;
		}

		#endregion Serialization

		#region Public/Protected Methods

		/// <summary>
		/// Generates a BFDocument from the prototype schema/DB.
		/// </summary>
		/// <param name="inputSchema">The schema of the input doc</param>
		/// <param name="doc">the data doc</param>
		/// <param name="map">the map to use</param>
		/// <param name="mappingContext">Mapping context, for storing state across maps and between src and dest</param>
		/// <param name="errors">report mapping errors</param>
		/// <returns>a new BF doc</returns>
		public override BFDocument GetDocument(Schema inputSchema, BFDocument doc,
                                            Map map,
                                            Dictionary<string, object> mappingContext,
											out List<string> errors)
		{
			PrototypeData protoData = new PrototypeData(ProcName);
			errors = new List<string>();

            // One stack is shared by all entries in this document, so foreach state built while
            // mapping one entry is visible to the next.
            Stack<ForeachFrame> stack = new Stack<ForeachFrame>();

			// Each entry is cast to PrototypeSchemaEntry; an entry of another type in this schema
			// throws an InvalidCastException outside the try.
			foreach (PrototypeSchemaEntry entry in Entries)
			{
				// per the mapping exercise, find the right entry (not visible from map directly)
				try
				{
					// An entry with no map entry leaves mapEntry null, and the resulting exception
					// is recorded as a mapping error for that entry.
					MapEntry mapEntry = map.GetEntry(entry.Name);
                                               
                    // Values.Add throws on a duplicate name, which is then reported as an error
                    // rather than overwriting the first value.
                    protoData.Values.Add(entry.Name,
                        mapEntry.GetData(mappingContext, stack, inputSchema, doc));
				}
				catch (Exception ex)
				{
					// A failure in one entry does not stop the others; the document is still built
					// from the values that did map.
					errors.Add("Error mapping data to " + entry.Name + ": " + ex.Message);
				}
			}
			return new BFDocument(protoData, doc.Timestamp);
		}

		/// <summary>
		/// Gets an entry by name.
		/// </summary>
		/// <param name="name">the name of the entry to get</param>
		/// <returns>the schema entry if it exists, null otherwise</returns>
		public override SchemaEntry GetEntry(string name)
		{
			//if this is a recordset then find the actual record set (parms can have recset as HollerithValue)
			int idx = name.IndexOf('\\');
			// A name such as "PROC\ROWCOUNT" splits at the first backslash into "PROC" and
			// "ROWCOUNT".
			if (idx != -1)
			{
				string procName = name.Substring(0, idx);
				if (name.Substring(idx + 1) == "ROWCOUNT")
				{
					// ROWCOUNT is built on demand and is never stored among the record set
					// entries.
					return new RowCountEntry(procName);
				}
				// If no entry carries the prefix name, protoEntry is null and the loop below
				// is skipped.
				PrototypeSchemaEntry protoEntry = (PrototypeSchemaEntry) base.GetEntry(procName);
				if (protoEntry != null)
				foreach (RecordSetEntry entry in protoEntry.RecordSetEntries)
				{
					// Record set entries are compared by their full name, prefix included, not by
					// the part after the backslash.
					if (entry.Name == name)
					{
						return entry;
					}
				}
			}
			// A name with a backslash that matches no record set entry still falls back to a plain
			// lookup by the whole name.
			SchemaEntry schemaEntry = base.GetEntry(name);
			if (schemaEntry != null)
			{
				return schemaEntry;
			}
			return null;
		}

		#endregion Public/Protected Methods
	}
}
