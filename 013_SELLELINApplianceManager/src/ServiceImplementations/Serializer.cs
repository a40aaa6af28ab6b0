/*
 * Keeps settings in memory as records grouped by category and stores them in one XML file made of
 * Settings, Category and Record elements. Load parses the file into m_records. The typed SaveAll,
 * ClearRecords, Load and LoadAll calls add, remove or look up records by category, full type name
 * and identifier under m_lock. Every change marks the store dirty and rewrites the whole file, and
 * SavedRecord carries one entry between memory and file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Logging;
using System.IO;
using SELLELIN.Tools;
using System.Xml;
using SELLELIN.AppliancePluginLibrary.Exceptions;

namespace SELLELIN.ApplianceManager.ServiceImplementations
{
    /// <summary>
    /// One stored entry: full type name, optional identifier and exported data element. A null
    /// identifier is written as a missing Identifier attribute and is read back as null, so Export
    /// and Import round-trip.
    /// </summary>
    internal class SavedRecord : IXMLConvertable
    {
        public string TypeName { get; private set; }
        public bool HasIdentifier { get { return Identifier != null; } }
        public string Identifier { get; private set; }
        public IXmlElement Data { get; private set; }

        public SavedRecord()
        {   // Must have a default ctor for deserialization.
        }

        public SavedRecord(string type, IXmlElement data)
        {
            TypeName = type;
            Identifier = null;
            Data = data;
        }

        public SavedRecord(string type, string identifier, IXmlElement data)
        {
            TypeName = type;
            Identifier = identifier;
            Data = data;
        }

        #region IXMLConvertable Members

        public void Import(IXmlElement elem)
        {
            TypeName = elem.GetAttribute("Type");

            if (elem.HasAttribute("Identifier"))
            {
                Identifier = elem.GetAttribute("Identifier");
            }
            else
            {
                Identifier = null;
            }

            // Data is the record's first child only when that node is an element; otherwise Data
            // becomes null.
            Data = elem.FirstChild as IXmlElement;
        }

        #endregion

        #region IXMLExportable Members

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement rootRecord = doc.CreateElement("Record");
            rootRecord.SetAttribute("Type", TypeName);

            if (HasIdentifier)
            {
                rootRecord.SetAttribute("Identifier", Identifier);
            }

            rootRecord.AppendChild(Data);

            return rootRecord;
        }

        #endregion
    }

    public partial class Serializer : ISerializer
    {
        IXmlDocument m_doc = new XmlDocumentImpl();

        /// <summary>
        /// In-memory store keyed by category name, where each category holds a list of records of
        /// any type. The typed calls filter this list by type name and identifier.
        /// </summary>
        ListDictionary<string, SavedRecord> m_records = new ListDictionary<string, SavedRecord>();

        string m_path;
        /// <summary>
        /// Guards m_records and m_doc. Save is also called while this lock is held, which works
        /// because C# locks are re-entrant on the same thread.
        /// </summary>
        object m_lock = new object();

        public TimeSpan SaveDelay { get; set; }  // Default is 3 minutes.

        public Serializer(string path)
        {
            m_path = path;

            SaveDelay = TimeSpan.FromMinutes(3);
        }

        public void Load()
        {
            lock (m_lock)
            {
                try
                {
                    // OpenOrCreate creates a missing file instead of raising
                    // FileNotFoundException.
                    using (FileStream fs = new FileStream(m_path, FileMode.OpenOrCreate, FileAccess.Read))
                        m_doc.Load(fs);

                    // Each element child named Category under the root goes to AddCategory, and
                    // non-element nodes are skipped.
                    m_doc.DocumentElement.SelectNodes("Category").Select(child => new { child, elem = child as IXmlElement }).Where(a => a.elem != null).Select(a => a.elem).
                        ForEach(c => AddCategory(c));
                    
                }
                catch (XmlException)
                {
                    // When parsing raises XmlException, an empty document takes the old one's
                    // place, so the next Save builds the Settings root from scratch.
                    m_doc = new XmlDocumentImpl();
                }
            }
        }

        private void AddCategory(IXmlElement elem)
        {
            string categoryName = elem.GetAttribute("Name");

            // Each Record element becomes a SavedRecord imported from it and is added under the
            // category name in file order. A category with no records adds nothing.
            var records = elem.SelectNodes("Record").Select(child => new { child, childElem = child as IXmlElement }).Where(a => a.childElem != null).
                Select(a => new {Record = new SavedRecord(), Data = a.childElem});
            
            records.ForEach(r =>
                {
                    r.Record.Import(r.Data);
                    m_records.AddItem(categoryName, r.Record);
                });
        }

        public void Save()
        {
            lock (m_lock)
            {
                if (!IsDirty) return;

                // Rebuilds the whole file each time. A new Settings element replaces the
                // document's first child, or becomes the first child of an empty document, and is
                // filled from m_records.
                IXmlElement settings = m_doc.CreateElement("Settings");

                if (m_doc.FirstChild == null)
                {
                    m_doc.AppendChild(settings);
                }
                else
                {
                    m_doc.ReplaceChild(settings, m_doc.FirstChild);
                }

                // Builds the layout Settings > Category Name=key > Record Type Identifier >
                // exported data, which Load and AddCategory read back.
                foreach (var kvp in m_records)
                {
                    IXmlElement elemCategory = m_doc.CreateElement("Category");
                    elemCategory.SetAttribute("Name", kvp.Key);

                    foreach (var record in kvp.Value)
                    {
                        IXmlElement rootRecord = record.Export(m_doc);

                        elemCategory.AppendChild(rootRecord);
                    }

                    settings.AppendChild(elemCategory);
                }

                m_doc.Save(m_path);

                // Cleared only after the write succeeds. If m_doc.Save throws, the store stays
                // dirty and the next change writes again.
                IsDirty = false;
            }
        }

        #region ISerializer Members

        public void Save<DataType>(string category, DataType data) where DataType : IXMLConvertable, new()
        {
            // Passes a null identifier, so the data is stored as a record without an Identifier
            // attribute.
            Save<DataType>(category, null, data);
        }

        public void SaveAnother<DataType>(string category, DataType data) where DataType : IXMLConvertable, new()
        {
            SaveAnother<DataType>(category, null, data);
        }

        #region ISerializer Members

        public void SaveAll<DataType>(string category, params DataType[] data) where DataType : IXMLConvertable, new()
        {
            SaveAll<DataType>(category, null, data);
        }
        
        public void SaveAll<DataType>(string category, IEnumerable<DataType> data) where DataType : IXMLConvertable, new()
        {
            SaveAll<DataType>(category, null, data);
        }

        public void SaveAll<DataType>(string category, string identifier, params DataType[] data) where DataType : IXMLConvertable, new()
        {
            SaveAll<DataType>(category, identifier, (IEnumerable<DataType>)data);
        }

        /// <summary>
        /// Within the category, swaps every record of this type with the same identifier for the
        /// given items and leaves other types and identifiers alone. For example, SaveAll("Main",
        /// "x", a, b) drops earlier records of that type with identifier "x" and stores two new
        /// ones.
        /// </summary>
        public void SaveAll<DataType>(string category, string identifier, IEnumerable<DataType> data) where DataType : IXMLConvertable, new()
        {
            string typeName = GetTypeName(typeof(DataType));

            lock (m_lock)
            {
                ClearRecords(category, typeName, identifier);

                // The projection is lazy and runs when ForEach walks it, so each item is exported
                // against m_doc while the lock is still held.
                var records = data.Select(delegate(DataType r)
                {
                    IXmlElement elem = r.Export(m_doc);
                    return new SavedRecord(typeName, identifier, elem);
                });

                records.ForEach(r => m_records.AddItem(category, r));

                QueueSave();
            }
        }

        #endregion

        #endregion

        #region ISerializer Members

        public void ClearRecords<DataType>(string category)
        {
            ClearRecords<DataType>(category, null);
        }

        #region ISerializer Members

        public void ClearRecords<DataType>(string category, string identifier)
        {
            string type = GetTypeName(typeof(DataType));
            lock (m_lock)
            {
                ClearRecords(category, type, identifier);
                QueueSave();
            }
        }

        #region ISerializer Members

        private void ClearRecords(string category, string type, string identifier)
        {
            IList<SavedRecord> records;
            if (m_records.TryGetValue(category, out records))
            {
                // Identifiers are compared with ==, so a null identifier matches only records
                // stored without one. ToArray takes a snapshot, so removals do not run over the
                // live filtered sequence.
                var itemsToRemove = records.Where(record => record.TypeName == type && record.Identifier == identifier).ToArray();
                itemsToRemove.ForEach(r => m_records.RemoveItem(category, r));
            }
        }

        #endregion

        #endregion

        #endregion

        #region ISerializer Members

        /// <summary>
        /// Turns the NoSuchRecordException from Load into false with a default value; any other
        /// exception still propagates.
        /// </summary>
        public bool TryLoad<DataType>(string category, out DataType data, string identifier = null) where DataType : IXMLConvertable, new()
        {
            try
            {
                data = Load<DataType>(category, identifier);
                return true;
            }
            catch (NoSuchRecordException)
            {
                data = default(DataType);
                return false;
            }
        }

        public DataType Load<DataType>(string category, string identifier = null) where DataType : IXMLConvertable, new()
        {
            // Use reflection to construct the appropriate type.
            string typeName = GetTypeName(typeof(DataType));

            lock (m_lock)
            {
                IList<SavedRecord> records;
                if (m_records.TryGetValue(category, out records))
                {
                    // When several records match, only the first in stored order is imported.
                    var pertinentRecords = records.Where(record => record.TypeName == typeName && record.Identifier == identifier);

                    if (pertinentRecords.Any())
                    {
                        DataType data = new DataType();
                        data.Import(pertinentRecords.First().Data);
                        return data;
                    }
                }
            }
        
            // Reached when the category is missing or holds no record with this type and
            // identifier. The message says whether an identifier was asked for.
            if (identifier != null)
                throw new NoSuchRecordException(string.Format("No records exist for type {0} with identifier {1}", typeName, identifier));
            else
                throw new NoSuchRecordException(string.Format("No records exist for type {0} without any identifier", typeName));
        }

        public IEnumerable<DataType> LoadAll<DataType>(string category, string identifier = null) where DataType : IXMLConvertable, new()
        {
            lock (m_lock)
            {
                IList<SavedRecord> records;
                if (m_records.TryGetValue(category, out records))
                {
                    string typeName = GetTypeName(typeof(DataType));

                    var pertinentRecords = records.Where(record => record.TypeName == typeName && record.Identifier == identifier);

                    // ToArray creates and imports the objects inside the lock, so the returned
                    // Select only hands out objects that are already filled. A category with no
                    // matching records also yields an empty sequence.
                    var pairs = pertinentRecords.Select(record => new {Data = new DataType(), RecordData = record.Data}).ToArray();

                    pairs.ForEach(r => r.Data.Import(r.RecordData));

                    return pairs.Select(r => r.Data);
                }
                else
                {
                    // We didn't find any records for the requested type. That's ok, we'll return an empty IEnumerable.
                    // NOTE: For Load<>() above, not finding any records of the type we're looking for is NOT okay. See the implementation above.
                    return Enumerable.Empty<DataType>();
                }
            }
        }

        #endregion

        /// <summary>
        /// Marks the store dirty and writes the file at once, so Save's dirty check passes on this
        /// path.
        /// </summary>
        private void QueueSave()
        {
            IsDirty = true;
            this.Save();
        }


        public bool IsDirty { get; private set; }

        /// <summary>
        /// Records are keyed by the namespace-qualified type name without the assembly, so renaming
        /// or moving a type leaves its saved records unmatched.
        /// </summary>
        private string GetTypeName(Type type)
        {
            return type.FullName;
        }
    }
}
