using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Exceptions;
using System.IO.Compression;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// A format for specifying DB schemas.
	/// </summary>
	public abstract class Schema : ConfigObject, IVisitable
    {
		#region Public Members
		/// <summary>
		/// Indicates whether or not the doc should be zipped (use GZip).
		/// </summary>
		public bool ZipDocument;
        #endregion  Public Members

        #region Public Properties

        /// <summary>
		/// The SchemaType (usually User or Device).
		/// </summary>
		public abstract SchemaType SchemaType {get;}

		/// <summary>
		/// Entries are looked up by name through TryGetValue, so names are expected to be unique
		/// within a schema.
		/// </summary>
		private ObsConfigObjCollection<SchemaEntry> entries = new ObsConfigObjCollection<SchemaEntry>();
		/// <summary>
		/// The schema entries in the schema.
		/// </summary>
		public ObsConfigObjCollection<SchemaEntry> Entries
		{
			get { return entries; }
		}

        /// <summary>
        /// Macro schema entries.
        /// </summary>
        public ObsConfigObjCollection<Schemas.MacroEntry> MacroEntries = new ObsConfigObjCollection<Schemas.MacroEntry>();
		#endregion Public Properties

		#region ctors
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">the name</param>
		public Schema(string name) : base(name)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="factory">the object factory</param>
		/// <param name="elem">the xml element containing the serialized contents</param>
		public Schema(IConfigObjectFactory factory, XmlElement elem) : base(elem)
		{
			// A missing or empty ZipDocument attribute leaves the default of false; any other text
			// must parse as a boolean or loading throws.
			string zipped = elem.GetAttribute("ZipDocument");
			if (!string.IsNullOrEmpty(zipped))
			{
				ZipDocument = bool.Parse(zipped);
			}
			// Only direct SchemaEntry children are read; each is created by the factory from its
			// own Type attribute.
			foreach (XmlElement shemaEntry in elem.SelectNodes("SchemaEntry"))
			{
				this.Entries.Add(factory.CreateSchemaEntry(shemaEntry));
			}
            foreach (XmlElement shemaEntry in elem.SelectNodes("MacroEntry"))
            {
                this.MacroEntries.Add(new Schemas.MacroEntry(factory, shemaEntry));
            }
        }
		#endregion ctors

		#region Serialization

		/// <summary>
		/// Exports the class to XML in a format suitable for serialization.
		/// </summary>
		/// <param name="doc">the document to use for creating the new element</param>
		/// <returns>the exported schema entry</returns>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export("Schema", doc);

			// The attribute is written only when true, which the loader reads back as false when
			// it is absent.
			if (ZipDocument)
			{
				elem.SetAttribute("ZipDocument", ZipDocument.ToString());
			}

			foreach (SchemaEntry schemaEntry in this.Entries)
			{
				elem.AppendChild(schemaEntry.Export(doc));
			}
            foreach (Schemas.MacroEntry macroSchemaEntry in this.MacroEntries)
            {
                elem.AppendChild(macroSchemaEntry.Export(doc));
            }
			return elem;
		}

		#endregion Serialization

		#region Public/Protected Methods

        /// <summary>
        /// Copy the common settings
        /// </summary>
        /// <param name="s">the schema to copy the settings from</param>
        public void CopySettings(Schema s)
        {
            this.Name = s.Name;
            this.ZipDocument = s.ZipDocument;
            // New collections are created so this schema never shares entry objects with the
            // source; each entry is cloned.
            entries = new ObsConfigObjCollection<SchemaEntry>();
            foreach (SchemaEntry entry in s.Entries)
            {
                // A clone that is not a SchemaEntry becomes null through the as cast and is added
                // as null.
                entries.Add(entry.Clone() as SchemaEntry);                
            }
            MacroEntries = new ObsConfigObjCollection<Schemas.MacroEntry>();
            foreach (Schemas.MacroEntry entry in s.MacroEntries)
            {
                MacroEntries.Add(entry.Clone() as Schemas.MacroEntry);
            }
        }

		/// <summary>
		/// Gets an entry by name.
		/// </summary>
		/// <param name="name">the name of the entry to get</param>
		/// <returns>the schema entry if it exists, null otherwise</returns>
		public virtual SchemaEntry GetEntry(string name)
		{			
			SchemaEntry entry;
            // Regular entries take priority over macro entries with the same name.
            if (entries.TryGetValue(name, out entry))
            {
                return entry;
            }
            Schemas.MacroEntry macroEntry;
            // When neither collection holds the name, the result is null.
            MacroEntries.TryGetValue(name, out macroEntry);
            return macroEntry;
		}

		/// <summary>
		/// Captures the output of mapping between data sources.
		/// </summary>
		/// <param name="inputSchema">The schema of the input doc (use this to get the input type and value)</param>
		/// <param name="doc">the BFDoc data to transform</param>
		/// <param name="map">the mapping to use</param>
		/// <param name="errors">list of mapping errors</param>
		/// <returns>The resulting output doc</returns>
		/// <param name="mappingContext">Stores state information across maps and between src and dest</param>
		public abstract BFDocument GetDocument(Schema inputSchema, BFDocument doc,
                                            Map map,
                                            Dictionary<string, object> mappingContext, out List<string> errors);

		/// <summary>
		/// Resolve a path to a device or other data DataSource.
		/// </summary>
		/// <param name="config">the config where similar data should exist</param>
		public virtual void ResolveReferences(Config config)
		{
			// Validity is reset before checking, so an earlier invalid state does not persist once
			// all entries resolve.
			this.IsValid = true;
			ReasonInvalid = null;
			foreach (SchemaEntry entry in entries)
			{
				entry.ResolveReferences(config);
				// The schema stays invalid once any entry fails, but every entry is still
				// resolved.
				this.IsValid &= entry.IsValid;
				if (!this.IsValid && ReasonInvalid == null)
				{
					// Only the first failing entry's reason is kept.
					ReasonInvalid = "Entry " + entry.Name + " is invalid: " + entry.ReasonInvalid;
				}
			}
		}

		/// <summary>
		/// Changes the device name on all entries using the device. 
		/// </summary>
		/// <param name="oldDevName">The old device name.</param>
		/// <param name="newDevName">The new device name.</param>
		/// <returns>True, if one or more changes are made.</returns>
		public bool ChangeDeviceName(string oldDevName, string newDevName)
		{
			string newName;			
			bool changed = false;
			foreach (SchemaEntry schemaEntry in this.Entries)
			{
				// Only the entry names are rewritten; data types and macro entries are left
				// unchanged.
				if (Util.ChangePathDeviceName(oldDevName, newDevName, schemaEntry.Name, out newName))
				{
					schemaEntry.Name = newName;
					changed = true;					
				}
			}
			return changed;
		}
		#endregion Public/Protected Methods

		#region Visitor API

		/// <summary>
		/// Accepts a visitor so visitor can process device, ConfigObject, etc.
		/// </summary>
		/// <param name="visitor">the visitor processing the class(es)</param>
		public void accept(Visitor visitor)
		{
			visitor.visit(this);
		}

		#endregion Visitor API
	}
}
