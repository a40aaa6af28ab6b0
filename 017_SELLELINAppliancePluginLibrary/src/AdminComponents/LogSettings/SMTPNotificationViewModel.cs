/*
 * Edits log error notification settings: whether notification is on, the minimum minutes between
 * notifications and the maximum number of messages to send. The SMTP details are handled by a
 * nested SMTPExportViewModel. LoadSettings copies a LogNotificationSettings model into these
 * properties, or uses defaults when there is no model. SaveSettings builds a new model from the
 * properties and then reloads it. Changes that make the nested view model dirty are passed up to
 * this one.
 */
using MvvmPearls.Threading;
using MvvmPearls.Utilities;
using MvvmPearls.ViewModels;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using System.ComponentModel;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings {
    public class SMTPNotificationViewModel : ViewModel<LogNotificationSettings> {
        /// <summary>
        /// These bounds are exposed through the Min/Max properties below for the view to use. The
        /// setters do not clamp, so an out-of-range value is stored as given.
        /// </summary>
        public const int MIN_NOTIFICATION_MINUTES = 1;
        public const int MAX_NOTIFICATION_MINUTES = 10080;
        public const int MIN_MESSAGES = 1;
        public const int MAX_MESSAGES = 5000;

        /// <summary>
        /// The change args are built once per type and reused on every property change.
        /// </summary>
        private static PropertyChangedEventArgs _enableArgs = ObservableHelper.CreateArgs<SMTPNotificationViewModel>(x => x.EnableErrorNotification);
        private bool m_enable;

        private static PropertyChangedEventArgs _minutesBetweenNotificationArgs = ObservableHelper.CreateArgs<SMTPNotificationViewModel>(x => x.MinMinutesBetweenNotification);
        private int m_minutesBetweenNotification;

        private static PropertyChangedEventArgs _maxMsgsArgs = ObservableHelper.CreateArgs<SMTPNotificationViewModel>(x => x.MaxMessagesToSend);
        private int m_maxMsgs;

        private IAppliance m_appliance;

        private DirtyAggregator m_dirty;

        public SMTPNotificationViewModel(IAppliance appliance) {
            m_appliance = appliance;

            // HideEnable is set because the enable switch lives on this view model;
            // EnableErrorNotification pushes its value into EnableSMTPExport.
            SMTPSettings = new SMTPExportViewModel(appliance, this) {
                HideEnable = true,
            };

            m_dirty = new DirtyAggregator();
            m_dirty.Add(SMTPSettings);
            // This handler only ever sets IsDirty to true. The nested view model becoming clean
            // does not clear IsDirty here; only LoadSettings does.
            m_dirty.IsDirtyChanged += (s, e) => {
                if (m_dirty.IsDirty)
                    IsDirty = true;
            };

            UseDirty = true;
        }

        public void Init() {
            SMTPSettings.Init();
        }

        protected override void OnLoadModel() {
            base.OnLoadModel();
            LoadSettings();
        }

        public void LoadSettings() {
            // A non-null model means notification is enabled. A null model means disabled, with
            // defaults of 60 minutes and 50 messages.
            if (Model != null) {
                EnableErrorNotification = true;
                MinMinutesBetweenNotification = Model.Period;
                MaxMessagesToSend = Model.MaxMessages;
                // When the nested view model already holds this same SMTP model, it is reloaded
                // explicitly instead of being reassigned.
                if (SMTPSettings.Model != Model.SMTPSettings)
                    SMTPSettings.Model = Model.SMTPSettings;
                else
                    SMTPSettings.LoadSettings();
            }
            else {
                EnableErrorNotification = false;
                MinMinutesBetweenNotification = 60;
                MaxMessagesToSend = 50;
                if (SMTPSettings.Model != null)
                    SMTPSettings.Model = null;
                else
                    SMTPSettings.LoadSettings();
            }
            // IsDirty is cleared after all the assignments above, so a freshly loaded state counts
            // as unchanged.
            IsDirty = false;
        }

        public LogNotificationSettings SaveSettings() {
            // Returns null both when notification is off and when no SMTP profile is selected; in
            // either case Model is left untouched.
            if (!EnableErrorNotification || SMTPSettings.SelectedSMTPProfile == null)
                return null;

            var settings = new LogNotificationSettings(MinMinutesBetweenNotification, MaxMessagesToSend, SMTPSettings.SaveSettings());

            // The new settings become the model and are reloaded, leaving the view model clean.
            Model = settings;
            LoadSettings();

            return settings;
        }

        public bool EnableErrorNotification {
            get { return m_enable; }
            set {
                if (m_enable != value) {
                    m_enable = value;
                    // Keeps the nested SMTP export enabled state in step with this switch.
                    SMTPSettings.EnableSMTPExport = m_enable;
                    RaisePropertyChanged(_enableArgs);
                }
            }
        }
        public int MinNotificationMinutes {
            get { return MIN_NOTIFICATION_MINUTES; }
        }
        public int MaxNotificationMinutes {
            get { return MAX_NOTIFICATION_MINUTES; }
        }
        public int MinMinutesBetweenNotification {
            get { return m_minutesBetweenNotification; }
            set {
                if (m_minutesBetweenNotification != value) {
                    m_minutesBetweenNotification = value;
                    RaisePropertyChanged(_minutesBetweenNotificationArgs);
                }
            }
        }

        public int MinAllowedMaxMessages { get { return MIN_MESSAGES; } }
        public int MaxAllowedMaxMessages { get { return MAX_MESSAGES; } }
        public int MaxMessagesToSend {
            get { return m_maxMsgs; }
            set {
                if (m_maxMsgs != value) {
                    m_maxMsgs = value;
                    RaisePropertyChanged(_maxMsgsArgs);
                }
            }
        }

        public SMTPExportViewModel SMTPSettings { get; private set; }
    }
}
