/*
 * Edits the SMTP export part of a log setting: whether export is on, which SMTP profile it uses,
 * and the message prefix and subject. A null Model means export is off; LoadSettings copies a
 * non-null Model into the working SMTPExportSettings and the selection, and SaveSettings builds
 * the result back, returning null when export is off. Init must be called to fill SMTPProfiles
 * from the appliance config. Creating a profile opens an overlay on one shared profile view model;
 * when its edit operation finishes successfully, the stored callback selects the new profile.
 * Changing the selection marks the parent notification view model dirty.
 */
using MvvmPearls.Metadata;
using MvvmPearls.ViewModels;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.CommBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings
{
    public class SMTPExportViewModel : ViewModel<SMTPSettings>
    {
        /// <summary>
        /// Each property's change-event args are built once from a lambda and cached in a static
        /// field, so raising a notification reuses them instead of allocating new args.
        /// </summary>
        private static readonly System.ComponentModel.PropertyChangedEventArgs _enableSMTPArgs = ObservableHelper.CreateArgs<SMTPExportViewModel>(x => x.EnableSMTPExport);
        private bool m_enableSMTP;
        private static readonly System.ComponentModel.PropertyChangedEventArgs _smtpProfilesArgs = ObservableHelper.CreateArgs<SMTPExportViewModel>(x => x.SMTPProfiles);
        private IEnumerable<SMTPProfile> m_smtpProfiles;
        private static readonly System.ComponentModel.PropertyChangedEventArgs _selectedSMTPItemArgs = ObservableHelper.CreateArgs<SMTPExportViewModel>(x => x.SelectedSMTPProfile);
        private SMTPProfile m_selectedSMTPItem;
        private static readonly System.ComponentModel.PropertyChangedEventArgs _hideEnableArgs = ObservableHelper.CreateArgs<SMTPExportViewModel>(x => x.HideEnable);
        private bool m_hideEnable;
        /// <summary>
        /// A single profile view model, created in Initialize with true, that every CreateSMTP call
        /// reuses; its Finished event is subscribed only once, in Initialize.
        /// </summary>
        private SMTPProfileViewModel m_smtpProfileVM;
        /// <summary>
        /// The callback stored by the latest CreateSMTP call and run by
        /// OnSMTPProfileOperationFinished; each new create call overwrites it.
        /// </summary>
        private Action<SMTPProfile> m_selectProfile;
        private IAppliance m_appliance;
        /// <summary>
        /// Stays null when the one-argument constructor is used, and in that case a selection
        /// change marks no parent dirty.
        /// </summary>
        public SMTPNotificationViewModel m_parentModel;

        public SMTPExportViewModel(IAppliance appliance)
        {
            m_appliance = appliance;
            Initialize();
        }

        public SMTPExportViewModel(IAppliance appliance, SMTPNotificationViewModel parentModel)
        {
            m_appliance = appliance;
            m_parentModel = parentModel;
            Initialize();
        }

        /// <summary>
        /// Both constructors call this after storing the appliance, because the shared profile view
        /// model needs m_appliance.
        /// </summary>
        private void Initialize()
        {
            SMTPExportSettings = new SMTPSettings();
            m_smtpProfileVM = new SMTPProfileViewModel(m_appliance, true);

            m_smtpProfileVM.SMTPEditOperation.Finished += OnSMTPProfileOperationFinished;

            UseDirty = true;
        }

        /// <summary>
        /// Until this runs, SMTPProfiles is null. The setter compares references, so calling it
        /// again raises a change only when the config returns a different object.
        /// </summary>
        public void Init()
        {
            // Profiles
            SMTPProfiles = m_appliance.Config.SMTPProfiles;
        }

        protected override void OnLoadModel()
        {
            base.OnLoadModel();

            LoadSettings();
        }

        /// <summary>
        /// A non-null Model turns export on and copies its prefix and subject into the existing
        /// SMTPExportSettings. The profile is then looked up by name in the config; when
        /// ProfileName is null, the previous selection is kept. A null Model clears the selection
        /// and turns export off. Changing the selection here can still mark the parent dirty,
        /// because only this view model's IsDirty is reset at the end.
        /// </summary>
        public void LoadSettings()
        {
            if (Model != null)
            {
                EnableSMTPExport = true;
                SMTPExportSettings.SMTPMessagePrefix = Model.SMTPMessagePrefix;
                SMTPExportSettings.SMTPSubject = Model.SMTPSubject;
                if (Model.ProfileName != null)
                {
                    SelectedSMTPProfile = m_appliance.Config.SMTPProfiles[Model.ProfileName];
                }
            }
            else
            {
                SelectedSMTPProfile = null;
                EnableSMTPExport = false;
            }

            IsDirty = false;
        }

        /// <summary>
        /// Returns null unless export is on and a profile is selected. Otherwise it returns a Clone
        /// of the working settings with the selected profile attached. For example, with profile
        /// "Ops" selected, the result has Profile set to it and ProfileName set to "Ops".
        /// </summary>
        public SMTPSettings SaveSettings()
        {
            if (!EnableSMTPExport || SelectedSMTPProfile == null)
            {
                return null;
            }

            var result = (SMTPSettings) SMTPExportSettings.Clone();
            result.Profile = SelectedSMTPProfile;
            result.ProfileName = SelectedSMTPProfile.Name;

            return result;
        }

        /// <summary>
        /// Layout passed to the profile dialog overlays, used only when it is non-null and has at
        /// least one entry.
        /// </summary>
        public Tuple<FrameworkElement, ILayoutTranslator>[] SMTPExportDisplaySettings
        {
            get;
            set;
        }

        public bool EnableSMTPExport
        {
            get { return m_enableSMTP; }
            set 
            {
                if (m_enableSMTP != value)
                {
                    m_enableSMTP = value;
                    RaisePropertyChanged(_enableSMTPArgs);
                }
            }
        }

        public IEnumerable<SMTPProfile> SMTPProfiles
        {
            get { return m_smtpProfiles; }
            private set
            {
                if (m_smtpProfiles != value)
                {
                    m_smtpProfiles = value;
                    RaisePropertyChanged(_smtpProfilesArgs);
                }
            }
        }

        /// <summary>
        /// Raises the change and marks the parent dirty only when a different profile is set; this
        /// view model's own IsDirty is not touched.
        /// </summary>
        public SMTPProfile SelectedSMTPProfile
        {
            get { return m_selectedSMTPItem; }
            set 
            {
                if (m_selectedSMTPItem != value)
                {
                    m_selectedSMTPItem = value;
                    RaisePropertyChanged(_selectedSMTPItemArgs);
                    if (m_parentModel != null)
                    {
                        m_parentModel.IsDirty = true;
                    }
                }
            }
        }

        public SMTPSettings SMTPExportSettings
        {
            get;
            private set;
        }

        public bool HideEnable
        {
            get { return m_hideEnable; }
            set
            {
                if (m_hideEnable != value)
                {
                    m_hideEnable = value;
                    RaisePropertyChanged(_hideEnableArgs);
                }
            }
        }

        /// <summary>
        /// Opens the new-profile dialog; once the profile is saved successfully, the callback makes
        /// it the current selection.
        /// </summary>
        [Command]
        public void CreateSMTPExportProfile()
        {
            CreateSMTP(profile =>
            {
                SelectedSMTPProfile = profile;
            }, SMTPExportDisplaySettings);
        }

        /// <summary>
        /// Does nothing when no profile is selected.
        /// </summary>
        [Command]
        public void EditCurrentSMTPExport()
        {
            if (SelectedSMTPProfile != null)
            {
                EditSMTPProfile(SelectedSMTPProfile, SMTPExportDisplaySettings);
            }
        }

        /// <summary>
        /// Sets New and clears the last result on the shared view model before opening the dialog,
        /// so it starts as a new profile without the previous operation's result. The callback is
        /// stored here so the Finished handler knows what to do with the saved profile.
        /// </summary>
        private void CreateSMTP(Action<SMTPProfile> selectProfile, Tuple<FrameworkElement, ILayoutTranslator>[] displaySettings)
        {
            m_smtpProfileVM.New = true;
            m_smtpProfileVM.SMTPProfileOperations.ClearLastResult();
            m_selectProfile = selectProfile;

            OverlayDetails overlayDetails;
            if ((displaySettings != null) && (displaySettings.Any()))
            {
                overlayDetails = new OverlayDetails(new SMTPProfileDlg(), displaySettings) { ViewModel = m_smtpProfileVM };
            }
            else
            {
                overlayDetails = new OverlayDetails(new SMTPProfileDlg()) { ViewModel = m_smtpProfileVM };
            }
            ServicesContainer.ScreenOverlays.FindOrOpen<SMTPProfileDlg>(overlayDetails);
        }

        /// <summary>
        /// Acts only on a successful result. It looks up the profile in the config by the name held
        /// in the shared view model's Model, and it skips the callback when no profile with that
        /// name is found or when no callback is stored.
        /// </summary>
        private void OnSMTPProfileOperationFinished(object sender, EventArgs<StatusResult> e)
        {
            var result = e.Value;

            if (result.Successful)
            {
                var profile = m_appliance.Config.SMTPProfiles[m_smtpProfileVM.Model.Name];

                if (profile != null)
                {

                    if (m_selectProfile != null)
                    {
                        m_selectProfile(profile);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a separate profile view model, passed false and the given profile as Model,
        /// instead of the shared one. Its Finished event is not subscribed here, so editing never
        /// changes the selection. The overlay's Identifier is the selected profile's name.
        /// </summary>
        public void EditSMTPProfile(SMTPProfile profile, Tuple<FrameworkElement, ILayoutTranslator>[] displaySettings)
        {
            OverlayDetails overlayDetails;
            var vm = new SMTPProfileViewModel(m_appliance, false)
            {
                Model = profile
            };

            if ((displaySettings != null) && (displaySettings.Any()))
            {
                overlayDetails = new OverlayDetails(new SMTPProfileDlg(), SMTPExportDisplaySettings) { ViewModel = vm, Identifier = SelectedSMTPProfile.Name };
            }
            else
            {
                overlayDetails = new OverlayDetails(new SMTPProfileDlg()) { ViewModel = vm, Identifier = SelectedSMTPProfile.Name };
            }

            ServicesContainer.ScreenOverlays.FindOrOpen<SMTPProfileDlg>(overlayDetails);
        }

        /// <summary>
        /// Layout for the export message settings overlay, applied whenever it is non-null, even
        /// when it has no entries.
        /// </summary>
        public Tuple<FrameworkElement, ILayoutTranslator>[] ExportMessageDisplaySettings
        {
            get;
            set;
        }

        /// <summary>
        /// The settings dialog edits SMTPExportSettings itself as its Model. The overlay closes
        /// when the user clicks away and can be resized.
        /// </summary>
        [Command]
        public void OpenExportMessageSettings()
        {
            var vm = new SMTPSettingsViewModel
            {
                Model = SMTPExportSettings
            };
            vm.SettingsSaved += OnSettingsSaved;

            var dlg = new SMTPSettingsView { DataContext = vm };
            OverlayDetails overlayDetails;

            if (ExportMessageDisplaySettings != null)
            {
                overlayDetails = new OverlayDetails(dlg, ExportMessageDisplaySettings) { ViewModel = vm };
            }
            else
            {
                overlayDetails = new OverlayDetails(dlg) { ViewModel = vm };
            }

            var overlay = ServicesContainer.ScreenOverlays.FindOrOpen<FTPProfileDlg>(overlayDetails);

            overlay.CloseOnClickAway = true;
            overlay.AllowResize = true;
        }

        /// <summary>
        /// Unsubscribes so that each opened dialog reports only one save, then marks this view
        /// model dirty, because the working settings it holds were edited.
        /// </summary>
        private void OnSettingsSaved(object sender, EventArgs e)
        {
            var vm = sender as SMTPSettingsViewModel;
            vm.SettingsSaved -= OnSettingsSaved;

            IsDirty = true;
        }
    }
}
