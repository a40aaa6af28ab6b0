/*
 * Copies a map element's name, data type, validity, invalid reason and value type into a
 * standalone object that a map reference can list as a connected item. Output is the inverse of
 * the element's Input flag. Create is a shorthand for the loading constructor, and Host stays
 * unset until a caller assigns it.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using System;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public class ConnectedItem
    {
        public string Name { get; set; }
        public DataType Type { get; set; }
        public bool IsValid { get; set; }
        public string ReasonInvalid { get; set; }
        public ItemValueType ValueType { get; set; }
        public bool Output { get; set; }
        public MapReferenceViewModel Host { get; set; }

        public ConnectedItem()
        {
        }

        public ConnectedItem(MapElement elem)
        {
            Load(elem);
        }

        public void Load(MapElement elem)
        {
            Name = elem.Name;
            Type = elem.Type;
            IsValid = elem.IsValid;
            ReasonInvalid = elem.ReasonInvalid;
            ValueType = elem.ValueType;
            Output = !elem.Input;
        }

        public static ConnectedItem Create(MapElement elem)
        {
            return new ConnectedItem(elem);
        }
    }
}
