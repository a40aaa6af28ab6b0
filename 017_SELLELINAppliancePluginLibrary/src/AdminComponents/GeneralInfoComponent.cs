/*
 * Supplies the "General" admin page for an appliance, pairing a GeneralInfoView with a
 * GeneralInfoViewModel built from the appliance. The constructor creates the view model first and
 * sets it as the view's DataContext, so the page is usable as soon as it is built. The component
 * has no icons, and it hands the same view model back for both dirty tracking and disposal.
 */
using MvvmPearls.Utilities;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Plugin;
using SELLELIN.valreNo.CommBase;
using System;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents
{
    public class GeneralInfoComponent : IComponent, IDisplayItem
    {
        private GeneralInfoViewModel m_viewModel;
        private GeneralInfoView m_view;

        /// <summary>
        /// Creates an empty GeneralInfo first when the config has none, so the view model is always
        /// built against a config whose GeneralInfo is set.
        /// </summary>
        public GeneralInfoComponent(IAppliance app)
        {
            if (app.Config.GeneralInfo == null)
                app.Config.GeneralInfo = new GeneralInfo();

            m_viewModel = new GeneralInfoViewModel(app);
            m_view = new GeneralInfoView()
            {
                DataContext = m_viewModel
            };
        }

        public FrameworkElement View
        {
            get { return m_view; }
        }

        #region IComponent implementation
        
        public string Name
        {
            get { return "General"; }
        }

        public string Description
        {
            get { return "General appliance information"; }
        }

        public bool HasIcon
        {
            get { return false; }
        }

        public bool HasSmallIcon
        {
            get { return false; }
        }


        public object SmallIcon
        {
            get { return null; }
        }

        public bool HasLargeIcon
        {
            get { return false; }
        }


        public object LargeIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Returns true because Dirty below hands back a view model instance that can report
        /// changes.
        /// </summary>
        public bool SupportsDirty
        {
            get { return true; } // We can test to see if we are dirty
        }

        /// <summary>
        /// Dirty and Disposable return the same m_viewModel object, so change tracking and cleanup
        /// both act on the one view model that the view is bound to.
        /// </summary>
        public IDirty Dirty
        {
            get { return m_viewModel; }
        }

        public IDisposable Disposable
        {
            get { return m_viewModel; }
        }
        #endregion
    }
}
