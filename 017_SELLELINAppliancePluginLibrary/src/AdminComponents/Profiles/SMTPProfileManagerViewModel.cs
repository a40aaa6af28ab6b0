/*
 * Presents the SMTP profiles of a ConfigBase model as SMTPProfileViewModel wrappers, lets the user
 * add new ones, and guards the hosting overlay against closing over unsaved edits. The constructor
 * ties m_profiles to the model's SMTPProfiles through a CollectionSynchronizer and initializes
 * each wrapper it gets with the appliance and the RemoveProfile callback. Create and RemoveProfile
 * change the list only through that synchronizer. Once Overlay is assigned, the overlay's Closing
 * event runs OnOverlayClosing, which may cancel the close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmPearls.ViewModels;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.valreNo.CommBase;
using System.Linq.Expressions;
using MvvmPearls.Utilities;
using MvvmPearls.Metadata;
using System.ComponentModel;
using MvvmPearls.ViewModels.Behaviors;
using SELLELIN.AppliancePluginLibrary.Appliance;
using System.Windows;
using SELLELIN.Tools;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles
{
    public partial class SMTPProfileManagerViewModel :
        ViewModel<ConfigBase>, IOverlayContent
    {
        #region NotificationMetadata

        /// <summary>
        /// Built once per type and reused by the SelectedProfile setter, so raising the
        /// notification does not rebuild the arguments each time.
        /// </summary>
        private static PropertyChangedEventArgs _selectedProfileArgs =
            ObservableHelper.CreateArgs<SMTPProfileManagerViewModel>(x => x.SelectedProfile);

        #endregion

        private SMTPProfileViewModel m_selectedProfile;
        private IOverlay m_overlay;
        /// <summary>
        /// Receives m_profiles in the constructor and is the only path Create and RemoveProfile use
        /// to change the list.
        /// </summary>
        private CollectionSynchronizer<ConfigBase, SMTPProfileViewModel, SMTPProfile> m_profileSync;
        private IAppliance m_appliance;
        private System.Collections.ObjectModel.ObservableCollection<SMTPProfileViewModel> m_profiles;

        #region Initialization

        public SMTPProfileManagerViewModel(IAppliance appliance)
        {
            m_profiles = new System.Collections.ObjectModel.ObservableCollection<SMTPProfileViewModel>();
            ClosableBehavior = new DefaultClosableBehavior();

            m_appliance = appliance;

            // Initialize CollectionSynchronizer
            m_profileSync = WrapSynchronizedCollection<SMTPProfileViewModel, SMTPProfile>(grandParent => grandParent.SMTPProfiles,
                m_profiles,
                (SMTPProfileViewModel profile) =>
                {
                    // Wrappers built for existing model entries get false as the second Init
                    // argument, whereas Create passes true to the constructor.
                    profile.Init(m_appliance, false, RemoveProfile);
                });
        }

        #endregion

        #region Synchronization Implementation

        private void RemoveProfile(SMTPProfileViewModel profile)
        {
            // Ignores null and any profile whose New is not true, so only profiles flagged New can
            // be removed through this callback.
            if (profile != null && profile.New == true)
            {
                m_profileSync.Remove(profile);
            }
        }

        #endregion

        #region Provided members

        /// <summary>
        /// Exposed as IEnumerable, so callers can only enumerate it; changes go through
        /// m_profileSync.
        /// </summary>
        public IEnumerable<SMTPProfileViewModel> Profiles
        {
            get { return m_profiles; }
        }

        public SMTPProfileViewModel SelectedProfile
        {
            get { return m_selectedProfile; }
            set
            {
                // Notifies only when the reference changes; assigning the current value again
                // raises nothing.
                if (m_selectedProfile != value)
                {
                    m_selectedProfile = value;
                    RaisePropertyChanged(_selectedProfileArgs);
                }
            }
        }

        #endregion

        #region Commands

        [Command]
        public void Create()
        {
            SMTPProfileViewModel profile = new SMTPProfileViewModel(m_appliance, true, RemoveProfile);
            // The predicate reports whether any current profile already uses a candidate name, so
            // GetUniqueName picks a name from the base "Profile" that no existing profile has.
            profile.Model.Name = StringUtility.GetUniqueName("Profile", name => m_profiles.Any(p => p.Model.Name == name));
            m_profileSync.Add(profile);
            // The new profile becomes the selection, which raises SelectedProfile's change
            // notification.
            SelectedProfile = profile;
        }

        #endregion

        #region IOverlayContent Implementation

        public IOverlay Overlay
        {
            get { return m_overlay; }
            set
            {
                // Moves the Closing subscription from the old overlay to the new one, so only the
                // current overlay's closing runs the unsaved-changes check.
                if (m_overlay != value)
                {
                    if (m_overlay != null)
                    {
                        m_overlay.Closing -= OnOverlayClosing;
                    }

                    m_overlay = value;

                    if (m_overlay != null)
                    {
                        m_overlay.Closing += OnOverlayClosing;
                    }
                }
            }
        }

        void OnOverlayClosing(object sender, ClosingEventArgs args)
        {
            // A forced close skips the unsaved-changes prompt and cannot be cancelled here.
            if (args.ForceClose)
            {
                return;
            }

            // Check for unsaved changes
            int unsaved = m_profiles.Count(profile => profile.IsDirty);

            if (unsaved > 0)
            {
                // For example, 1 dirty profile reads "1 profile" and 3 read "3 profiles".
                string profileList = unsaved == 1 ? "1 profile" : String.Format("{0} profiles", unsaved);
                MessageBoxResult result = ServicesContainer.MessageBox.Show(
                    String.Format("You have {0} with unsaved changes. Are you sure you want to continue and discard these changes?", profileList), "Unsaved changes",
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);
                // No is the default button; choosing it sets Cancel, and Yes returns without
                // touching args.
                if (result == MessageBoxResult.No)
                {
                    args.Cancel = true;
                    return;
                }
            }
        }

        #endregion
    }
}
