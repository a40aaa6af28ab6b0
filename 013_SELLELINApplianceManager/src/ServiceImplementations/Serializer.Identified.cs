using SELLELIN.AppliancePluginLibrary;
using SELLELIN.Tools;

namespace SELLELIN.ApplianceManager.ServiceImplementations
{
    public partial class Serializer
    {
        /// <summary>
        /// Replaces the records of this type and identifier in the category with this one.
        /// </summary>
        public void Save<DataType>(string category, string identifier, DataType data) where DataType : IXMLConvertable, new()
        {
            SaveAll<DataType>(category, identifier, data);
        }

        /// <summary>
        /// Adds one record next to those already stored for this type and identifier.
        /// </summary>
        public void SaveAnother<DataType>(string category, string identifier, DataType data) where DataType : IXMLConvertable, new()
        {
            lock (m_lock)
            {
                m_records.AddItem(category, new SavedRecord(GetTypeName(typeof(DataType)), identifier, data.Export(m_doc)));
                QueueSave();
            }
        }
    }
}
