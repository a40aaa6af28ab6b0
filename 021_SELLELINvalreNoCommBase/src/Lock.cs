/*
 * Identifies a lockable object by a type and a name. A lock is built from both values, from a
 * "type:name" string or from XML, and is written back as XML or as that same string. Equality and
 * hashing use only type and name, so locks can act as keys in hash-based collections. LockConflict
 * adds the owner holding the lock and writes its own XML element.
 */
using System;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
	/// <summary>
	/// Class that locks an object. Used to guarantee exclusive access by one client at a time to an object.
	/// </summary>
	public class Lock : IXMLExportable
	{
		private string name;
		public string Name
		{
			get
			{
				return name;
			}
		}

		private string type;
		public string Type
		{
			get
			{
				return type;
			}
		}

		public Lock(string type, string name)
		{
			this.type = type;
			this.name = name;
		}

		/// <summary>
		/// Parses the ToString form. "Config:a:b" yields the name "a", and a string without a colon
		/// throws IndexOutOfRangeException.
		/// </summary>
		public Lock(string s)
		{
			string[] parts = s.Split(new Char[] { ':' });
			type = parts[0];
			name = parts[1];
		}

		public Lock(IXmlElement elem)
		{
			type = elem.GetAttribute("Type");
			name = elem.GetAttribute("Name");

			// Only Name is enforced here; an empty Type is accepted.
			if (name.Length == 0)
				throw new ConfigException("Name is required");
		}

		public virtual IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement e = doc.CreateElement("Lock");
			e.SetAttribute("Type", type);
			e.SetAttribute("Name", name);
			return e;
		}

		public override string ToString()
		{
			return type + ':' + name;
		}

		public override bool Equals(object obj)
		{
			Lock cf = obj as Lock;
			if (cf == null)
				return false;
			return (type == cf.type && name == cf.name);
		}

		/// <summary>
		/// Summing both hashes keeps locks that compare equal at equal hash codes, as Equals
		/// requires.
		/// </summary>
		public override int GetHashCode()
		{
			return type.GetHashCode() + name.GetHashCode();
		}
	}	// Lock

	/// <summary>
	/// Equals and GetHashCode are inherited, so two conflicts that differ only in Owner compare
	/// equal.
	/// </summary>
	public class LockConflict : Lock
	{
		private string owner;
		public string Owner
		{
			get
			{
				return owner;
			}
		}

		public LockConflict(string type, string name, string owner)
			:base(type, name)
		{
			this.owner = owner;
		}

		public LockConflict(IXmlElement elem)
			: base(elem) 
		{
			this.owner = elem.GetAttribute("Owner");
			// Owner is required in XML, just as Name is in the base constructor.
			if (owner.Length == 0)
				throw new ConfigException("Owner is required");
		}


		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement e = doc.CreateElement("LockConflict");
			e.SetAttribute("Type", Type);
			e.SetAttribute("Name", Name);
			e.SetAttribute("Owner", owner);
			return e;
		}
	}
}
