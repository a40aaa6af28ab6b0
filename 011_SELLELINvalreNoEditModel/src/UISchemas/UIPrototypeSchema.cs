/*
 * Node for one stored-procedure prototype, holding the procedure name and type plus SchemaName and
 * ObjectName, all persisted as XML attributes. Its children are UIPrototypeSchemaEntry parameter
 * nodes. The two display properties build a C-like signature from those children, one on a single
 * line and one wrapped. At runtime, GenerateRuntimeSchema creates a PrototypeSchema.
 * AddEntryToSchema then clones each child's data into it, gathering recordset entries under a
 * stored-procedure entry keyed by name. Map updates pass the outgoing map to each child's
 * destination entries and the return map to its source entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
	public class UIPrototypeSchema : UISchema
	{
		public string ProcName;
		public string ProcType;

		public UIPrototypeSchema() { Init(); }
		public UIPrototypeSchema(Project project, string name, string procName, string procType = "")
			: base(project, name)
		{
			Init();
			ProcName = procName;
			ProcType = procType;
		}
		public UIPrototypeSchema(IConfigObjectFactory factory, XmlElement elem)
		{
			Init();
			Import(factory, elem);
			// Read after Import; a missing attribute yields an empty string from GetAttribute.
			ProcName = elem.GetAttribute("ProcName");
			ProcType = elem.GetAttribute("ProcType");
		}
		public UIPrototypeSchema(UISchema other) : base(other) { Init(); }

		private void Init()
		{
			PathSeparator = "\\";
			SchemaType = SchemaType.Prototype;
			SetDefaultSort(null);
		}
		public override void Import(IConfigObjectFactory factory, XmlElement elem)
		{
			base.Import(factory, elem);
			SchemaName = elem.GetAttribute("SchemaName");
			ObjectName = elem.GetAttribute("ObjectName");

			// Only when both names are absent, Name is split at its first dot: "dbo.GetUser" gives
			// "dbo" and "GetUser", while "GetUser" gives "" and "GetUser".
			if ((String.IsNullOrEmpty(SchemaName)) && (String.IsNullOrEmpty(ObjectName)))
			{
				int sep = Name.IndexOf('.');
				if (sep != -1)
				{
					SchemaName = Name.Substring(0, sep);
					ObjectName = Name.Substring(sep + 1);
				}
				else
				{
					SchemaName = "";
					ObjectName = Name;
				}
			}
		}
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("SchemaType", "UIPrototypeSchema");
			elem.SetAttribute("ProcName", ProcName);
			elem.SetAttribute("ProcType", ProcType);
			elem.SetAttribute("SchemaName", SchemaName);
			elem.SetAttribute("ObjectName", ObjectName);
			return elem;
		}

		public override SchemaEntry Data
		{
			set
			{
				// Only DBSchemaEntry values are stored; anything else is ignored.
				if (value is DBSchemaEntry)
					base.Data = value;
			}
			get
			{
				return base.Data;
			}
		}

		/// <summary>
		/// Children with a ReturnValue direction set the return type, and the last such child wins;
		/// with none the type is "void". The rest become "DIR type name" items, e.g. "int Proc(IN
		/// int id, OUT string name)".
		/// </summary>
		public string PrototypeDisplay
		{
			get
			{
				bool hasRetVal = false;
				string retValType = "Int";
				string retStr = "";

				if (Children != null)
				{
					foreach (UISchema child in Children)
					{
						if (child.Data != null && child.Data is PrototypeSchemaEntry)
						{
							PrototypeSchemaEntry protoChild = child.Data as PrototypeSchemaEntry;
							if (protoChild.Direction == ParameterDirection.ReturnValue)
							{
								hasRetVal = true;
								retValType = protoChild.GetParamType();
							}
							else
							{
								if (retStr.Length != 0)
									retStr += ", ";
								retStr += DirectionToString(protoChild.Direction) + " " + protoChild.GetParamType().ToLower() + " " + protoChild.Name;
							}
						}
					}
				}
				string returnType = (hasRetVal == true) ? retValType.ToLower() : "void";
				return returnType + " " + Name + "(" + retStr + ")";
			}
		}

		public string PrototypeVerticalDisplay
		{
			get
			{
				bool hasRetVal = false;
				string retValType = "Int";
				string retStr = "";

				if (Children != null)
				{
					int count = 0;
					// Parameters per line scale with child count: 45 children give 45/20+1 = 3,
					// and 250 give 250/30+1 = 9.
					int gate = 1;

					int childCount = GetChildCount();

					if (childCount > 200)
					{
						gate = (childCount / 30) + 1;
					}
					else
					{
						gate = (childCount / 20) + 1;
					}

					foreach (UISchema child in Children)
					{
						if (child.Data != null && child.Data is PrototypeSchemaEntry)
						{
							PrototypeSchemaEntry protoChild = child.Data as PrototypeSchemaEntry;
							if (protoChild.Direction == ParameterDirection.ReturnValue)
							{
								hasRetVal = true;
								retValType = protoChild.GetParamType();
							}
							else
							{
								if (retStr.Length != 0)
								{
									// count rises only for the second and later parameters, so
									// each line holds gate parameters: with gate 3, p1..p3 share
									// the first line and the break comes before p4.
									count++;

									if (count >= gate)
									{
										// The break is a carriage return plus two tabs, with no
										// line feed.
										retStr += ",\r\t\t";
										count = 0;
									}
									else
										retStr += ", ";
								}

								retStr += DirectionToString(protoChild.Direction) + " " + protoChild.GetParamType().ToLower() + " " + protoChild.Name;
							}
						}
					}
				}
				string returnType = (hasRetVal == true) ? retValType.ToLower() : "void";
				return returnType + " " + Name + "(" + retStr + ")";
			}
		}

		/// <summary>
		/// ReturnValue and any other direction map to "", which leaves a leading space in the
		/// display item.
		/// </summary>
		public static string DirectionToString(ParameterDirection direction)
		{
			switch (direction)
			{
				case ParameterDirection.Input: return "IN";
				case ParameterDirection.InputOutput: return "IN/OUT";
				case ParameterDirection.Output: return "OUT";
				default: return "";
			}
		}

		protected override Schema GenerateRuntimeSchema()
		{
			return new PrototypeSchema(Name, ProcName, ProcType);
		}

		public override void AddEntryToSchema(UISchema entry)
		{
			// The cast throws InvalidCastException if the node is not a UIPrototypeSchemaEntry.
			UIPrototypeSchemaEntry UIPrototypeSchemaEntry = (UIPrototypeSchemaEntry)entry;
			if (m_schema is PrototypeSchema && UIPrototypeSchemaEntry.Data is RecordSetEntry)
			{
				// Recordset entries are grouped by the part of their name before the last
				// backslash: "Rs\\Col1" goes under "Rs", and a name without a backslash goes under
				// "Recordset".
				int lastIndexOf = UIPrototypeSchemaEntry.Data.Name.LastIndexOf('\\');
				string name;
				if (lastIndexOf != -1)
					name = UIPrototypeSchemaEntry.Data.Name.Substring(0, lastIndexOf);
				else
					name = "Recordset";
				SchemaEntry s_entry;
				RecordSetEntry RecordSetEntry = (RecordSetEntry)UIPrototypeSchemaEntry.Data.Clone();
				// An existing entry under that key receives the recordset only if it is a
				// StoredProcSchemaEntry; otherwise the recordset is dropped.
				if (m_schema.Entries.TryGetValue(name, out s_entry))
				{
					Schemas.StoredProcSchemaEntry v_entry = s_entry as Schemas.StoredProcSchemaEntry;
					if (v_entry != null)
						v_entry.RecordSetEntries.Add(RecordSetEntry);
				}
				else
				{
					// The parent node's data is cloned as the group entry; the cast throws if it
					// is not a StoredProcSchemaEntry. Recordsets the clone carries are cleared so
					// that only this one is added.
					Schemas.StoredProcSchemaEntry new_v_entry = (Schemas.StoredProcSchemaEntry)entry.Parent.Data.Clone();
					m_schema.Entries.Add(new_v_entry);
					new_v_entry.RecordSetEntries.Clear();
					new_v_entry.RecordSetEntries.Add(RecordSetEntry);
				}
			}
			else
				m_schema.Entries.Add((PrototypeSchemaEntry)UIPrototypeSchemaEntry.Data.Clone());
		}
		protected override UISchema GenerateChild()
		{
			return new UIPrototypeSchemaEntry();
		}
		protected override UISchema GenerateChild(UISchema other)
		{
			return new UIPrototypeSchemaEntry(other);
		}
		public bool UpdateSchemaEntriesInMap(CompoundMap compoundMap)
		{
			bool retval = false;
			// Children is not null-checked here. Every child is visited, and the result is true if
			// any update reports a change.
			foreach (UISchema child in Children)
			{
				if (child.UpdateDestSchemaMapEntries(compoundMap.OutgoingMap) == true)
					retval = true;
				if (child.UpdateSrcSchemaMapEntries(compoundMap.ReturnMap) == true)
					retval = true;
			}
			return retval;
		}
		/// <summary>
		/// These are nodes that can be selected for the source and destination of the map.
		/// </summary>
		public override IEnumerable<UISchema> GetItemsForMap()
		{
			// An empty sequence rather than null, so callers can enumerate it directly.
			return Enumerable.Empty<UISchema>();
		}
	}
}
