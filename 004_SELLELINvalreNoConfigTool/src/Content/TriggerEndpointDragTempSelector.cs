/*
 * Chooses the drag template by the data formats in the dragged DataObject. An endpoint format
 * returns the endpoint template, otherwise a trigger format returns the trigger template, and null
 * is returned when neither is present. Endpoint is tested first, so data carrying both formats is
 * drawn as an endpoint.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using System.Windows;
using System.Windows.Controls;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Select draw template for trigger and endpoint
    /// </summary>
    public class TriggerEndpointDragTempSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates are set through the properties below and returned as they are; an unset
        /// template yields null.
        /// </summary>
        DataTemplate m_triggerTemplate;
        DataTemplate m_endpointTemplate;

        /// <summary>
        /// Trigger template
        /// </summary>
        public DataTemplate TriggerTemplate
        {
            get { return m_triggerTemplate; }
            set { m_triggerTemplate = value; }
        }

        /// <summary>
        /// Endpoint template
        /// </summary>
        public DataTemplate EndpointTemplate
        {
            get { return m_endpointTemplate; }
            set { m_endpointTemplate = value; }
        }

        /// <summary>
        /// On template selection
        /// </summary>
        /// <param name="item">object selected</param>
        /// <param name="container">container host</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item is read as the drag's DataObject and queried for data of each model type.
            DataObject dataObj = item as DataObject;

            if (dataObj.GetDataPresent(typeof(Endpoint)))
            {
                return m_endpointTemplate;
            }
            if (dataObj.GetDataPresent(typeof(Trigger)))
            {
                return m_triggerTemplate;
            }

            return null;
        }
    }
}
