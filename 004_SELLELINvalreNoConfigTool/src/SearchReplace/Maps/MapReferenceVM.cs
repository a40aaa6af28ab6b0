/*
 * Represents one search-and-replace reference to a map, built on ReferenceViewModel with
 * ReferenceType.MessagePath. The new parent path must name an existing project in the config. The
 * new path must resolve to a map of the same kind as the old one, simple or compound, whose schema
 * types pass BitwiseEnumUtility.IsSubset against the old map's. The parent cannot be changed.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using System;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace.Maps
{
    public class MapReferenceVM : ReferenceViewModel
    {
        public MapReferenceVM(Config config, string mapPath, Map map, string referencePath, ConfigObject refObj, string usageTxt, ReferenceUsage usage)
            : base(mapPath, null, true, null, referencePath, refObj, ReferenceType.MessagePath, usageTxt, usage)
        {
            // The config serves project lookup and map resolution, and the old map is the baseline
            // for compatibility checks.
            m_config = config;
            m_oldMap = map;
        }

        private Config m_config;
        private Map m_oldMap;

        public override bool CanChangeParent
        {
            get { return false; }
        }

        public override bool ValidateParent(out string msg)
        {
            Project project;
            // Leading backslashes are stripped, so "\\Proj" is looked up as "Proj".
            string projName = NewParentPath.TrimStart('\\');
            if (!m_config.Projects.TryGetValue(projName, out project))
            {
                msg = "No such project exists.";
                return false;
            }
            msg = null;
            return true;
        }

        public override object GetItem()
        {
            // May yield null; ValidateItem then rejects it as a missing map.
            return (object)m_config.ResolveMap(NewPath);
        }

        public override bool ValidateItem(object item, out DataType type, out string msg)
        {
            // Maps carry no data type, so type stays null on every path.
            type = null;

            Map newMap = item as Map;
            if (newMap == null)
            {
                msg = "No such map exists.";
                return false;
            }

            CompoundMap oldCompMap = m_oldMap as CompoundMap;
            CompoundMap newCompMap = newMap as CompoundMap;

            if (oldCompMap == null && newCompMap == null)
            {
                // Both source and destination schema types must pass for two simple maps.
                if (BitwiseEnumUtility.IsSubset((int)newMap.SrcSchemaType, (int)m_oldMap.SrcSchemaType) &&
                     BitwiseEnumUtility.IsSubset((int)newMap.DestSchemaType, (int)m_oldMap.DestSchemaType))
                {
                    msg = null;
                    return true;
                }
                msg = "Map schemas are not compatible.";
            }
            else if (oldCompMap != null && newCompMap != null)
            {
                // Compound maps are checked half by half: source and destination of both the
                // outgoing and return maps, four checks that must all pass.
                if (BitwiseEnumUtility.IsSubset((int)newCompMap.OutgoingMap.SrcSchemaType, (int)oldCompMap.OutgoingMap.SrcSchemaType) &&
                    BitwiseEnumUtility.IsSubset((int)newCompMap.OutgoingMap.DestSchemaType, (int)oldCompMap.OutgoingMap.DestSchemaType) &&
                    BitwiseEnumUtility.IsSubset((int)newCompMap.ReturnMap.SrcSchemaType, (int)oldCompMap.ReturnMap.SrcSchemaType) &&
                    BitwiseEnumUtility.IsSubset((int)newCompMap.ReturnMap.DestSchemaType, (int)oldCompMap.ReturnMap.DestSchemaType))
                {
                    msg = null;
                    return true;
                }
                msg = "Map schemas are not compatible.";
            }
            else
            {
                // One compound map and one simple map are rejected without looking at schemas.
                msg = "Map types are not compatible.";
            }
            return false;
        }

        /// <summary>
        /// The replacement must resolve to an existing map.
        /// </summary>
        public override bool AllowMissingItems
        {
            get { return false; }
        }

        public override string ParentDescription
        {
            get { return "project"; }
        }

        public override string ItemDescription
        {
            get { return "map"; }
        }

        public override ReplaceType ItemType
        {
            get { return ReplaceType.Map; }
        }

        public override bool ValidateChildName
        {
            get { return true; }
        }
    }
}
