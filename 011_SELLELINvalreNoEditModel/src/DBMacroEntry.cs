/*
 * A pseudo-entry for database schemas that accepts only the name ROWCOUNT and returns the row
 * count of a document whose data is a SelectData result.
 */
using System;
using SELLELIN.valreNo.EditModel.Exceptions;

namespace SELLELIN.valreNo.EditModel
{
    class DBMacroEntry : SchemaEntry
    {
        private DataType type;

        public override DataType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Any other name throws here, so DBSchema.GetEntry fails for unknown names rather than
        /// returning null.
        /// </summary>
        public DBMacroEntry(string name)
            : base(name, DataType.INT32)
        {
            if(name != "ROWCOUNT")
            {
                throw new MappingException("Unknown macro: " + name);
            }
        }

        public override object GetData(BFDocument doc)
        {
            var selectData = (SelectData)doc.Data;

            return selectData.NumRows;
        }
    }
}
