/*
 * Group node of a prototype tree whose children are UIPrototypeSchema nodes. Its Data setter
 * accepts only PrototypeSchemaEntry values. InUse asks the configuration about every child's path
 * and collects the users in the supplied list. UpdateSchemaEntriesInMap hands a compound map to
 * the one child whose path equals the map's outgoing destination path. The group returns that
 * child's result.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
	public class UIPrototypeGroup : UISchema
	{
		public UIPrototypeGroup() { Init(); }
		public UIPrototypeGroup(Project project, string name) : base(project, name) { Init(); }
		public UIPrototypeGroup(ConfigObjectFactory factory, XmlElement elem) { Init(); Import(factory, elem); }
		public UIPrototypeGroup(UISchema other) : base(other) { Init(); }

		protected void Init()
		{
			PathSeparator = "\\";
			SchemaType = SchemaType.Prototype;
		}
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("SchemaType", "UIPrototypeGroup");
			return elem;
		}
		public override SchemaEntry Data
		{
			set
			{
				// Values of any other type are ignored and the previous Data stays in place.
				if (value is PrototypeSchemaEntry)
					base.Data = value;
			}
			get
			{
				return base.Data;
			}
		}
		protected override Schema GenerateRuntimeSchema()
		{
			throw new NotImplementedException();
		}
		protected override UISchema GenerateChild()
		{
			return new UIPrototypeSchema();
		}
		protected override UISchema GenerateChild(UISchema other)
		{
			return new UIPrototypeSchema(other);
		}
		public override bool InUse(UIConfig config, List<NeedsEditInfo> usedByList)
		{
			bool retVal = false;
			if (Children != null)
			{
				// The loop does not stop at the first child in use, so every child path is checked
				// against the configuration.
				foreach (UISchema child in Children)
				{
					if (config.UIPrototypeInUse(Project.Name, child.Path, usedByList) == true)
						retVal = true;
				}
			}
			return retVal;
		}
		public override bool UpdateSchemaEntriesInMap(Map map)
		{
			var compoundMap = map as CompoundMap;
			// IndexOf(Path) == 0 is a prefix test: group "Protos" passes for destination
			// "Protos\\GetUser". The exact comparison below then picks the child.
			if ((compoundMap != null) &&
				 (Children != null) && (compoundMap.OutgoingMap.DestSchemaType == SchemaType.Prototype) && (compoundMap.OutgoingMap.DestSchemaPath.IndexOf(Path) == 0))
			{
				foreach (UISchema child in Children)
				{
					UIPrototypeSchema prototypeSchema = child as UIPrototypeSchema;
					if ((prototypeSchema != null) &&
						 (String.Compare(prototypeSchema.Path, compoundMap.OutgoingMap.DestSchemaPath) == 0))
					{
						// Only the first child whose path matches is updated, and its result is
						// returned; later children are not visited.
						if (prototypeSchema.UpdateSchemaEntriesInMap(compoundMap) == true)
							return true;
						else
							return false;
					}
				}
			}
			return false;
		}
	}
}
