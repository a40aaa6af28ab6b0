/*
 * Edits the SMTP subject and message prefix of an SMTPSettings model inside an overlay. When a
 * model loads, its two values are copied into Subject and Content, which the view edits without
 * touching the model. Save writes them back, raises SettingsSaved and closes the overlay. Cancel
 * only closes the overlay, so unsaved edits are dropped along with the view model's copies.
 */
using System;
using System.ComponentModel;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using MvvmPearls.ViewModels;
using MvvmPearls.Metadata;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles
{
  public class SMTPSettingsViewModel : ViewModel<SMTPSettings>, SELLELIN.AppliancePluginLibrary.Overlays.IOverlayContent
  {
    /// <summary>
    /// Event arguments are built once per type and reused for every change notification on Subject.
    /// </summary>
    static PropertyChangedEventArgs _subjectArgs = ObservableHelper.CreateArgs<SMTPSettingsViewModel>(x => x.Subject);
    string m_subject;

    static PropertyChangedEventArgs _contentArgs = ObservableHelper.CreateArgs<SMTPSettingsViewModel>(x => x.Content);
    string m_content;

    protected override void OnLoadModel()
    {
      base.OnLoadModel();

      if (Model != null)
      {
        Subject = Model.SMTPSubject;
        Content = Model.SMTPMessagePrefix;
      }
    }

    public string Subject
    {
      get { return m_subject; }
      set
      {
        if (m_subject != value)
        {
          m_subject = value;
          RaisePropertyChanged(_subjectArgs);
        }
      }
    }

    public string Content
    {
      get { return m_content; }
      set
      {
        if (m_content != value)
        {
          m_content = value;
          RaisePropertyChanged(_contentArgs);
        }
      }
    }

    [CommandAttribute]
    public void Save()
    {
      SaveSettings();
      if (Overlay != null)
        Overlay.Close(false);
    }

    [CommandAttribute]
    public void Cancel()
    {
      if (Overlay != null)
        Overlay.Close(false);
    }

    /// <summary>
    /// Nothing is written and SettingsSaved is not raised when no model is loaded.
    /// </summary>
    public void SaveSettings()
    {
      if (Model != null)
      {
        Model.SMTPSubject = Subject;
        Model.SMTPMessagePrefix = Content;

        EventHandlerUtility.Raise(SettingsSaved, this, EventArgs.Empty);
      }
    }

    public event EventHandler SettingsSaved;

    #region IOverlayContent Members

    public IOverlay Overlay
    {
      get;
      set;
    }

    #endregion
  }
}
