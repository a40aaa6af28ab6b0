/*
 * Chooses the online data template for an item by its runtime type: an Endpoint gets the endpoint
 * template and a Trigger gets the trigger template. Null, or any other type, yields null. Endpoint
 * is tested first, so an item that matches both is drawn as an endpoint.
 */
using SELLELIN.valreNo.EditModel;
using System.Windows;
using System.Windows.Controls;

using Endpoint = SELLELIN.valreNo.EditModel.Adapters.Endpoint;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Select draw template for trigger and endpoint
    /// </summary>
    public class TriggerEndpointOnlineTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Set through the properties below; a template left unset makes its type resolve to null.
        /// </summary>
        DataTemplate m_endpointOnlineTemplate;
        DataTemplate m_triggerOnlineTemplate;

        /// <summary>
        /// endpoint template
        /// </summary>
        public DataTemplate EndpointOnlineTemplate
        {
            get { return m_endpointOnlineTemplate; }
            set { m_endpointOnlineTemplate = value; }
        }

        /// <summary>
        /// trigger template
        /// </summary>
        public DataTemplate TriggerOnlineTemplate
        {
            get { return m_triggerOnlineTemplate; }
            set { m_triggerOnlineTemplate = value; }
        }

        /// <summary>
        /// On template selection
        /// </summary>
        /// <param name="item">object selected</param>
        /// <param name="container">container host</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item falls through to the null result.
            if (item != null)
            {
                if (item is Endpoint _)
                    return m_endpointOnlineTemplate;

                if (item is Trigger _)
                    return m_triggerOnlineTemplate;
            }

            return null;
        }

    }
}
