/*
 * Edits an appliance's log settings: file count, file size, level and bytes to log, plus the SMTP,
 * FTP and optional error-notification settings held by three child view models. The fields are
 * filled from a LogSettingsBase fetched through the supplied delegate once the appliance has
 * loaded. Save copies the fields into a fresh settings object and sends it as an
 * EditLogSettingsCommand. Only a successful response copies the fields into Model and clears every
 * dirty flag. Revert reloads the fields from Model, and a DirtyAggregator gathers the children's
 * dirty state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Logging;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.Tasking;
using SELLELIN.valreNo.CommBase;
using MvvmPearls;
using MvvmPearls.Metadata;
using MvvmPearls.Threading;
using MvvmPearls.Utilities;
using MvvmPearls.ViewModels;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings
{
   public class LogSettingsViewModel : ViewModel<LogSettingsBase>
   {
      /// <summary>
      /// Allowed range for NumLogFiles; its setter constrains incoming values to these bounds.
      /// </summary>
      public const int MIN_FILES = 2;
      public const int MAX_FILES = 20;
      /// <summary>
      /// Allowed range for LogFileSize, applied the same way in its setter.
      /// </summary>
      public const int MIN_FILE_SIZE = 1;
      public const int MAX_FILE_SIZE = 10;

      public LogSettingsViewModel(
         IAppliance app, 
         Func<LogSettingsBase> getLogSettings,
         bool supportsErrNotification = false)
      {
         m_getLogSettings = getLogSettings;
         SupportsErrorNotification = supportsErrNotification;

         // Gathers the dirty state of the child view models. The notification child is added only
         // when error notification is supported, so otherwise its edits mark nothing dirty.
         m_dirty = new DirtyAggregator();

         SMTPExportSettings = new SMTPExportViewModel(app);
         FTPExportSettings = new FTPExportViewModel(app);
         SMTPNotificationSettings = new SMTPNotificationViewModel(app);

         m_dirty.Add(SMTPExportSettings);
         m_dirty.Add(FTPExportSettings);

         if (SupportsErrorNotification)
         {
            m_dirty.Add(SMTPNotificationSettings);
         }

         // Only a change to dirty is passed up. The aggregator becoming clean never clears this
         // view model's IsDirty; Init, LoadSettings and a successful save do that.
         m_dirty.IsDirtyChanged += (s, e) =>
         {
            if (m_dirty.IsDirty)
            {
               IsDirty = true;
            }
         };

         m_appliance = app;
         // If the appliance is already loaded, Init runs now; otherwise it runs when loading
         // finishes. Init may therefore run before m_saveLogOp is created below.
         m_appliance.Load.Finished += Appliance_Loaded;
         if (m_appliance.IsLoaded)
            Init();

         RegisterInsignificantProperty(_errNotifyArgs.PropertyName);

         // CreateSaveCommand builds the request when the operation starts, and HandleResponse
         // turns the reply into a StatusResult.
         m_saveLogOp = new EditCommandOperation(
            this, m_appliance.Comm, null, CreateSaveCommand, HandleResponse, DuplicateProcessMode.Restart);
     
         UseDirty = true;
         IsDirty = false;
         // Subscribed last, after m_saveLogOp exists, because the handler calls ClearLastResult on
         // it. The IsDirty changes made during construction therefore never reach it.
         IsDirtyChanged += OnIsDirtyChanged;
      }

       protected override void OnDispose()
      {
         base.OnDispose();
         SMTPExportSettings.Dispose();
         FTPExportSettings.Dispose();
         SMTPNotificationSettings.Dispose();
         // Detaching from Load.Finished keeps a later load from calling Init on this disposed
         // instance.
         if (m_appliance != null)
            m_appliance.Load.Finished -= Appliance_Loaded;
         m_appliance = null;
         }

      #region Loading

      private void Appliance_Loaded(object sender, Tools.EventArgs<StatusResult> e)
      {
         // Only a successful load triggers Init, and Init is dispatched to the UI thread rather
         // than run on the event's thread.
         if (e.Value.Successful)
            Execute.OnUIThread(Init);
      }

      private void Init()
      {
         SMTPExportSettings.Init();
         FTPExportSettings.Init();
         SMTPNotificationSettings.Init();

         // Fetches the current settings through the constructor's delegate. The log line below
         // reads Model, so the delegate must not return null.
         Model = m_getLogSettings();

         ServicesContainer.Log.Write(LogLevel.DEBUG, string.Format("Log Type = {0}, File Size = {1:D}, Num Files = {2:D}",
            Model.Type, Model.FileSize, Model.NumFiles));

         // A freshly loaded state counts as clean.
         IsDirty = false;
      }

      #endregion

      #region Save Settings

      #region Save & Revert Operation

      private CommandOperation m_saveLogOp;

      public IOperation SaveLogOperation
      {
         get { return m_saveLogOp; }
      }

      [Command(Preview = "IsDirty")]
      public void Save()
      {
         // before saving anything, clear the IsDirty flag, any changes
         // that may be made after this call are dirty again
         IsDirty = false;
         m_saveLogOp.Start();
      }

      [Command(Preview = "IsDirty")]
      public void Revert()
      {
         // Reloads every field, child models included, from Model. Model only changes after a
         // successful save, so unsaved edits are dropped.
         LoadSettings();
      }

      private EditCommand CreateSaveCommand()
      {
         // A new object of the same Type is filled instead of Model, so Model keeps the last saved
         // values until the appliance confirms the change.
         var settings = new LogSettingsBase(Model.Type);
         SaveSettings(settings);

         // Tagged with the appliance's current configuration version.
         return new EditLogSettingsCommand(m_appliance.Config.ConfigVersion, settings);
      }

      private StatusResult HandleResponse(CommandResponse response)
      {
         if (response.WasSuccessful())
         {
            // Only now are the edits copied into Model. Every dirty flag is then cleared,
            // including the notification child's even when it is not aggregated.
            SaveSettings(Model);

            FTPExportSettings.IsDirty = false;
            SMTPExportSettings.IsDirty = false;
            SMTPNotificationSettings.IsDirty = false;

            IsDirty = false;

            return new StatusResult(StatusResult.Type.SUCCESS, "Log settings saved");
         }
         else
         {
            // Marks the view dirty again, so the IsDirty-previewed Save and Revert commands become
            // available to retry or undo.
            IsDirty = true;
            return new StatusResult(StatusResult.Type.ERROR, "Failed to save log settings. " + response.FailureReason);
         }
      }

      #endregion

      protected override void OnLoadModel()
      {
         base.OnLoadModel();

         // Refills the edit fields whenever the base class loads a model.
         LoadSettings();
      }

      private void OnIsDirtyChanged(object sender, EventArgs e)
      {
         // Any change of dirty state discards the last save result, so an earlier success or error
         // message is not shown against new edits.
         SaveLogOperation.ClearLastResult();
      }

      #endregion

      #region Export Child View Models

      public SMTPExportViewModel SMTPExportSettings { get; private set; }
      public FTPExportViewModel FTPExportSettings { get; private set; }
      public SMTPNotificationViewModel SMTPNotificationSettings { get; private set; }

      #endregion

      #region Log File Settings

       /// <summary>
       /// A plain settable value that starts at MAX_FILES. NumLogFiles is constrained with the
       /// MAX_FILES constant, not with this property.
       /// </summary>
       public int MaxNumLogFiles
       {
           get { return maxNumLogFiles; }
           set { maxNumLogFiles = value; }
       }

       public int MinNumLogFiles
      {
         get { return MIN_FILES; }
      }

      public int NumLogFiles
      {
         get { return m_numFiles; }
         set
         {
            // The stored value is the constrained one, between 2 and 20. The change event fires
            // only if that value differs from the current count.
            value = MathUtility.Constrain(value, MIN_FILES, MAX_FILES);
            if (m_numFiles != value)
            {
               m_numFiles = value;
               RaisePropertyChanged(_numFilesArgs);
            }
         }
      }
      private static readonly PropertyChangedEventArgs _numFilesArgs = ObservableHelper.CreateArgs<LogSettingsViewModel>(x => x.NumLogFiles);
      private int m_numFiles;

       /// <summary>
       /// Starts at MAX_FILE_SIZE. LogFileSize is constrained with the constant, not with this
       /// property.
       /// </summary>
       public int MaxLogFileSize
       {
           get { return maxLogFileSize; }
           set { maxLogFileSize = value; }
       }

       public int MinLogFileSize
      {
        get { return MIN_FILE_SIZE; }
      }

        public int LogFileSize
      {
         get { return m_logSize; }
         set
         {
            value = MathUtility.Constrain(value, MIN_FILE_SIZE, MAX_FILE_SIZE);
            if (m_logSize != value)
            {
               m_logSize = value;
               RaisePropertyChanged(_logSizeArgs);
            }
         }
      }
      private static readonly PropertyChangedEventArgs _logSizeArgs = ObservableHelper.CreateArgs<LogSettingsViewModel>(x => x.LogFileSize);
      private int m_logSize;

      #endregion

      #region Logging Settings

      public bool LogAll
      {
         get { return m_logAll; }
         set
         {
            if (m_logAll != value)
            {
               m_logAll = value;
               RaisePropertyChanged(_logAllArgs);
            }
         }
      }
      private static readonly PropertyChangedEventArgs _logAllArgs = ObservableHelper.CreateArgs<LogSettingsViewModel>(x => x.LogAll);
      private bool m_logAll;

      public int BytesToLog
      {
         get { return m_bytesToLog; }
         set
         {
            // Zero and negative values are ignored and the previous count is kept. For example,
            // setting 0 while the count is 64 leaves 64 and raises no change event.
            if (m_bytesToLog != value && value > 0)
            {
               m_bytesToLog = value;
               RaisePropertyChanged(_bytesToLogArgs);
            }
         }
      }
      private static readonly PropertyChangedEventArgs _bytesToLogArgs = ObservableHelper.CreateArgs<LogSettingsViewModel>(x => x.BytesToLog);
      private int m_bytesToLog;

      public bool UsesPartialMessageLog
      {
         get { return m_usesPartialMessageLog; }
         set
         {
            if (m_usesPartialMessageLog != value)
            {
               m_usesPartialMessageLog = value;
               RaisePropertyChanged(_usesPartialMessageLogArgs);
            }
         }
      }
      private static readonly PropertyChangedEventArgs _usesPartialMessageLogArgs = ObservableHelper.CreateArgs<LogSettingsViewModel>(x => x.UsesPartialMessageLog);
      private bool m_usesPartialMessageLog;

      /// <summary>
      /// Set by LoadSettings from the log Type: only a SYSTEM log has levels.
      /// </summary>
      public bool HasLogLevels
      {
         get { return m_hasLogLevels; }
         set
         {
            if (m_hasLogLevels != value)
            {
               m_hasLogLevels = value;
               RaisePropertyChanged(_hasLogLevelsArgs);
            }
         }
      }
      private static readonly PropertyChangedEventArgs _hasLogLevelsArgs = ObservableHelper.CreateArgs<LogSettingsViewModel>(x => x.HasLogLevels);
      private bool m_hasLogLevels;

      /// <summary>
      /// Every defined member of LogSettingsBase.Levels, evaluated anew on each read.
      /// </summary>
      public IEnumerable<LogSettingsBase.Levels> LogLevels
      {
         get 
         { 
            return Enum.GetValues(
                  typeof(LogSettingsBase.Levels)).Cast<LogSettingsBase.Levels>(); 
         }
      }

      public LogSettingsBase.Levels SelectedLogLevel
      {
         get { return m_selectedLevel; }
         set 
         { 
            if (m_selectedLevel != value)
            {
               m_selectedLevel = value;
               RaisePropertyChanged(_selectedLevelArgs);
            }
         }
      }
      private static readonly PropertyChangedEventArgs _selectedLevelArgs = ObservableHelper.CreateArgs<LogSettingsViewModel>(x => x.SelectedLogLevel);
      private LogSettingsBase.Levels m_selectedLevel;

      #endregion

      /// <summary>
      /// Fixed at construction. It decides whether the notification child is aggregated, saved and
      /// loaded.
      /// </summary>
      public bool SupportsErrorNotification
      {
         get { return m_errNotify; }
         private set
         {
            if (m_errNotify != value)
            {
               m_errNotify = value;
               RaisePropertyChanged(_errNotifyArgs);
            }
         }
      }
      private static readonly PropertyChangedEventArgs _errNotifyArgs = ObservableHelper.CreateArgs<LogSettingsViewModel>(x => x.SupportsErrorNotification);
      private bool m_errNotify;

      private IAppliance m_appliance;
      private Func<LogSettingsBase> m_getLogSettings;

      private DirtyAggregator m_dirty;

      /// <summary>
      /// Copies the edit fields into the given settings. It is used both to build the outgoing
      /// request and, after a successful save, to update Model.
      /// </summary>
      public void SaveSettings(LogSettingsBase settings)
      {
         settings.NumFiles = NumLogFiles;
         settings.FileSize = LogFileSize;
         settings.Level = SelectedLogLevel;

         if (LogAll)
         {
            // Int32.MaxValue stands for logging every byte; LoadSettings turns it back into
            // LogAll.
            settings.BytesToLog = Int32.MaxValue;
         }
         else
         {
            settings.BytesToLog = BytesToLog;
         }

         settings.SMTPSettings = SMTPExportSettings.SaveSettings();
         settings.FTPSettings = FTPExportSettings.SaveSettings();

         if (SupportsErrorNotification)
         {
            settings.NotificationSettings = SMTPNotificationSettings.SaveSettings();
         }
         else
         {
            // Without error notification support, no notification settings are sent.
            settings.NotificationSettings = null;
         }
      }

      private void LoadSettings()
      {
         NumLogFiles = Model.NumFiles;
         LogFileSize = Model.FileSize;
         SelectedLogLevel = Model.Level;

         // AUDIT and SYSTEM logs have no partial message logging; every other Type has it.
         if (Model.Type == "AUDIT" || Model.Type == "SYSTEM")
         {
            UsesPartialMessageLog = false;
         }
         else 
         {
            UsesPartialMessageLog = true;
         }

         if (Model.Type == "SYSTEM")
         {
            HasLogLevels = true;
         }
         else 
         {
             HasLogLevels = false;
         }

         // This is the round trip with SaveSettings. A stored Int32.MaxValue gives LogAll true and
         // resets BytesToLog to 64, so unticking LogAll shows 64. Any smaller value, such as 256,
         // gives LogAll false and BytesToLog 256.
         if (Model.BytesToLog >= Int32.MaxValue)
         {
            LogAll = true;
            BytesToLog = 64;
         }
         else
         {
            LogAll = false;
            BytesToLog = Model.BytesToLog;
         }

         // If the child already holds this same object, its LoadSettings is called directly so its
         // fields are still refreshed. Otherwise the new object is assigned.
         if (SMTPExportSettings.Model != Model.SMTPSettings)
            SMTPExportSettings.Model = Model.SMTPSettings;
         else
            SMTPExportSettings.LoadSettings();
         
         if (FTPExportSettings.Model != Model.FTPSettings)
            FTPExportSettings.Model = Model.FTPSettings;
         else
            FTPExportSettings.LoadSettings();

         if (SupportsErrorNotification)
         {
            if (SMTPNotificationSettings.Model != Model.NotificationSettings)
               SMTPNotificationSettings.Model = Model.NotificationSettings;
            else
               SMTPNotificationSettings.LoadSettings();
         }
         else
         {
            // The notification child gets no model when notification is unsupported.
            SMTPNotificationSettings.Model = null;
         }

         // The setters above raise property changes, so the loaded state is marked clean
         // afterwards.
         IsDirty = false;
      }
       private int maxNumLogFiles = MAX_FILES;
       private int maxLogFileSize = MAX_FILE_SIZE;
   }
}
