using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using SELLELIN;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.DataStructures;
using SELLELIN.valreNo.CommBase;

using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.SystemComponent
{
    public partial class SystemScreen : UserControl
    {
        #region Construction

        public SystemScreen()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Defaults to true, so the backup and restore panel is shown until a host sets this to
        /// false.
        /// </summary>
        public static readonly DependencyProperty ShowBackupRestoreProperty =
          DependencyProperty.Register("ShowBackupRestore", typeof(bool), typeof(SystemScreen),new UIPropertyMetadata(true, OnShowBackupRestoreChanged));
        public bool ShowBackupRestore
        {
            get { return (bool)GetValue(ShowBackupRestoreProperty); }
            set { SetValue(ShowBackupRestoreProperty, value); }
        }

        /// <summary>
        /// The appliance for whom we are displaying information
        /// </summary>
        IAppliance m_appliance;

        #endregion

        #region Method

        /// <summary>
        /// Disable backup configuratio button
        /// </summary>
        public void DisableBackupConfig()
        {
            // Only disables the button; the panel stays visible, unlike setting ShowBackupRestore
            // to false.
            this.BackupConfigButton.IsEnabled = false;
        }

        /// <summary>
        /// Event handler called when the developer has changed specifically the ShowBackupRestore property
        /// </summary>
        /// <param name="depObj">the object the dependency property is part of</param>
        /// <param name="e">event args</param>
        static void OnShowBackupRestoreChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for SystemScreen, so the cast always succeeds here.
            SystemScreen control = depObj as SystemScreen;
            // Collapsed rather than Hidden, so the hidden panel also gives up its layout space.
            control.backupRestore.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Called when the user wants context sensitive help.
        /// Shows the help associated with this screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The number 5 selects this screen's help topic in the help service.
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), 5);
        }

        #endregion

    }
}
