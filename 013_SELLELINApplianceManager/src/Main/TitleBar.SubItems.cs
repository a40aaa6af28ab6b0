using SELLELIN.AppliancePluginLibrary.Navigation;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SELLELIN.ApplianceManager.Main {
	public partial class TitleBar {
		/// <summary>
		/// One menu item per command; the groups are parted by a separator.
		/// </summary>
		List<Control> BuildSubItems(IEnumerable<IEnumerable<IActionSetItem>> groups) {
			var items = new List<Control>();
			if( groups == null )
				return items;
			foreach( var group in groups.Where(g => g != null && g.Any()) ) {
				if( items.Any() )
					items.Add(new Separator());
				items.AddRange(group.Select(cmd => BuildMenuItem(cmd)));
			}
			return items;
		}
	}
}
