/*
 * A reference from a map to a schema entry, always of reference type Map, with its old type and
 * validity taken from the map element. The parent check, item lookup and item check go to
 * SchemaEntryRefValidationService, and any parent change is illegal. The path is split with the
 * base class's default SplitPath, and the element's Index is kept and exposed through
 * RelatedObject.
 */
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public class SchemaEntryReferenceVM : ReferenceViewModel
    {
        #region Public members

        /// <summary>
        /// Passes the element's type, validity and reason straight to the base, so OldType and
        /// IsOldValid reflect the element as found.
        /// </summary>
        public SchemaEntryReferenceVM(Config config, string itemPath, MapElement itemElem, string map, ConfigObject mapObj,
            string usageStr, ReferenceUsage usage)
            : base(itemPath, itemElem.Type, itemElem.IsValid, itemElem.ReasonInvalid, map, mapObj, ReferenceType.Map, usageStr, usage)
        {
            m_config = config;
            m_index = itemElem.Index;
        }

        public override bool CanChangeParent
        {
            get
            {
                return false;   // order shouldn't change
            }
        }

        public override bool ValidateParent(out string msg)
        {
            return SchemaEntryRefValidationService.ValidateParent(m_config, NewParentPath, out msg);
        }

        public override object GetItem()
        {
            return SchemaEntryRefValidationService.GetItem(m_config, NewPath);
        }

        public override bool ValidateItem(object item, out DataType type, out string msg)
        {
            return SchemaEntryRefValidationService.ValidateItem(item, OldType, ReferencedFromObject, Usage, out type, out msg);
        }

        public override string ParentDescription { get { return "schema"; } }
        public override string ItemDescription { get { return "schema entry"; } }

        public override ReplaceType ItemType
        {
            get { return ReplaceType.SchemaEntry; }
        }
        #endregion Public members

        public override object RelatedObject
        {
            get { return m_index; }
        }

        #region Private members

        Config m_config;
        object m_index;
        #endregion Private members
    }
}
