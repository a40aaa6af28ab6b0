/*
 * Manages the list of FTP profile view models for the configuration model, kept in step with its
 * FTPProfiles collection. Profiles loaded from the model are initialised as existing, while Create
 * adds a new one with a unique name and selects it. Once an Overlay is assigned, its Closing event
 * is watched so the user can keep unsaved profile edits when the overlay is about to close.
 */
using System.Linq;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.Tools;
using System.Collections.Generic;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.CommBase;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MvvmPearls.Metadata;
using MvvmPearls.Utilities;
using MvvmPearls.ViewModels;
using MvvmPearls.ViewModels.Behaviors;
using SELLELIN.AppliancePluginLibrary.Appliance;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles
{
    public class FTPProfileManagerViewModel
        : ViewModel<ConfigBase>
        , IOverlayContent
    {
        /// <summary>
        /// Cached event args, so raising SelectedProfile changes needs no new allocation each time.
        /// </summary>
        private static readonly PropertyChangedEventArgs _selectedProfileArgs = ObservableHelper.CreateArgs<FTPProfileManagerViewModel>(x => x.SelectedProfile);

        private readonly ObservableCollection<FTPProfileViewModel> m_profiles = new ObservableCollection<FTPProfileViewModel>();
        private FTPProfileViewModel m_selectedProfile;
        private IOverlay m_overlay;

        private CollectionSynchronizer<ConfigBase, FTPProfileViewModel, FTPProfile> m_profileSync;
        private IAppliance m_appliance;

        public FTPProfileManagerViewModel(IAppliance appliance)
        {
            ClosableBehavior = new DefaultClosableBehavior();
            m_appliance = appliance;

            // Links the model's FTPProfiles to m_profiles. Each view model built from an existing
            // model profile gets Init with false (not new) and RemoveProfile as its remove
            // callback.
            m_profileSync = WrapSynchronizedCollection(
                src => src.FTPProfiles,
                m_profiles,
                profile => profile.Init(m_appliance, false, RemoveProfile));
        }

        /// <summary>
        /// Only profiles flagged New are removed here, so this callback can drop an unsaved profile
        /// made by Create. Existing profiles and null are ignored.
        /// </summary>
        private void RemoveProfile(FTPProfileViewModel profile)
        {
            if(profile != null && profile.New)
                m_profileSync.Remove(profile);
        }

        public IEnumerable<FTPProfileViewModel> Profiles
        {
            get { return m_profiles; }
        }

        public FTPProfileViewModel SelectedProfile
        {
            get { return m_selectedProfile; }
            set
            {
                if(m_selectedProfile != value)
                {
                    m_selectedProfile = value;
                    RaisePropertyChanged(_selectedProfileArgs);
                }
            }
        }

        [Command]
        public void Create()
        {
            var newModel = new FTPProfileViewModel(m_appliance, true, RemoveProfile);
            // The predicate reports whether a name is already used by a listed profile, which
            // GetUniqueName needs to avoid clashes with the "Profile" base.
            newModel.Model.Name = StringUtility.GetUniqueName("Profile",
                name => m_profiles.Any(profile => profile.Model.Name == name));
            // Added through the synchronizer rather than straight to m_profiles, so the model
            // collection and the view models stay paired.
            m_profileSync.Add(newModel);
            SelectedProfile = newModel;
        }

        public IOverlay Overlay
        {
            get { return m_overlay; }
            // The Closing handler is moved from the old overlay to the new one. This means at most
            // one overlay raises the prompt, and setting the same overlay again does not subscribe
            // twice.
            set
            {
                if(m_overlay != value)
                {
                    if(m_overlay != null)
                    {
                        m_overlay.Closing -= OnOverlayClosing;
                    }

                    m_overlay = value;

                    if(m_overlay != null)
                    {
                        m_overlay.Closing += OnOverlayClosing;
                    }
                }
            }
        }

        private void OnOverlayClosing(object sender,
                                      ClosingEventArgs args)
        {
            // If we have been forced to close, don't try to stop it or evaluate if there is any dirty component
            if(args.ForceClose)
                return;

            // With 3 dirty profiles the prompt reads "You have 3 profiles with unsaved
            // changes...", and with one it reads "1 profile". The default button is No, so
            // accepting the default keeps the overlay open.
            var dirtyCount = m_profiles.Count(profile => profile.IsDirty);
            if(dirtyCount > 0)
            {
                string message = dirtyCount == 1 ? "1 profile" : string.Format("{0} profiles", dirtyCount);
                var result =
                    ServicesContainer.MessageBox.Show(
                        string.Format(
                            "You have {0} with unsaved changes. Are you sure you want to continue and discard these changes?",
                            message),
                        "Unsaved changes", System.Windows.MessageBoxButton.YesNo,
                        System.Windows.MessageBoxImage.Exclamation,
                        System.Windows.MessageBoxResult.No);

                if(result == System.Windows.MessageBoxResult.No)
                {
                    args.Cancel = true;
                }
            }
        }
    }
}
