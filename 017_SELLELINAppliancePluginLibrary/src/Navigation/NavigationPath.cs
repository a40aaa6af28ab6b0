/*
 * Splits a navigation path, by default on backslashes, into parts and reads only the first part.
 * An empty first part or "Home" makes the path absolute with Current "Home", and ".." marks a
 * relative up-level step. Next wraps the remaining parts in a new NavigationPath, so a path is
 * walked one segment at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.Tools;

namespace SELLELIN.AppliancePluginLibrary.Navigation
{
	public class NavigationPath
	{
		private string m_cur;
		private IEnumerable<string> m_parts;

		public NavigationPath(string path)
			: this(path, "\\") { }

		public NavigationPath(string path, string separator)
			: this(path.Split(new string[] { separator }, StringSplitOptions.None)) { }

		public NavigationPath(IEnumerable<string> parts)
		{
			m_parts = parts;
			
			// Only one trailing blank part is dropped. An input such as "" leaves no parts, and
			// First below then throws, so at least one part must remain.
			if (string.IsNullOrWhiteSpace(m_parts.Last()))
			{
				m_parts = m_parts.Take(m_parts.Count() - 1);
			}

			var first = m_parts.First();

			// For example, "Home\Users\" splits to Home, Users and a blank part. The blank part is
			// dropped, the path is absolute, and Next is a relative path whose Current is "Users"
			// and whose HasChildren is false.
			if (string.IsNullOrWhiteSpace(first) || first == "Home")
			{
				IsAbsolute = true;
				m_cur = "Home";
			}
			else
			{
				IsAbsolute = false;
				m_cur = m_parts.First();
				
				if (m_cur == "..")
				{
					UpLevel = true;
				}
			}
		}

		public bool HasChildren { get { return m_parts.MoreThan(1); } }
		public string Current { get { return m_cur; } }
		public NavigationPath Next { get { return HasChildren ? new NavigationPath(m_parts.Skip(1)) : null; } }
		public bool IsAbsolute { get; private set; }
		public bool IsRelative { get { return !IsAbsolute; } }
		public bool UpLevel { get; private set; }

		public override string ToString()
		{
			var combined = string.Join("\\", m_parts);

			if (IsAbsolute)
			{
				return "\\" + combined;
			}
			else
			{
				return combined;
			}
		}
	}
}
