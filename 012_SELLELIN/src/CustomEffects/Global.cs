/*
 * Builds pack URIs for resource files compiled into this assembly, using its short name, which is
 * computed once and then cached.
 */
using System;

namespace SELLELIN.CustomEffects
{
	static class Global
	{
		static string assemblyShortName;
		static string AssemblyShortName
		{
			get
			{
				if (assemblyShortName == null)
				{
					assemblyShortName = typeof(Global).Assembly.ToString().Split(',')[0];
				}

				return assemblyShortName;
			}
		}

		public static Uri MakePackUri(string relativeFile)
		{
			string uriString = "pack://application:,,,/" + AssemblyShortName + ";component/" + relativeFile;
			return new Uri(uriString);
		}
	}
}
