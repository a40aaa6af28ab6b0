using System;

namespace SELLELIN.valreNo.ConfigTool.AdapterArchitecture
{
	/// <summary>
	/// A named string value read from (and written back to) an attribute of an adapter value's
	/// validation rule.
	/// </summary>
	public class ObjectProperty
	{
		public ObjectProperty(string propertyName, string propertyValue)
		{
			PropertyName = propertyName;
			PropertyValue = propertyValue;
		}

		public string PropertyName { get; private set; }

		public string PropertyValue { get; private set; }
	}
}
