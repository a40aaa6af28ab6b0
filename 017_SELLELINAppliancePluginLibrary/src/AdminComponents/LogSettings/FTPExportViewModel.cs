/*
 * Edits a log's FTP export settings as two values, an enable flag and a profile chosen from the
 * appliance's configured FTP profiles. LoadSettings copies the FTPSettings model into these
 * values, treating a null model as export disabled. SaveSettings builds the model back from them.
 * Init must be called to fill FTPProfiles for selection. CreateFTP and EditCurrentFTP open an
 * FTPProfileDlg overlay. A profile saved through the shared create view model becomes the
 * selection once its edit operation finishes successfully.
 */
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using MvvmPearls.ViewModels;
using MvvmPearls.Metadata;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.Tools.DataStructures;
using System;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings
{
  /// <summary>
  /// ViewModel for FTP export settings
  /// </summary>
  public class FTPExportViewModel : ViewModel<FTPSettings>
  {
    #region Constructors

    /// <summary>
    /// Each property's PropertyChangedEventArgs is built once and reused by its setter instead of
    /// being allocated on every change.
    /// </summary>
    static FTPExportViewModel()
    {
      _enableArgs = ObservableHelper.CreateArgs<FTPExportViewModel>(x => x.EnableFTPExport);
      _ftpProfilesArgs = ObservableHelper.CreateArgs<FTPExportViewModel>(x => x.FTPProfiles);
      _selectedFTPItemArgs = ObservableHelper.CreateArgs<FTPExportViewModel>(x => x.SelectedFTPProfile);
    }

    /// <summary>
    /// Create a new FTPExportViewModel
    /// </summary>
    /// <param name="appliance">Appliance</param>
    public FTPExportViewModel(IAppliance appliance)
    {
      m_appliance = appliance;

      // A single profile view model is kept for every CreateFTP call. Its Finished subscription
      // lasts as long as this object, and that is how a newly created profile gets selected.
      this.m_ftpProfileVM = new FTPProfileViewModel(m_appliance, true);
      this.m_ftpProfileVM.FTPEditOperation.Finished += OnFTPProfileOperationFinished;

      UseDirty = true;
    }

    /// <summary>
    /// Initialize the view model
    /// </summary>
    public void Init()
    {
      // The constructor does not call this, so FTPProfiles stays null until Init runs.
      FTPProfiles = m_appliance.Config.FTPProfiles;
    }

    #endregion //Constructors

    #region Overrides

    protected override void OnLoadModel()
    {
      base.OnLoadModel();
      LoadSettings();
    }

    #endregion//Overrides

    #region Methods

    /// <summary>
    /// Update the ViewModel based on configuration settings
    /// </summary>
    public void LoadSettings()
    {
      // A non-null model means export is enabled. A model with a null ProfileName leaves the
      // current selection unchanged rather than clearing it.
      if (Model != null)
      {
        EnableFTPExport = true;
        if (Model.ProfileName != null)
        {
          // The profile is looked up by name in the current configuration, so the selection is the
          // configured instance and not a copy stored in the model.
          SelectedFTPProfile = m_appliance.Config.FTPProfiles[Model.ProfileName];
        }
      }
      else
      {
        EnableFTPExport = false;
        SelectedFTPProfile = null;
      }

      // Reset after the property assignments above so that loaded values do not leave the view
      // model marked dirty.
      IsDirty = false;
    }

    /// <summary>
    /// Configure settings
    /// </summary>
    /// <returns>FTP settings, or null if FTP export is disabled or no profile is selected</returns>
    public FTPSettings SaveSettings()
    {
      // Null covers both "export disabled" and "no profile chosen", so enabling export without a
      // selection saves the same result as disabling it.
      if (!EnableFTPExport || SelectedFTPProfile == null)
      {
        return null;
      }

      // The name is stored beside the profile because LoadSettings uses the name to find the
      // profile again.
      FTPSettings ftpSettings = new FTPSettings
      {
        Profile = SelectedFTPProfile,
        ProfileName = SelectedFTPProfile.Name
      };
      return ftpSettings;
    }
    #endregion //Methods

    #region Properties

    //============================================================
    //EnableFTPExport Property
    private static PropertyChangedEventArgs _enableArgs;
    private bool m_enable;
    public bool EnableFTPExport
    {
      get
      {
        return m_enable;
      }
      set
      {
        if (m_enable != value)
        {
          m_enable = value;
          RaisePropertyChanged(_enableArgs);
        }
      }
    }

    //============================================================
    //FTPProfiles Property
    private static PropertyChangedEventArgs _ftpProfilesArgs;
    private IEnumerable<FTPProfile> m_ftpProfiles;
    public IEnumerable<FTPProfile> FTPProfiles
    {
      get
      {
        return m_ftpProfiles;
      }
      private set
      {
        if (m_ftpProfiles != value)
        {
          m_ftpProfiles = value;
          RaisePropertyChanged(_ftpProfilesArgs);
        }
      }
    }

    //============================================================
    //SelectedFTPProfile Property
    private static PropertyChangedEventArgs _selectedFTPItemArgs;
    private SELLELIN.valreNo.CommBase.FTPProfile m_selectedFTPItem;
    public SELLELIN.valreNo.CommBase.FTPProfile SelectedFTPProfile
    {
      get
      {
        return m_selectedFTPItem;
      }
      set
      {
        if (m_selectedFTPItem != value)
        {
          m_selectedFTPItem = value;
          RaisePropertyChanged(_selectedFTPItemArgs);
        }
      }
    }

    //============================================================
    //FTPDisplaySettings Property
    public Tuple<System.Windows.FrameworkElement, ILayoutTranslator>[] FTPDisplaySettings { get; set; }

    #endregion //Properties

    #region FTP profile commands

    //============================================================
    //CreateFTP Command
    [Command()]
    public void CreateFTP()
    {
      // The shared view model is put into new-profile mode and its last result is cleared so that
      // an earlier outcome is not shown in the fresh dialog.
      m_ftpProfileVM.New = true;
      m_ftpProfileVM.FTPProfileOperations.ClearLastResult();
      OverlayDetails ftpDrtls;
      // The layout translators are passed only when at least one is configured, and otherwise the
      // dialog uses its default layout.
      if (FTPDisplaySettings != null && FTPDisplaySettings.Any())
      {
        ftpDrtls = new OverlayDetails(new FTPProfileDlg(), FTPDisplaySettings)
        {
          ViewModel = m_ftpProfileVM
        };
      }
      else
      {
        ftpDrtls = new OverlayDetails(new FTPProfileDlg())
        {
          ViewModel = m_ftpProfileVM
        };
      }
      // Unlike EditCurrentFTP, no Identifier is set here.
      IOverlay ftpOver = ServicesContainer.ScreenOverlays.FindOrOpen<FTPProfileDlg>(ftpDrtls);
      ftpOver.CloseOnClickAway = true;
    }

    /// <summary>
    /// The created profile is looked up by name in the configuration. If no profile is found, the
    /// current selection is kept.
    /// </summary>
    private void OnFTPProfileOperationFinished(object sender, EventArgs<StatusResult> e)
    {
      if (e.Value.Successful)
      {
        FTPProfile profile = m_appliance.Config.FTPProfiles[m_ftpProfileVM.Model.Name];
        if (profile != null)
        {
          SelectedFTPProfile = profile;
        }
      }
    }
    //============================================================
    //EditCurrentFTP Command
    [Command()]
    public void EditCurrentFTP()
    {
      // Without a selection there is nothing to edit, so the command does nothing.
      if (SelectedFTPProfile == null)
      {
        return;
      }

      // A new view model is built for each edit and its Finished event is not handled, so
      // finishing an edit does not change SelectedFTPProfile.
      FTPProfileViewModel profileVM = new FTPProfileViewModel(m_appliance, false);
      profileVM.Model = SelectedFTPProfile;

      OverlayDetails ftpDrtls;
      if (FTPDisplaySettings != null && FTPDisplaySettings.Any())
      {
        ftpDrtls = new OverlayDetails(new FTPProfileDlg(), FTPDisplaySettings)
        {
          ViewModel = profileVM,
          Identifier = SelectedFTPProfile.Name
        };
      }
      else
      {
        ftpDrtls = new OverlayDetails(new FTPProfileDlg())
        {
          ViewModel = profileVM,
          Identifier = SelectedFTPProfile.Name
        };
      }
      IOverlay ftpOver = ServicesContainer.ScreenOverlays.FindOrOpen<FTPProfileDlg>(ftpDrtls);
      ftpOver.CloseOnClickAway = true;
    }
    #endregion //FTP profile commands

    #region Fields
    private IAppliance m_appliance;
    FTPProfileViewModel m_ftpProfileVM;
    #endregion //Fields
  }
}
