/*
 * A map reference to a schema entry, whose new path is split so the parent is the first two path
 * segments and the entry's nested path is its name. Both constructors store the configuration
 * first, then set up the map data and the old parent and name from the map element; the second
 * constructor also sets ConnectedItems. Parent changes are never allowed. The parent check, item
 * lookup and item check go through SchemaEntryRefValidationService, and the item check also
 * requires the base class's check to pass.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public class SchemaEntryMapReferenceVM : MapReferenceViewModel
    {
        #region Public members

        public SchemaEntryMapReferenceVM(Config config, string itemPath, MapElement itemElem, string map, ConfigObject mapObj, bool itemIsInput)
        {
            m_config = config;
            SchemaEntryInit(itemPath, itemElem, map, mapObj, itemIsInput);
        }

        public SchemaEntryMapReferenceVM(Config config, string itemPath, MapElement itemElem, string map, ConfigObject mapObj, bool itemIsInput,
            IEnumerable<ConnectedItem> items)
        {
            m_config = config;
            SchemaEntryInit(itemPath, itemElem, map, mapObj, itemIsInput);
            ConnectedItems = items;
        }

        /// <summary>
        /// OldName is set first, because OldParentPath is itemPath with that name and its
        /// separating backslash cut off the end. For example, "\P\Orders\Header" with name "Header"
        /// gives "\P\Orders", so itemPath has to end in a backslash and the name.
        /// </summary>
        private void SchemaEntryInit(string itemPath, MapElement itemElem, string mapPath, ConfigObject mapObj, bool itemIsInput)
        {
            InitCommon(itemPath, itemElem, mapPath, mapObj, itemIsInput);
            OldName = itemElem.Name;
            OldParentPath = itemPath.Remove(itemPath.Length - (OldName.Length + 1));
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

        /// <summary>
        /// Both checks must pass. If the base check fails, the service isn't called and the base's
        /// type and message are kept.
        /// </summary>
        public override bool ValidateItem(object item, out DataType type, out string msg)
        {
            return base.ValidateItem(item, out type, out msg)
                && SchemaEntryRefValidationService.ValidateItem(item, OldType, ReferencedFromObject, Usage, out type, out msg);
        }

        public override string ParentDescription { get { return "schema"; } }
        public override string ItemDescription { get { return "schema entry"; } }

        public override ReplaceType ItemType
        {
            get { return ReplaceType.SchemaEntry; }
        }

        public override string OldMapName
        {
            get { return OldName; }
        }

        public override string NewMapName
        {
            get { return NewName; }
        }

        #endregion Public members

        /// <summary>
        /// Splits on backslashes and skips empty segments; the parent is a backslash followed by
        /// the first two segments, and the name is everything after them. For example,
        /// "\P\Orders\Header\Id" gives "\P\Orders" and "Header\Id", and a path with two or fewer
        /// segments gives an empty name.
        /// </summary>
        protected override void SplitPath(string path, out string first, out string second)
        {
            string[] parts = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            first = @"\" + string.Join(@"\", parts.Take(2).ToArray());
            second = string.Join(@"\", parts.Skip(2).ToArray());
        }

        #region Private members

        Config m_config;
        #endregion Private members
    }
}
