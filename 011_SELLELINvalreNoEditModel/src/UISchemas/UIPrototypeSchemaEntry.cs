/*
 * One parameter node under a prototype. It exposes display strings for its type and direction,
 * read from its Data, and keeps two recordset flags that are persisted as "True"/"False" XML
 * attributes. Its children are nodes of the same class, and its runtime schema is a DBSchema named
 * after the node.
 */
using System;
using System.Xml;
using System.Data;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
	public class UIPrototypeSchemaEntry : UISchema
	{
		public bool RecordSetReadOnly;
		bool m_recordSet;

		public string TypeDisplay
		{
			get
			{
				// Data and its Type must be set; a REFCURSOR type is shown as "RECSET".
				if (Data.Type.BaseType == Config.BaseType.REFCURSOR)
					return "RECSET";
				else
					return Data.Type.BaseType.ToString();
			}
		}
		public string XmlSchemaPath
		{
			get
            {
                if (Data != null && Data.Type != null)
                    return Data.Type.XmlSchemaPath;
                else
                    return "";
			}
			// The assigned value is discarded; the setter only raises a change notification so
			// bound views re-read the getter, which derives the path from Data.Type.
			set
			{
				OnPropertyChanged("XmlSchemaPath");
			}
		}
		public string DirectionDisplay
		{
			get
			{
				// STRUCT entries show no direction at all.
				if(Data.Type.BaseType == Config.BaseType.STRUCT)
					return "";

				switch (Data.Direction)
				{
					case ParameterDirection.Input:			return "In";
					case ParameterDirection.InputOutput:	return "In/Out";
					case ParameterDirection.Output:			return "Out";
					case ParameterDirection.ReturnValue:	return "Return";
					default: return "";
				}
			}
		}
		public bool RecordSet
		{
			set
			{
				m_recordSet = value;
			}
			get
			{
				return m_recordSet;
			}
		}

		public UIPrototypeSchemaEntry() { Init(); }
		public UIPrototypeSchemaEntry(PrototypeSchemaEntry entry)
		{
			Init();
			Name = entry.Name;
			Data = entry;
		}
		public UIPrototypeSchemaEntry(UISchema other) : base(other) { Init(); }
		public UIPrototypeSchemaEntry(ConfigObjectFactory factory, XmlElement elem)
		{
			Init();
			base.Import(factory, elem);

			m_recordSet = false;
			// bool.TryParse yields false for a missing or unparsable attribute and accepts the
			// "True"/"False" text that Export writes.
			Boolean.TryParse(elem.GetAttribute("Recordset"), out m_recordSet);

			RecordSetReadOnly = false;
			Boolean.TryParse(elem.GetAttribute("RecordsetReadonly"), out RecordSetReadOnly);
		}
		public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Name", Name);
			elem.SetAttribute("SchemaType", "UIPrototypeSchemaEntry");
			elem.SetAttribute("Recordset", m_recordSet.ToString());
			elem.SetAttribute("RecordsetReadonly", RecordSetReadOnly.ToString());
			return elem;
		}

		private void Init()
		{
			PathSeparator = "\\";
			SchemaType = SchemaType.Prototype;
			SetDefaultSort(null);
		}
		public override void CopySettings(UISchema other)
		{
			// The RecordSet flag is copied onto other; if other is not a UIPrototypeSchemaEntry,
			// the as-cast gives null and the assignment throws NullReferenceException.
			base.CopySettings(other);
			(other as UIPrototypeSchemaEntry).RecordSet = RecordSet;
		}
		protected override Schema GenerateRuntimeSchema()
		{
			return new DBSchema(Name);
		}
		protected override UISchema GenerateChild()
		{
			return new UIPrototypeSchemaEntry();
		}
		protected override UISchema GenerateChild(UISchema other)
		{
			return new UIPrototypeSchemaEntry(other);
		}
	}
}
