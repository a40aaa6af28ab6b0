using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using log4net;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.valreNoManager.ViewModels;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// This view displays the Set Time - Administration item of the
    /// Time Management tree.
    /// </summary>
    public partial class TimeManagementSetTimeAdminView : UserControl
    {
        /// <summary>
        /// The time as set by the time selector controls.
        /// </summary>
        DateTime m_setTime = new DateTime();

        /// <summary>
        /// True if we are initializing the time.
        /// </summary>
        private bool m_bTimeInitialize;

        /// <summary>
        /// Hour as set by the time selector controls.
        /// </summary>
        private int m_hour;

        /// <summary>
        /// Minute as set by the time selector controls.
        /// </summary>
        private int m_minute;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public TimeManagementSetTimeAdminView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the window.
        /// </summary>
        public void Init()
        {
            DatePicker.Value = DateTime.Today;
            m_setTime = DateTime.Now;
            FillManualTimeControls();
        }
         
        /// <summary>
        /// Fills the time controls so the user can see what was last set.
        /// </summary>
        public void FillManualTimeControls()
        {
            //fill the date/time selection control
            m_bTimeInitialize = true;
            // Hours 0 to 11 give index 0 (AM) and 12 to 23 give index 1 (PM).
            int ind = m_setTime.Hour / 12;
            if (ind < 0 || ind >= TimeAMPM.Items.Count)
            {
                ind = 0;
            }
            // These assignments raise SelectionChanged; m_bTimeInitialize makes GetHours and
            // GetMinutes ignore them while filling.
            TimeAMPM.SelectedIndex = ind;

            TimeHour.Items.Clear();
            for (int i = 1; i <= 12; i++)
            {
                TimeHour.Items.Add(i.ToString("d2"));
            }

            // Map 24-hour time to a 12-hour display: 0 shows as 12, 13 as 1, 12 stays 12.
            if (m_setTime.Hour == 0)
            {
                ind = 12;
            }
            else if (m_setTime.Hour > 12)
            {
                ind = m_setTime.Hour - 12;
            }
            else
            {
                ind = m_setTime.Hour;
            }

            if (ind < 0 || ind > TimeHour.Items.Count)
            {
                ind = 0;
            }
            // The list holds "01" to "12", so hour h sits at index h - 1; 15:00 selects index 2
            // ("03").
            TimeHour.SelectedIndex = ind - 1;

            TimeMinute.Items.Clear();
            for (int i = 0; i < 60; i++)
            {
                TimeMinute.Items.Add(i.ToString("d2"));
            }

            // The minute list runs "00" to "59", so the index equals the minute.
            ind = m_setTime.Minute;
            if (ind < 0 || ind >= TimeMinute.Items.Count)
            {
                ind = 0;
            }
            TimeMinute.SelectedIndex = ind;

            m_bTimeInitialize = false;
        }

        private void TimeHour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
             GetHours();
        }

        private void GetHours()
        {
             if (!m_bTimeInitialize)
             {
                  // AM: hour 12 becomes 0; for example "12" AM is midnight.
                  if (TimeAMPM.SelectedIndex == 0)
                  {
                       m_hour = TimeHour.SelectedIndex + 1;
                       if (m_hour == 12)
                       {
                            m_hour = 0;
                       }
                  }
                  else
                  {
                       // PM: 12 is added, with "12" PM giving 12; for example "03" PM is 15.
                       m_hour = TimeHour.SelectedIndex + 1 + 12;
                       if (m_hour == 24)
                       {
                            m_hour = 12;
                       }
                  }
             }
        }

        private void TimeMinute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetMinutes();
        }

        private void GetMinutes()
        {
             if (!m_bTimeInitialize)
             {
                  m_minute = TimeMinute.SelectedIndex;
             }
        }

        /// <summary>
        /// Called when user clicks on the Current Time button.
        /// </summary>
        private void OnGetCurrentTime(object sender, RoutedEventArgs e)
        {
            Init();
        }

        /// <summary>
        /// Called when the user presses the set appliance time button.
        /// </summary>
        private void OnSetApplianceTime(object sender, RoutedEventArgs e)
        {
            //get the currently selected time
            GetSelectedTime();

            //send the time command
            EditTimeSettingsCommand cmd = new EditTimeSettingsCommand(
                App.CurAppliance.Config.TimeSyncSettings,
                TimeManagementSetTimeZoneAdminVM.TzIds[TimeManagementSetTimeZoneAdminVM.TzDisplayNames.IndexOf(App.CurAppliance.Config.CurrentTimezone)],
                App.CurAppliance.Config.DST,
                m_setTime);
            // Without a comm link the command is built but not sent, and no blocking is shown.
            if (App.CurAppliance.Comm != null)
            {
                //block
                App.MainWindow.StartBlocking("Setting the appliance time...");

                //send with error handling
                App.CurAppliance.Comm.SendCommandAsync(cmd, null, SetTimeFinished, Dispatcher);
            }
        }

        private void GetSelectedTime()
        {
            // Read the combo boxes again before building the time, because the handlers ignored
            // changes made while the controls were being filled.
            GetHours();
            GetMinutes();
            // Seconds are always zero; the date comes only from the picker and the hour and minute
            // from the combo boxes.
            m_setTime = new DateTime(DatePicker.Value.Value.Year, DatePicker.Value.Value.Month, DatePicker.Value.Value.Day, m_hour, m_minute, 0);
        }

        /// <summary>
        /// Called when the set time response is received.
        /// </summary>
        private void SetTimeFinished(CommandResponse resp, object contextObj)
        {
            // Stop blocking first, so the message box below is not shown behind the busy overlay.
            App.MainWindow.StopBlocking();
            if (resp != null && resp.Status == CommandResponse.CommandStatus.Success)
            {
                App.ShowMessageBox("Appliance time was set successfully.", "Information", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
            }
            //deal with failure
            else
            {
                // For a composite response the first entry is checked first, then the last entry's
                // status is reported.
                CompositeCommandResponse cr = resp as CompositeCommandResponse;
                if (cr != null)
                {
                    if (cr.Responses[0].Status != CommandResponse.CommandStatus.Success)
                    {
                        App.ShowMessageBox("Failed to stop appliance. Failure response = " + cr.Responses[0].Status, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    }
                    else
                    {
                        App.ShowMessageBox("Set appliance time failed." +
                                " Failure response = " + cr.Responses[cr.Responses.Count - 1].Status, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    }
                }
                else
                {
                    // A null or non-composite failed response is reported as an exception on the
                    // appliance.
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            }
        }

        private void DatePicker_OnSelectedDateChanged(object sender, RoutedPropertyChangedEventArgs<DateTime?> e)
        {     
            // Update the time if a date has been selected.
            this.m_setTime = this.DatePicker.Value ?? DateTime.Now;
        }   
    }
}
