using System.Threading.Tasks;

namespace SELLELIN.AppliancePluginLibrary
{
    /// <summary>
    /// Shows the login to the user and ends the session.
    /// </summary>
    public interface ILoginController
    {
        /// <summary>
        /// Ask the user for credentials and log in.
        /// </summary>
        /// <returns>True when the user logged in</returns>
        bool ShowLogin();

        /// <summary>
        /// Log out once the user agrees.
        /// </summary>
        /// <returns>True when the session ended</returns>
        Task<bool> TryLogout();
    }
}
