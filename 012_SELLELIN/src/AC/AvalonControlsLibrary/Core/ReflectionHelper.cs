using System;
namespace AC.AvalonControlsLibrary.Core
{
	/// <summary>
	/// Reflection helpers that look up a property on an instance and test whether a type implements
	/// a given interface.
	/// </summary>
	public static class ReflectionHelper
	{
		public static System.Reflection.PropertyInfo GetPropertyForObject(
		  Object obj,
		  string propertyName)
		{
			Type type = obj.GetType();
			return type.GetProperty(propertyName);
		}

		public static Boolean InterfacePresentInType(
		  Type checkType,
		  Type compareType)
		{
			// Use FilterInterface as a delegate which will be used
			// to compare each interface name with the name specified 
			// as the filter criteria
			System.Reflection.TypeFilter myDelegate = new System.Reflection.TypeFilter(InterfaceFilter);

			Type[] filterTypes;

			// Internal Filter which does Interface Name comparision
			filterTypes = checkType.FindInterfaces(
			  myDelegate,
			  compareType);

			// FindInterfaces returns an empty array when nothing matches, so this is true only
			// when checkType implements compareType.
			if (filterTypes != null && filterTypes.Length > 0)
				return true;
			return false;
		}

		private static Boolean InterfaceFilter(
		  Type typeObj,
		  Object criteriaObj)
		{
			// Interfaces are matched by their full type name string, so identically named
			// interfaces from different assemblies count as equal.
			if (typeObj.ToString() == criteriaObj.ToString())
				return true;
			else
				return false;
		}
	}
}
