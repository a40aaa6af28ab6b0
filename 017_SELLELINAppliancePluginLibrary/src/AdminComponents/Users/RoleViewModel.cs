using System.ComponentModel;
using SELLELIN.valreNo.CommBase.Security;
using MvvmPearls.ViewModels;
using SELLELIN.Tools;
using MvvmPearls.ViewModels.Behaviors;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Users
{
    /// <summary>
    /// View model for a <see cref="Role"/>, indentified by the role name as a string
    /// </summary>
    public class RoleViewModel : ViewModel<string>
    {
        /// <summary>
        /// Cached once per type so each change notice reuses the same event args.
        /// </summary>
        private static PropertyChangedEventArgs _displayName = ObservableHelper.CreateArgs<RoleViewModel>(x => x.DisplayName);
        private static PropertyChangedEventArgs _roleName = ObservableHelper.CreateArgs<RoleViewModel>(x => x.RoleName);

        private SecurityDB m_security;
        private Role m_role;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoleViewModel"/> class.
        /// </summary>
        public RoleViewModel()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the security database instance for looking up the role.
        /// </summary>
        /// <value>The security database instance.</value>
        public SecurityDB SecurityDB
        {
            get 
            {
                return m_security; 
            }
            set
            {
                m_security = value;
                // The role can only be looked up once both the database and the model name are
                // set. Whichever arrives second does the lookup, here or in OnLoadModel.
                if ((m_security != null) && (this.Model != null))
                {
                    // When the name is not in the table, TryGetValue sets m_role to null, which
                    // clears any role found before.
                    m_security.Roles.TryGetValue(Model, out m_role);
                    RaisePropertyChanged(_displayName);
                    RaisePropertyChanged(_roleName);
                }
            }
        }

        /// <summary>
        /// Looks up the role for the loaded model.
        /// </summary>
        protected override void OnLoadModel()
        {
            if (m_security != null)
            {
                m_security.Roles.TryGetValue(Model, out m_role);
                // Notify both DisplayName and RoleName so bindings to either see the change.
                RaisePropertyChanged(_displayName);
                RaisePropertyChanged(_roleName);
            }
        }

        /// <summary>
        /// Gets the display name for the <see cref="Role"/>.
        /// </summary>
        /// <returns>The display name.</returns>
        public string RoleName
        {
            get
            {
                // Null until a security database and a matching model name have both been
                // supplied.
                if (m_role == null)
                {
                    return null;
                }

                return m_role.DisplayName;
            }
        }
    }
}
