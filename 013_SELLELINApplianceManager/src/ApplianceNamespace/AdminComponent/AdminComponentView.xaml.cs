/*
 * Forwards the context-help command from this admin view to whichever admin component is selected
 * in adminComponentCtrl, by raising the same routed event args on that component's View. The
 * bExecutingHelp flag guards against re-entry, so a nested call made while the event is being
 * forwarded returns without doing anything.
 */
namespace SELLELIN.ApplianceManager.ApplianceNamespace.AdminComponent
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using SELLELIN.AppliancePluginLibrary.AdminComponents;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.SystemComponent;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.Users;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.Licensing;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.Update;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.Support;
    
    public partial class AdminComponentView : UserControl
    {
        /// <summary>
        /// True only while ContextHelp_Executed is forwarding the event.
        /// </summary>
        private bool bExecutingHelp;

        public AdminComponentView()
        {
            InitializeComponent();
        }
        
        public void ContextHelp_Executed(System.Object sender, ExecutedRoutedEventArgs e)
        {
            if (!bExecutingHelp)
            {
                bExecutingHelp = true;

                // If nothing is selected, or the item is none of the nine component types below,
                // no branch matches and the help request is dropped.
                object obj = adminComponentCtrl.SelectedItem;

                // Each branch tests one concrete component type and raises the unchanged event
                // args on that component's View. Only the first match is used.
                if (obj is GeneralInfoComponent)
                    (obj as GeneralInfoComponent).View.RaiseEvent(e as RoutedEventArgs);
                else if (obj is NetworkSettingsComponent)
                    (obj as NetworkSettingsComponent).View.RaiseEvent(e as RoutedEventArgs);
                else if (obj is SystemComponent)
                    (obj as SystemComponent).View.RaiseEvent(e as RoutedEventArgs);
                else if (obj is UsersComponent)
                    (obj as UsersComponent).View.RaiseEvent(e as RoutedEventArgs);
                else if (obj is LogSettingsComponent)
                    (obj as LogSettingsComponent).View.RaiseEvent(e as RoutedEventArgs);
                else if (obj is LicensingComponent)
                    (obj as LicensingComponent).View.RaiseEvent(e as RoutedEventArgs);
                else if (obj is ClockComponent)
                    (obj as ClockComponent).View.RaiseEvent(e as RoutedEventArgs);
                else if (obj is UpdateComponent)
                    (obj as UpdateComponent).View.RaiseEvent(e as RoutedEventArgs);
                else if (obj is SupportComponent)
                    (obj as SupportComponent).View.RaiseEvent(e as RoutedEventArgs);

                // Cleared after forwarding so that the next help request is handled.
                bExecutingHelp = false;
            }
        }
    }
}
