/*
 * ShowLogin builds the view model over the shared session and closes the overlay when login
 * completes. TryLogout asks for confirmation, unloads the loaded appliances one at a time, and
 * only then logs out.
 */
using System.Linq;
using System.Threading.Tasks;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.ApplianceManager.Session;

namespace SELLELIN.ApplianceManager.ServiceImplementations
{
    /// <summary>
    /// Shows the login view as a modal overlay and ends the session once the loaded appliances are
    /// unloaded.
    /// </summary>
    public class LoginController : ILoginController
    {
        public bool ShowLogin()
        {
            var vm = new LoginViewModel() { Model = ServicesContainer.Session };
            var overlay = ServicesContainer.ModalOverlays.Create(new OverlayDetails(new LoginView()) { ViewModel = vm });
            // Login completion is what closes the overlay; otherwise it stays until the view
            // closes it.
            vm.LoginComplete += (s, e) => overlay.Close();
            ServicesContainer.ModalOverlays.Show(overlay);
            // Read after Show returns, so it is false when the overlay was closed without logging
            // in.
            return ServicesContainer.Session.IsLoggedIn;
        }

        public async Task<bool> TryLogout()
        {
            var loaded = ServicesContainer.ApplianceManager.Appliances.Where(app => app.IsLoaded).ToList();
            // The question is only asked when at least one appliance is loaded.
            if (loaded.Any() && !ServicesContainer.MessageBox.Query("Logging out closes the loaded appliances. Log out?", "Log out"))
                return false;

            foreach (var app in loaded)
            {
                // Unloads run one after another; the first failure stops here with the session
                // still logged in, and the appliances already unloaded stay unloaded.
                var result = await app.Unload.Start();
                if (!result.Successful)
                    return false;
            }

            ServicesContainer.Session.Logout();
            return true;
        }
    }
}
