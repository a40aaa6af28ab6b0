/*
 * Chooses StatusTemplate only for a PluginViewModel whose model has status components; any other
 * item, including null, gets NoStatusTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.ApplianceManager.ApplianceNamespace.ApplianceControls
{
    class ApplianceStatusTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Set by the creator of the selector; if a template is left unset, null is returned for
        /// that case.
        /// </summary>
        public DataTemplate StatusTemplate { get; set; }
        public DataTemplate NoStatusTemplate { get; set; }
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            PluginViewModel current = item as PluginViewModel;
            if (null == current)
                return NoStatusTemplate;
            if (false == current.Model.HasStatusComponents)
                {
                    return NoStatusTemplate;
                }
            return StatusTemplate;
        }
    }
}
