/*
 * Pairs two LogSettingsViewModel instances and reports their combined dirty state through one
 * DirtyAggregator. The IDirty members forward directly to the aggregator. Dispose releases the
 * aggregator first, then both children.
 */
using System;
using MvvmPearls.Utilities;
using SELLELIN.AppliancePluginLibrary.Appliance;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings
{
   /// <summary>
   /// The log settings screen's view model: the system log settings (with error notification) and
   /// the audit log settings of the appliance's configuration, dirty when either is.
   /// </summary>
   public class CombinedLogSettingsViewModel : IDirty, IDisposable
   {
      private readonly DirtyAggregator m_dirty = new DirtyAggregator();

      public CombinedLogSettingsViewModel(IAppliance app)
      {
         // Each child receives a lambda, so app.Config is read whenever the lambda is invoked, not
         // once here.
         SystemLogSettings = new LogSettingsViewModel(app, () => app.Config.SystemLogSettings, true);
         AuditLogSettings = new LogSettingsViewModel(app, () => app.Config.AuditLogSettings);

         // Both children must be registered here, or IsDirty and IsDirtyChanged would miss changes
         // in the unregistered one.
         m_dirty.Add(SystemLogSettings);
         m_dirty.Add(AuditLogSettings);
      }

      public LogSettingsViewModel SystemLogSettings { get; private set; }

      public LogSettingsViewModel AuditLogSettings { get; private set; }

      #region IDirty

      public bool IsDirty
      {
         get { return m_dirty.IsDirty; }
         // A set is passed to the aggregator, which decides how it reaches the children.
         set { m_dirty.IsDirty = value; }
      }

      public bool SupportsPropertyChanged
      {
         get { return m_dirty.SupportsPropertyChanged; }
      }

      public event EventHandler IsDirtyChanged
      {
         add { m_dirty.IsDirtyChanged += value; }
         remove { m_dirty.IsDirtyChanged -= value; }
      }

      #endregion

      public void Dispose()
      {
         // The aggregator is disposed before the children it watches.
         m_dirty.Dispose();
         SystemLogSettings.Dispose();
         AuditLogSettings.Dispose();
      }
   }
}
