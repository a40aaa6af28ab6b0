/*
 * Wraps the licence info of one appliance. HandleLicenseExpiration warns and opens the licensing
 * screen once the licence has lapsed. HandleLicenseAgreements shows only the agreements not yet in
 * the licence record, throws if the user does not accept, and otherwise reports acceptance to the
 * appliance. ShowAgreements is shared with the read-only viewer; it loads the texts and shows them
 * as a modal overlay on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MvvmPearls.Threading;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Licensing;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Exceptions;
using SELLELIN.AppliancePluginLibrary.Licensing;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.ApplianceManager
{
    /// <summary>
    /// The licence of a loaded appliance: tells of an expired licence and has the user accept the
    /// legal agreements of the licensed options that the appliance has no acceptance record of.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        /// <summary>
        /// Maps each accepted agreement title to the user who accepted it; it is filled in here
        /// once the appliance confirms.
        /// </summary>
        private readonly LicenseRecord m_record;
        private readonly IAppliance m_appliance;

        public LicenseManager(LicenseInfo info, LicenseRecord record, IAppliance appliance)
        {
            Info = info;
            m_record = record;
            m_appliance = appliance;
        }

        public LicenseInfo Info { get; private set; }

        /// <summary>
        /// The expiry is compared with the appliance's clock, not this computer's.
        /// </summary>
        public void HandleLicenseExpiration()
        {
            if (Info.ExpirationTime < m_appliance.Status.CurrentTime)
            {
                ServicesContainer.MessageBox.Show(
                    string.Format("The licence of appliance {0} has expired. Install a new licence.", m_appliance.Name),
                    "Licence expired", MessageBoxButton.OK, MessageBoxImage.Warning);
                // FindOrOpen reuses a licensing screen that is already open instead of opening a
                // second one.
                Execute.OnUIThread(() => ServicesContainer.ScreenOverlays.FindOrOpen<LicenseScreen>(
                    new OverlayDetails(new LicensingComponent(m_appliance).View)));
            }
        }

        public void HandleLicenseAgreements()
        {
            HandleLicenseAgreements(Info);
        }

        /// <summary>
        /// Throws LicenseAgreementsCancelledException when the user declines.
        /// </summary>
        public void HandleLicenseAgreements(LicenseInfo info)
        {
            // Example: the options yield agreements X and Y, and X is already in AcceptedLicenses,
            // so only Y is shown; if both are recorded, the method returns at once.
            var agreements = m_appliance.Plugin.GetLegalAgreements(info.Options.Keys)
                .Where(a => !m_record.AcceptedLicenses.ContainsKey(a.Title)).ToList();
            if (!agreements.Any())
                return;

            bool? accepted = ShowAgreements(agreements, m_appliance, true);
            // Both false and null, a result with no choice, count as declined.
            if (accepted != true)
                throw new LicenseAgreementsCancelledException("The licence agreements were not accepted.");

            var titles = agreements.Select(a => a.Title).ToList();
            // The acceptance is sent with the current user's name; the record is only updated on a
            // successful response, so otherwise the same agreements come up again next time.
            var response = m_appliance.Comm.SendCommandAndWait(new AcceptLicensesCommand(titles, ServicesContainer.Session.Username));
            if (response != null && response.WasSuccessful())
                titles.ForEach(t => m_record.AcceptedLicenses[t] = ServicesContainer.Session.Username);
        }

        /// <summary>
        /// Shows the agreements of the current appliance to read, without accepting.
        /// </summary>
        public static void ShowLicenseAgreements()
        {
            IAppliance appliance = ServicesContainer.ApplianceManager.CurrentAppliance;
            if (appliance == null || appliance.Plugin == null)
            {
                ServicesContainer.MessageBox.Show("Load an appliance to view its licence agreements.", "Licence agreements");
                return;
            }
            // An appliance without licensing passes an empty option list to GetLegalAgreements.
            var options = appliance.Licensing != null ? appliance.Licensing.Info.Options.Keys : (IEnumerable<string>)new string[0];
            ShowAgreements(appliance.Plugin.GetLegalAgreements(options).ToList(), appliance, false);
        }

        private static bool? ShowAgreements(IList<LegalAgreement> agreements, IAppliance appliance, bool allowAccept)
        {
            string pluginFolder = ServicesContainer.PluginManager.GetPluginFolder(appliance.Plugin);
            // Each agreement loads its text from the platform data folder and the plugin's folder
            // before any UI is built.
            agreements.ToList().ForEach(a => a.Load(ServicesContainer.Main.PlatformDataFolder, pluginFolder));

            bool? accepted = null;
            // The result leaves the UI-thread closure through the captured variable and is read
            // from the control right after Show returns.
            Execute.OnUIThread(() =>
            {
                var control = new LegalAgreementControl() { Agreements = agreements };
                if (!allowAccept)
                    control.DisableAccept();
                IOverlay overlay = ServicesContainer.ModalOverlays.Create(new OverlayDetails(control));
                control.Overlay = overlay;
                ServicesContainer.ModalOverlays.Show(overlay);
                accepted = control.Accepted;
            });
            return accepted;
        }
    }
}
