using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Select draw template for automation adapter and adapter
	/// </summary>
	public class AdapterOnlineTemplateSelector : DataTemplateSelector
	{
        DataTemplate m_automationAdapterOnlineTemplate;
        DataTemplate m_adapterOnlineTemplate;

        /// <summary>
        /// automation adapter template
        /// </summary>
        public DataTemplate AutomationAdapterOnlineTemplate
        {
            get { return m_automationAdapterOnlineTemplate; }
            set { m_automationAdapterOnlineTemplate = value; }
        }

        /// <summary>
        /// adapter template
        /// </summary>
        public DataTemplate AdapterOnlineTemplate
        {
            get { return m_adapterOnlineTemplate; }
            set { m_adapterOnlineTemplate = value; }
        }

        /// <summary>
        /// On template selection
        /// </summary>
        /// <param name="item">object selected</param>
        /// <param name="container">container host</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item != null)
			{
                // AutomationAdapter is tested before Adapter, so if it derives from Adapter it
                // still gets its own template; the order of these checks matters.
                if (item is AutomationAdapter)
                    return m_automationAdapterOnlineTemplate;
     
                if (item is Adapter)
                    return m_adapterOnlineTemplate;
            }

			return null;
		}

    }
}
