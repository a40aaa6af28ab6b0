/*
 * Plain settable tool category. Tools are added through the observable ToolCollection and read
 * through Tools, which is the same collection typed as an enumerable.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SELLELIN.AppliancePluginLibrary.Navigation;
using System.Windows;
using System.ComponentModel;

namespace SELLELIN.AppliancePluginLibrary.Toolbox
{
	public partial class GenericToolCategory : IToolCategory, IDisplayItem
	{
		private ObservableCollection<IReportingActionItem> m_tools;

		public GenericToolCategory()
		{
			m_tools = new ObservableCollection<IReportingActionItem>();
		}

		public ObservableCollection<IReportingActionItem> ToolCollection { get { return m_tools; } }
		public IEnumerable<IReportingActionItem> Tools { get { return m_tools; } }

		public string Name { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// The icon flags are derived, not stored. For example, with SmallIcon set and LargeIcon
		/// null, HasSmallIcon and HasIcon are true and HasLargeIcon is false.
		/// </summary>
		public bool HasIcon { get { return HasSmallIcon || HasLargeIcon; } }
		public bool HasSmallIcon { get { return SmallIcon != null; } }
		public object SmallIcon { get; set; }
		public bool HasLargeIcon { get { return LargeIcon != null; } }
		public object LargeIcon { get; set; }
	}
}
