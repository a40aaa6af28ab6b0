/*
 * Turns the system admin commands into operations held by an ApplianceSystemModel built from the
 * appliance: backing up the configuration or the whole appliance, restoring, restarting and
 * shutting down. Each command starts the model's operation and then shows it in the modal overlay
 * manager. Only Shutdown first asks the user to confirm.
 */
using System;
using System.Threading;
using System.Windows;
using MvvmPearls.ViewModels;
using MvvmPearls.Metadata;
using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.Tasking;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Controls;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.SystemComponent
{
    public class SystemViewModel : ViewModel<ApplianceSystemModel>
    {
        public const string BACKUP_FILE = "appliance.bak";

        public SystemViewModel(IAppliance appliance)
        {
            m_appliance = appliance;
            // The model owns every operation that the commands below run.
            Model = new ApplianceSystemModel(appliance);
        }

        /// <summary>
        /// Also hands the model two callbacks for a configuration restore, the first of which takes
        /// a cancellation token. The first constructor does not assign them.
        /// </summary>
        public SystemViewModel(IAppliance appliance,
            Func<CancellationToken, StatusResult> prepareForConfigRestore,
            Func<StatusResult> finishConfigRestore)
        {
            m_appliance = appliance;
            Model = new ApplianceSystemModel(appliance);
            Model.PrepareForConfigRestore = prepareForConfigRestore;
            Model.FinishConfigRestore = finishConfigRestore;
        }

        /// <summary>
        /// Backup config
        /// </summary>
        [Command]
        public void BackupConfig()
        {
            Model.BackupConfigOperation.Start();
            Model.BackupConfigOperation.Display(ServicesContainer.ModalOverlays);
        }

        /// <summary>
        /// Backup appliance
        /// </summary>
        [Command]
        public void BackupAppliance()
        {
            Model.BackupAppliance.Start();
            Model.BackupAppliance.Display(ServicesContainer.ModalOverlays);
        }

        /// <summary>
        /// Restore appliance
        /// </summary>
        [Command]
        public void Restore()
        {
            Model.Restore.Start();
            Model.Restore.Display(ServicesContainer.ModalOverlays);
        }

        /// <summary>
        /// Restart appliance
        /// </summary>
        [Command]
        public void Restart()
        {
            Model.Restart.Start();
            Model.Restart.Display(ServicesContainer.ModalOverlays);
        }


        /// <summary>
        /// Shutdown appliance, require user confirmation
        /// </summary>
        [Command]
        public void Shutdown()
        {
            // MessageBoxResult.No is passed as the default result, and only an explicit Yes starts
            // the shutdown; any other answer does nothing.
            if (ServicesContainer.MessageBox.Show("Are you sure you want to shutdown the appliance?",
                "Shutdown Requested", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                Model.Shutdown.Start();
                Model.Shutdown.Display(ServicesContainer.ModalOverlays);
            }
        }

        private IAppliance m_appliance;
    }
}
