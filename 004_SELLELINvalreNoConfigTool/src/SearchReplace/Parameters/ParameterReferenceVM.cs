/*
 * Supplies the search-and-replace references for procedure/function parameters.
 * ParameterReferenceVM covers a parameter used by a map, and ParameterMapReferenceVM covers an
 * unlinked parameter mapping. Neither allows the parent to change. Both send their parent and item
 * checks to the stateless ParameterRefValidationService, which resolves paths against the Config
 * given at construction through ResolveUIPrototype. GetItem resolves the new path, and
 * ValidateItem accepts that result only if it is a UISchema with Data; the new data type is then
 * taken from that entry.
 */
using System;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace.Parameters
{
    public class ParameterReferenceVM : ReferenceViewModel
    {
        private Config m_config;
        /// <summary>
        /// Index of the mapped element, kept so that RelatedObject can return it after
        /// construction.
        /// </summary>
        private object m_index;
        /// <summary>
        /// Passes the element's type, validity and invalid reason to the base and fixes the
        /// reference type to Map. The config is kept for later path lookups.
        /// </summary>
        public ParameterReferenceVM(Config config, string itemPath, MapElement itemElem, string map, ConfigObject mapObj,
              string usageStr, ReferenceUsage usage)
            : base(itemPath, itemElem.Type, itemElem.IsValid, itemElem.ReasonInvalid, map, mapObj, ReferenceType.Map, usageStr, usage)
        {
            m_config = config;
            m_index = itemElem.Index;
        }

        public override bool CanChangeParent
        {
            get { return false; }
        }
        /// <summary>
        /// Succeeds only when NewParentPath resolves to a prototype in the stored config.
        /// </summary>
        public override bool ValidateParent(out string msg)
        {
            return ParameterRefValidationService.ValidateParent(m_config, NewParentPath, out msg);
        }
        public override object GetItem()
        {
            return ParameterRefValidationService.GetItem(m_config, NewPath);
        }
        /// <summary>
        /// The service sets both type and message. On failure the type falls back to OldType.
        /// </summary>
        public override bool ValidateItem(object item, out DataType type, out string msg)
        {
            return ParameterRefValidationService.ValidateItem(item, OldType, ReferencedFromObject, Usage, out type, out msg);
        }

        public override string ParentDescription
        {
            get { return "procedure/function"; }
        }
        public override string ItemDescription
        {
            get { return "parameter"; }
        }
        public override ReplaceType ItemType
        {
            get { return ReplaceType.Parameter; }
        }

        /// <summary>
        /// Returns the element index captured at construction, not a resolved object.
        /// </summary>
        public override object RelatedObject
        {
            get
            {
                return m_index;
            }
        }
        public override bool ValidateChildName
        {
            get { return false; }
        }
    }
    /// <summary>
    /// Both constructors pass true to the base. They then set Usage to UnlinkedParam after the base
    /// constructor has run, so this value replaces any usage the base assigned.
    /// </summary>
    public class ParameterMapReferenceVM : MapReferenceViewModel
    {
        private Config m_config;
        public ParameterMapReferenceVM(Config config, string itemPath, MapElement itemElem, string map, ConfigObject mapObj)
            : base (itemPath, itemElem, map, mapObj, true)
        {
            m_config = config;
            Usage = ReferenceUsage.UnlinkedParam;
        }

        /// <summary>
        /// Same as the first constructor, but also hands the connected items to the base.
        /// </summary>
        public ParameterMapReferenceVM(Config config, string itemPath, MapElement itemElem, string map, ConfigObject mapObj, IEnumerable<ConnectedItem> connectedItems)
            : base(itemPath, itemElem, map, mapObj, true, connectedItems)
        {
            m_config = config;
            Usage = ReferenceUsage.UnlinkedParam;
        }

        public override bool CanChangeParent
        {
            get { return false; }
        }
        public override bool ValidateParent(out string msg)
        {
            return ParameterRefValidationService.ValidateParent(m_config, NewParentPath, out msg);
        }
        public override object GetItem()
        {
            return ParameterRefValidationService.GetItem(m_config, NewPath);
        }
        /// <summary>
        /// Runs the base check first. If it fails, &amp;&amp; short-circuits and the base's type
        /// and message are kept. Otherwise the service's check decides the result and overwrites
        /// both.
        /// </summary>
        public override bool ValidateItem(object item, out DataType type, out string msg)
        {
            return base.ValidateItem(item, out type, out msg) 
                && ParameterRefValidationService.ValidateItem(item, OldType, ReferencedFromObject, Usage, out type, out msg);
        }

        public override string ParentDescription
        {
            get { return "procedure/function"; }
        }
        public override string ItemDescription
        {
            get { return "parameter"; }
        }
        public override ReplaceType ItemType
        {
            get { return ReplaceType.Parameter; }
        }
        /// <summary>
        /// Both map names mirror the item's OldName and NewName instead of holding values of their
        /// own.
        /// </summary>
        public override string OldMapName
        {
            get { return OldName; }
        }
        public override string NewMapName
        {
            get { return NewName; }
        }
        public override bool ValidateChildName
        {
            get { return false; }
        }
    }
    /// <summary>
    /// Stateless checks shared by both parameter view models. They read only the config and the
    /// arguments they are given.
    /// </summary>
    public static class ParameterRefValidationService
    {
        public static bool ValidateParent(Config config, string path, out string msg)
        {
            // A null prototype is the only failure case. The message is set for display, and msg
            // is null on success.
            if (config.ResolveUIPrototype(path) == null)
            {
                msg = "No such procedure/function exists.";
                return false;
            }
            msg = null;
            return true;
        }
        public static object GetItem(Config config, string path)
        {
            return config.ResolveUIPrototype(path);
        }
        /// <summary>
        /// Only a UISchema whose Data is set passes, and its entry's Type becomes the new type. A
        /// null item, any non-UISchema object, or a schema with null Data keeps oldType and fails.
        /// </summary>
        public static bool ValidateItem(object item, DataType oldType, object referencedObj, ReferenceUsage usage, out DataType type, out string msg)
        {
            if (item is UISchema sch && sch.Data != null)
            {
                var entry = sch.Data;
                type = entry.Type;
                msg = null;
                return true;
            }
            type = oldType;
            msg = "No such parameter exists.";
            return false;
        }
    }
}
