/*
 * Shows "Log in" or the logged-in user, and switches when the session raises IsLoggedInChanged; a
 * click calls TryLogout or ShowLogin depending on the current state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.ApplianceManager.Session;

namespace SELLELIN.ApplianceManager.Controls
{
    /// <summary>
    /// Status bar button showing who is logged in; a click logs in, or out when logged in.
    /// </summary>
    public class SessionButton : Button
    {
        public SessionButton()
        {
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If the session is not registered yet, the handler stays attached and tries again on
            // the next Loaded.
            if (ServicesContainer.Session == null)
                return;
            // Detached so the session subscription below is made once, even if the button is
            // loaded again.
            Loaded -= OnLoaded;
            // The update is posted to the button's dispatcher, so it runs on the UI thread
            // whichever thread raised the event.
            ServicesContainer.Session.IsLoggedInChanged += (s, args) => Dispatcher.BeginInvoke(new Action(Update));
            Update();
        }

        private void Update()
        {
            var session = ServicesContainer.Session;
            if (session.IsLoggedIn)
                Content = new ShowUserControl() { DataContext = session };
            else
                Content = "Log in";
        }

        protected override void OnClick()
        {
            base.OnClick();
            // The task returned by TryLogout is not awaited, so OnClick returns before the logout
            // finishes.
            if (ServicesContainer.Session.IsLoggedIn)
                ServicesContainer.Login.TryLogout();
            else
                ServicesContainer.Login.ShowLogin();
        }
    }
}
