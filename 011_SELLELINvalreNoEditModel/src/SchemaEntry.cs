using System;
using System.Xml;
using System.Data;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// An entry in a schema representing an independent column in some relation.
	/// </summary>
	public abstract class SchemaEntry : ConfigObject
	{
        #region Properties

        /// <summary>
        /// The ParameterDirection of this entry.
        /// </summary>
        public ParameterDirection Direction { get; set; }

        /// <summary>
        /// Indicates whether or not this was automatically generated.
        /// </summary>
        public bool AutomaticEntry { get; set; }

		/// <summary>
		/// The datatype of the schema entry
		/// </summary>
		public abstract DataType Type
		{
			set;
			get;
        }
        #endregion Properties

        #region ctors
        /// <summary>
        /// Constructor.
        /// </summary>
        public SchemaEntry() : base()
        {
            // InputOutput is the default direction for entries that never set one.
            Direction = ParameterDirection.InputOutput;
        }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">the name</param>
		/// <param name="type">the data type</param>
		public SchemaEntry(string name, DataType type) : base(name)
		{
            this.Direction = ParameterDirection.InputOutput;
            Type = type;
		}

		/// <summary>
		/// Constructor for when the xml is already unpacked and passed in.
		/// </summary>
		/// <param name="elem">the element (usually from a factory) containing serialized data</param>
		public SchemaEntry(XmlElement elem)
			: base(elem) 
		{
            if (elem.HasAttribute("Direction"))
            {
                // The attribute holds a ParameterDirection member name; an unknown name makes
                // Enum.Parse throw.
                this.Direction = (ParameterDirection)Enum.Parse(typeof(ParameterDirection), elem.GetAttribute("Direction"));
            }
            else
            {
                // Entries saved without a Direction attribute load as InputOutput, the same
                // default as the other constructors.
                this.Direction = ParameterDirection.InputOutput;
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
			XmlElement elem = base.Export("SchemaEntry", doc);
            elem.SetAttribute("Direction", this.Direction.ToString());
			return elem;
		}
		#endregion Serialization

		#region Public/Protected Methods
		/// <summary>
		/// Resolves any references in the DataType. Used for an initial resolution
		/// from DataType to ConfigObject based on devices in that config. This is a write method
		/// so it should not be thread-safe for read (config should not be in use)
		/// </summary>
		/// <param name="config">the config to look for the ref'ed data</param>
		/// <returns>true if all references are resolved and valid</returns>
		public virtual bool ResolveReferences(Config config)
		{
			string reason;
			// Type must be set before this call; a null Type throws here.
			IsValid = this.Type.ResolveReferences(config, null, out reason);
			ReasonInvalid = reason;
			return IsValid;
		}

		/// <summary>
		/// Gets the value for this SchemaEntry inside the doc.
		/// </summary>
		/// <param name="doc">the document to get the data from</param>
		/// <returns>the value for this SchemaEntry inside the doc</returns>
		public virtual object GetData(BFDocument doc)
		{
            // Subclasses that can read values from a document must override this; the base always
            // throws.
            throw new NotSupportedException();
		}

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>a copy of this entry with a cloned data type</returns>
        public override object Clone()
        {
            // The type is cloned so edits to the copy's data type do not affect the original.
            SchemaEntry target = (base.Clone() as SchemaEntry);
            target.Type = target.Type.Clone() as DataType;
            return target;
        }
		#endregion Public/Protected Methods
	}
}
