/*
 * Chooses the offline data template for an item by its runtime type: an Endpoint gets the endpoint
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
    public class TriggerEndpointOfflineTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Set through the properties below; a template left unset makes its type resolve to null.
        /// </summary>
        DataTemplate m_endpointOfflineTemplate;
        DataTemplate m_triggerOfflineTemplate;

        /// <summary>
        /// endpoint template
        /// </summary>
        public DataTemplate EndpointOfflineTemplate
        {
            get { return m_endpointOfflineTemplate; }
            set { m_endpointOfflineTemplate = value; }
        }

        /// <summary>
        /// trigger template
        /// </summary>
        public DataTemplate TriggerOfflineTemplate
        {
            get { return m_triggerOfflineTemplate; }
            set { m_triggerOfflineTemplate = value; }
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
                    return m_endpointOfflineTemplate;

                if (item is Trigger _)
                    return m_triggerOfflineTemplate;
            }

            return null;
        }

    }
}
