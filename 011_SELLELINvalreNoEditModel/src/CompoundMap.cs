/*
 * Combines two child maps into one compound map: OutgoingMap supplies the source side and
 * ReturnMap the destination side. Most overrides forward source-side work to OutgoingMap,
 * destination-side work to ReturnMap, or run both and merge their results. The property setters
 * and ResolveReferences point each child's Parent back at this instance, and Clone deep-copies
 * both children so that a copy never shares them with the original. The XML form is a Map element
 * with Type and Name attributes and the two child Map elements, outgoing first.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using SELLELIN.valreNo.EditModel.UISchemas;


namespace SELLELIN.valreNo.EditModel
{
    public class CompoundMap : Map
    {
        public CompoundMap(Project project) : base(project) { }
        public CompoundMap(Project project, String name) : base(project, name) { }

		/// <summary>
		/// Reads the first two Map child elements in document order, the same order Export writes
		/// them. The first becomes OutgoingMap and the second ReturnMap.
		/// </summary>
		public CompoundMap(IConfigObjectFactory factory, Project project, XmlElement elem) :
            base(project, elem.GetAttribute("Name"))
        {
            XmlNodeList mapElems = elem.SelectNodes("Map");

            OutgoingMap = new Map(factory, project, (XmlElement)mapElems[0]);
            ReturnMap = new Map(factory, project, (XmlElement)mapElems[1]);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("Map");

            // Type must be first so that factory constructor works
            elem.SetAttribute("Type", "CompoundMap");

            elem.SetAttribute("Name", Name);

            elem.AppendChild(OutgoingMap.Export(doc));
            elem.AppendChild(ReturnMap.Export(doc));

            return elem;
        }

        /// <summary>
        /// Compares against the outgoing child first, so if both children share the name, the
        /// outgoing one is returned. Returns null when neither matches.
        /// </summary>
        public Map GetSubmap(String name)
        {
            if (OutgoingMap.Name == name)
                return OutgoingMap;

            if (ReturnMap.Name == name)
                return ReturnMap;

            return null;
        }

        public override Object Clone()
        {
            // MemberwiseClone copies only the references to the child maps, so both are replaced
            // with clones. Assigning them through the setters also repoints each cloned child's
            // Parent at the copy instead of the original.
            CompoundMap copy = this.MemberwiseClone() as CompoundMap;

            copy.OutgoingMap = OutgoingMap.Clone() as Map;
            copy.ReturnMap = ReturnMap.Clone() as Map;

            return copy;
        }

        /// <summary>
        /// The setter also makes this compound the child's Parent. Assign through the property
        /// rather than the field so that link stays in place.
        /// </summary>
        public Map OutgoingMap
        {
            get
            {
                return outgoingMap;
            }
            set
            {
                outgoingMap = value;
                outgoingMap.Parent = this;
            }
        }

        public Map ReturnMap
        {
            get
            {
                return returnMap;
            }
            set
            {
                returnMap = value;
                returnMap.Parent = this;
            }
        }

        /// <summary>
        /// The compound's logical source is the outgoing child's source schema. It is an empty
        /// string when no outgoing child is set.
        /// </summary>
        public override string LogicalSrcSchemaPath
        {
            get
            {
                if (OutgoingMap != null)
                {
                    return OutgoingMap.SrcSchemaPath;
                }

                return ""; 
            }
        }

        /// <summary>
        /// The compound's logical destination is the return child's destination schema. It is an
        /// empty string when no return child is set.
        /// </summary>
        public override string LogicalDestSchemaPath
        {
            get
            {
                if (ReturnMap != null)
                {
                    return ReturnMap.DestSchemaPath;
                }

                return ""; 
            }
        }


        /// <summary>
        /// Validity is reset and then rebuilt from the children. The return child is resolved with
        /// the right-side flag set and the outgoing child without it.
        /// </summary>
        public override void ResolveReferences(Config config, bool isRightSideOfCompoundMap)
        {
            IsValid = true;
            ReasonInvalid = null;

            OutgoingMap.Parent = this;
            OutgoingMap.ResolveReferences(config, false);
            // If the outgoing child fails, its reason is kept, and the check at the return child
            // below does not overwrite it.
            if (!OutgoingMap.IsValid)
            {
                IsValid = false;
                ReasonInvalid = OutgoingMap.ReasonInvalid;
            }

            ReturnMap.Parent = this;
            ReturnMap.ResolveReferences(config, true);
            // This is reached only when the outgoing child was valid. The compound then takes the
            // return child's validity and reason as they are.
            if (IsValid)
            {
                IsValid = ReturnMap.IsValid;
                ReasonInvalid = ReturnMap.ReasonInvalid;
            }
        }

        public override bool ChangeElementNames(string oldDevName, string newDevName)
        {
            // The non-short-circuit | makes both children rename even when the first already
            // reports a change.
            return OutgoingMap.ChangeElementNames(oldDevName, newDevName) | ReturnMap.ChangeElementNames(oldDevName, newDevName);
        }

        public override bool CreateTagInsts(UIConfig config, Dictionary<string, StructDef> newStructs, Dictionary<string, TagInst> newTags, bool bForceWritable, bool bIgnoreErrors)
        {
            // Both children always run, and the result is true when either reports success.
            bool bSuccess = OutgoingMap.CreateTagInsts(config,newStructs,newTags,bForceWritable, bIgnoreErrors);
            if (ReturnMap.CreateTagInsts(config,newStructs,newTags,bForceWritable, bIgnoreErrors))
                bSuccess = true;

            return bSuccess;
        }

        public override bool IsSchemaUsedInMap(string uiSchemaPath)
        {
            return (OutgoingMap.IsSchemaUsedInMap(uiSchemaPath) || ReturnMap.IsSchemaUsedInMap(uiSchemaPath));
        }

        /// <summary>
        /// Only the outgoing child is touched. Entries whose source name matches the schema entry
        /// and whose type differs take the new type, and so do input elements with that name.
        /// Returns true if anything changed.
        /// </summary>
        public override bool UpdateSrcSchemaMapEntries(UISchema schemaEntry)
        {
            bool bSuccess = false;

            foreach (MapEntry mapEntry in OutgoingMap.Entries)
            {
                if (!String.IsNullOrEmpty(mapEntry.SrcName) && String.Compare(mapEntry.SrcName, schemaEntry.Name) == 0 && mapEntry.SrcType != schemaEntry.Data.Type)
                {
                    mapEntry.SrcType = schemaEntry.Data.Type;
                    bSuccess = true;
                }
            }

            foreach (var element in OutgoingMap.MapElements)
            {
                if (element.Input && String.Compare(element.Name, schemaEntry.Name) == 0 && element.Type != schemaEntry.Data.Type)
                {
                    element.Type = schemaEntry.Data.Type;
                    bSuccess = true;
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// This mirrors the source-side update on the return child. It uses destination names on
        /// entries and non-input elements.
        /// </summary>
        public override bool UpdateDestSchemaMapEntries(UISchema schemaEntry)
        {
            bool bSuccess = false;

            foreach (MapEntry mapEntry in ReturnMap.Entries)
            {
                if (!String.IsNullOrEmpty(mapEntry.DestName) && String.Compare(mapEntry.DestName, schemaEntry.Name) == 0 && mapEntry.DestType != schemaEntry.Data.Type)
                {
                    mapEntry.DestType = schemaEntry.Data.Type;
                    bSuccess = true;
                }
            }

            foreach (var element in ReturnMap.MapElements)
            {
                if (false == element.Input && String.Compare(element.Name, schemaEntry.Name) == 0 && element.Type != schemaEntry.Data.Type)
                {
                    element.Type = schemaEntry.Data.Type;
                    bSuccess = true;
                }
            }

            return bSuccess;
        }

        public override bool UpdateSrcSchemaMapEntries(TagInst tagInst)
        {
            return OutgoingMap.UpdateSrcSchemaMapEntries(tagInst);
        }

        public override bool UpdateLogixSrcSchemaMapEntries(TagInst tagInst)
        {
            return OutgoingMap.UpdateLogixSrcSchemaMapEntries(tagInst);
        }


        public override bool UpdateDestSchemaMapEntries(TagInst tagInst)
        {
            return ReturnMap.UpdateDestSchemaMapEntries(tagInst);
        }

        public override bool RenameSrcSchemaMapEntries(string oldTagPath, string newTagPath, bool isArray, bool isStruct)
        {
            return OutgoingMap.RenameSrcSchemaMapEntries(oldTagPath, newTagPath, isArray, isStruct);;
        }

        public override bool RenameDestSchemaMapEntries(string oldTagPath, string newTagPath, bool isArray, bool isStruct)
        {
            return ReturnMap.RenameDestSchemaMapEntries(oldTagPath, newTagPath, isArray, isStruct);;
        }

        /// <summary>
        /// A compound map reports no change here, and neither child is consulted.
        /// </summary>
        public override bool UpdateDBColumnXMLSchemaReferences(string schemaPath, string colName, string oldXMLSchemaPath, UIRootXMLSchema newXmlSchema)
        {
            return false;
        }

        public override bool CheckForAdapterChange(string oldAdapterPath, string newAdapterPath)
        {
            // Both children are checked, so the second always runs, and the result is true when
            // either changed.
            bool bChanged = OutgoingMap.CheckForAdapterChange(oldAdapterPath, newAdapterPath);

            if (ReturnMap.CheckForAdapterChange(oldAdapterPath, newAdapterPath))
                bChanged = true;

            return bChanged;
        }

        /// <summary>
        /// Short-circuits: the return child is checked only if the outgoing child does not use the
        /// device.
        /// </summary>
        public override bool CheckForDeviceUsed(string devName)
        {
            if (OutgoingMap.CheckForDeviceUsed(devName))
            {
                return true;
            }

            if (ReturnMap.CheckForDeviceUsed(devName))
            {
                return true;
            }

            return false;
        }

        public override bool CheckForTagUsed(string tagPath, bool bExactMatch)
        {
            if (OutgoingMap.CheckForTagUsed(tagPath, bExactMatch))
            {
                return true;
            }

            if (ReturnMap.CheckForTagUsed(tagPath, bExactMatch))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// If other is not a compound, only the base settings are copied and the children stay
        /// untouched.
        /// </summary>
        public override void CopySettings(Map other)
        {
            base.CopySettings(other);

            CompoundMap otherCompound = other as CompoundMap;
            if (otherCompound != null)
            {
                OutgoingMap.CopySettings(otherCompound.OutgoingMap);
                ReturnMap.CopySettings(otherCompound.ReturnMap);
            }
        }

        /// <summary>
        /// Renames only the first input element of the outgoing child that matches both name and
        /// index. All entries attached to it are updated to the new source name and type, then the
        /// loop stops.
        /// </summary>
        public override void RenameSrcSchemaMapEntry(string oldSrcPath, string newSrcPath, DataType newType, int index)
        {
            foreach (var element in OutgoingMap.MapElements)
            {
                if (element.Input && String.Compare(element.Name, oldSrcPath) == 0 && element.Index == index)
                {
                    foreach (MapEntry entry in OutgoingMap.GetEntries(element))
                    {
                        entry.SrcName = newSrcPath;
                        entry.SrcType = newType;
                    }
                    element.Name = newSrcPath;
                    element.Type = newType;

                    return;
                }
            }
        }

        /// <summary>
        /// This is the destination-side counterpart on the return child. It renames the first
        /// matching non-input element and its entries, then stops.
        /// </summary>
        public override void RenameDestSchemaMapEntry(string oldDestPath, string newDestPath, DataType newType, int index)
        {
            foreach (var element in ReturnMap.MapElements)
            {
                if (!element.Input && String.Compare(element.Name, oldDestPath) == 0 && element.Index == index)
                {
                    foreach (MapEntry entry in ReturnMap.GetEntries(element))
                    {
                        entry.DestName = newDestPath;
                        entry.DestType = newType;
                    }
                    element.Name = newDestPath;
                    element.Type = newType;

                    return;
                }
            }
        }

        /// <summary>
        /// Only the element itself is renamed, not its entries. The input flag picks the child:
        /// true searches the outgoing child, false the return child.
        /// </summary>
        public override void RenameMapElement(string oldPath, string newPath, DataType newType, int index, bool input)
        {
            if (input)
            {
                foreach (var element in OutgoingMap.MapElements)
                {
                    if (String.Compare(oldPath, element.Name) == 0 && element.Index == index && element.Input == input)
                    {
                        element.Name = newPath;
                        element.Type = newType;
                        return;
                    }
                }
            }
            else
            {
                foreach (var element in ReturnMap.MapElements)
                {
                    if (String.Compare(oldPath, element.Name) == 0 && element.Index == index && element.Input == input)
                    {
                        element.Name = newPath;
                        element.Type = newType;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A parameter element sits between the two children, as the outgoing child's destination
        /// and the return child's source, so it is renamed on both sides.
        /// </summary>
        public override void RenameParamElement(string oldPath, string newPath, DataType newType, int index)
        {
            OutgoingMap.RenameDestSchemaMapEntry(oldPath, newPath, newType, index);
            ReturnMap.RenameSrcSchemaMapEntry(oldPath, newPath, newType, index);
        }


        /// <summary>
        /// Backing fields for the child maps. Write them through the properties so Parent stays
        /// set.
        /// </summary>
        private Map outgoingMap;
        private Map returnMap;
    }
}
