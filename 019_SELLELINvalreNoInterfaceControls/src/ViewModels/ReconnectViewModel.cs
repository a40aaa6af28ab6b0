/*
 * Shows a live countdown and status text while an appliance reconnection runs, driven by the
 * reconnection service it is given. The constructor sets a one-second interval and subscribes to
 * the service's events, and each tick recomputes TimeDisplay from Remaining and State. The
 * disconnect command is enabled only while no connection attempt is in progress. Because automatic
 * requery is off, it is refreshed explicitly when an attempt begins or ends.
 */
using System;
using System.Windows.Input;

using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.InterfaceControls.Services;

namespace SELLELIN.valreNo.InterfaceControls.ViewModels
{
    public class ReconnectViewModel : ViewModelBase
    {
        private IReconnectionControlService m_appliance;
        public bool AutoReconnect;

        public ReconnectViewModel(IReconnectionControlService appliance)
        {
            m_appliance = appliance;
            m_appliance.Interval = TimeSpan.FromSeconds(1);
            m_appliance.IntervalElapsed += Reconnect_IntervalElapsed;
            m_appliance.BeginConnect += Reconnect_BeginConnect;
            m_appliance.EndConnect += Reconnect_EndConnect;
            m_disconnectCmd = new RelayCommand(param => m_appliance.EndReconnect(), param => !m_appliance.Connecting);
            // With requery off, CanExecute is checked again only when BeginConnect or EndConnect
            // calls Invalidate.
            m_disconnectCmd.InvalidateOnCommandRequery = false;

            // The text is filled once here so the view has something to show before the first
            // tick.
            TimeDisplay = GetDisplayString(m_appliance.Remaining);
        }

        private void Reconnect_IntervalElapsed(object sender, EventArgs e)
        {
            TimeDisplay = GetDisplayString(m_appliance.Remaining);
        }

        private string GetDisplayString(TimeSpan left)
        {
            // Minutes come from the truncated total, so hours fold into minutes, while seconds are
            // the 0-59 component. Example: 90 s gives 1 and 30, shown as "1 minute 30 seconds"; 45
            // s gives 0 minutes and just "45 seconds".
            double minutes = Math.Truncate(left.TotalMinutes);
            double seconds = left.Seconds;
            string minString = (minutes == 1) ? "minute" : "minutes";
            string secString = (seconds == 1) ? "second" : "seconds";
            string duration;
            if (minutes > 0)
                duration = string.Format("{0} {1} {2} {3}", minutes, minString, seconds, secString);
            else
                duration = string.Format("{0} {1}", seconds, secString);

            switch (m_appliance.State)
            {
                case ReconnectionState.Waiting:
                    return string.Format("The appliance should be available in {0}.", duration);
                case ReconnectionState.Connecting:
                    return "Attempting to connect to appliance... please wait";
                case ReconnectionState.WaitingToConnect:
                    return string.Format("Next connection attempt in {0}.", duration);
                case ReconnectionState.Aborting:
                    return "Aborting reconnect attempt...";
                case ReconnectionState.Completed:
                    return "Connection restored!";
            }

            // Any state not listed above yields null.
            return null;
        }

        private void Reconnect_BeginConnect(object sender, EventArgs e)
        {
            m_disconnectCmd.Invalidate();
        }

        void Reconnect_EndConnect(object sender, EventArgs e)
        {
            m_disconnectCmd.Invalidate();
        }

        public ICommand DisconnectCmd
        {
            get
            {
                return m_disconnectCmd;
            }
        }
        RelayCommand m_disconnectCmd;

        #region Properties
        private string m_reason;
        /// <summary>
        /// Set from outside and exposed for display; the change notification is raised only when
        /// the value actually changes.
        /// </summary>
        public string Reason
        {
            get
            {
                return m_reason;
            }
            set
            {
                if (m_reason != value)
                {
                    m_reason = value;
                    OnPropertyChanged("Reason");
                }
            }
        }

        private string m_timeDisplay;
        public string TimeDisplay
        {
            get
            {
                return m_timeDisplay;
            }
            set
            {
                if (m_timeDisplay != value)
                {
                    m_timeDisplay = value;
                    OnPropertyChanged("TimeDisplay");
                }
            }
        }
        #endregion
    }
}
