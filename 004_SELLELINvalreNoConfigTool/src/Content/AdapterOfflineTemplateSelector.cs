using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Select draw template for automation adapter and adapter
	/// </summary>
	public class AdapterOfflineTemplateSelector : DataTemplateSelector
	{
        DataTemplate m_automationAdapterOfflineTemplate;
        DataTemplate m_adapterOfflineTemplate;

        /// <summary>
        /// automation adapter template
        /// </summary>
        public DataTemplate AutomationAdapterOfflineTemplate
        {
            get { return m_automationAdapterOfflineTemplate; }
            set { m_automationAdapterOfflineTemplate = value; }
        }

        /// <summary>
        /// adapter template
        /// </summary>
        public DataTemplate AdapterOfflineTemplate
        {
            get { return m_adapterOfflineTemplate; }
            set { m_adapterOfflineTemplate = value; }
        }

        /// <summary>
        /// On template selection
        /// </summary>
        /// <param name="item">object selected</param>
        /// <param name="container">container host</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// A null item or any other type gets null, which leaves the choice to the default
			// template lookup.
			if (item != null)
			{
                // AutomationAdapter is tested before Adapter, so if it derives from Adapter it
                // still gets its own template; swapping the two tests would hide it.
                if (item is AutomationAdapter)
                    return m_automationAdapterOfflineTemplate;
   
                if (item is Adapter)
                    return m_adapterOfflineTemplate;
            }

			return null;
		}

    }
}
