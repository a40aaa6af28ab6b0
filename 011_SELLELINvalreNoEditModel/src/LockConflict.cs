using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.EditModel {
	/// <summary>
	/// An object representing a locking conflict. The conflict consists of
	/// a Lock and a string describing the owner.
	/// </summary>
	public class LockConflict : Lock
	{
		#region Protected members
		string owner;
		#endregion

		public string Owner { get { return owner; } }

		#region Constructors and persistency support
		public LockConflict(LockType type, string name, string owner) : base(type, name)
		{
			this.owner = owner;
		}
		/// <summary>
		/// The base class reads Type and Name; only Owner is checked here, and it must not be
		/// empty.
		/// </summary>
		public LockConflict(XmlElement elem) : base(elem)
		{
			owner = elem.GetAttribute("Owner");
			if (owner.Length == 0)
				throw new ConfigException("Owner is required");
		}
		/// <summary>
		/// This writes the same Type, Name and Owner attributes that the XmlElement constructor
		/// reads, using the element name LockConflict.
		/// </summary>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = doc.CreateElement("LockConflict");
			elem.SetAttribute("Type", Type.ToString());
			elem.SetAttribute("Name", Name);
			elem.SetAttribute("Owner",owner);
			return elem;
		}
		#endregion
	}
}
