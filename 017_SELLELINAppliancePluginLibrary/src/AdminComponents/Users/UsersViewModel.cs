/*
 * Keeps a list of user view models in step with the appliance's security database. The model is
 * set once the appliance has loaded, either at construction or when the load operation finishes
 * successfully. The list is a wrapped collection over the database's user values, and each user
 * view model is given this parent and the appliance. Appliance events for created and deleted
 * users and for added and removed roles are moved onto the UI thread and applied to the model and
 * the list. Disposal unhooks all five handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmPearls.Commands;
using MvvmPearls.ViewModels;
using MvvmPearls.Metadata;
using MvvmPearls.Utilities;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools;
using MvvmPearls.Threading;
using System.Linq.Expressions;
using Execute = MvvmPearls.Threading.Execute;
using System.Windows;
using SELLELIN.Tools.Tasking;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Users
{
    public class UsersViewModel : ViewModel<SecurityDB>
    {
        IList<UserViewModel> m_users;
        WrappedCollection<SecurityDB, UserViewModel, User> m_userCol;
        IAppliance m_app;
        public UsersViewModel(IAppliance app)
        {
            m_users = new System.Collections.ObjectModel.ObservableCollection<UserViewModel>();
            m_app = app;
            ((OperationWithStatusBase)m_app.Load).Finished += new EventHandler<SELLELIN.Tools.EventArgs<SELLELIN.Tools.DataStructures.StatusResult>>(Appliance_Loaded);

            // The Finished handler is attached before IsLoaded is checked, so a load that
            // completes in between is still caught. If the appliance is already loaded, Init runs
            // right away.
            if (m_app.IsLoaded)
            {
                Init();
            }

            // These are the arguments for WrapCollection: the user values to track, the Users list
            // to fill, and a setup step that gives each user view model this parent and the
            // appliance.
            Expression<Func<SecurityDB, IEnumerable<User>>> expression = db => db.Users.Values;
            IList<UserViewModel> propertyViewModelCollection = Users;
            Action<UserViewModel> initialization 
                =  
                (UserViewModel user) => 
                {
                    user.Parent = this;
                    user.Appliance = m_app;
                };

            Action<UserViewModel> finalization = null;


            m_userCol = WrapCollection<
                UserViewModel, User>(
                    expression, propertyViewModelCollection, 
                    initialization, finalization
                    );

            app.UserCreated += new EventHandler<Appliance.UserCreatedEventArgs>(OnUserCreated);
            app.UserDeleted += new EventHandler<Appliance.UserDeletedEventArgs>(OnUserDeleted);
            app.RoleAdded += new EventHandler<Appliance.RoleAddedEventArgs>(OnRoleAdded);
            app.RoleRemoved += new EventHandler<Appliance.RoleRemovedEventArgs>(OnRoleRemoved);
        }

        void Appliance_Loaded(object sender, Tools.EventArgs<Tools.DataStructures.StatusResult> e)
        {
            if (e.Value.Successful)
            {

                // Init replaces the bound Model, so it is posted to the UI thread. A failed load
                // leaves the model unset.
                Execute.OnUIThread(Init);
            }
        }

        void Init()
        {
            this.Model = m_app.SecurityDatabase;
        }

        protected override void OnDispose()
        {
           base.OnDispose();
           // Unsubscribing with new delegate instances works because delegates compare equal by
           // target and method.
           m_app.UserCreated -= new EventHandler<Appliance.UserCreatedEventArgs>(OnUserCreated);
           m_app.UserDeleted -= new EventHandler<Appliance.UserDeletedEventArgs>(OnUserDeleted);
           m_app.RoleAdded -= new EventHandler<Appliance.RoleAddedEventArgs>(OnRoleAdded);
           m_app.RoleRemoved -= new EventHandler<Appliance.RoleRemovedEventArgs>(OnRoleRemoved);
           ((OperationWithStatusBase)m_app.Load).Finished -= new EventHandler<SELLELIN.Tools.EventArgs<SELLELIN.Tools.DataStructures.StatusResult>>(Appliance_Loaded);
           m_app = null;
        }

        void OnUserCreated(object sender, Appliance.UserCreatedEventArgs args)
        {
            Execute.OnUIThread( () =>
            {
                
                // The user goes into the model dictionary only if its name is new, but
                // m_userCol.Add runs either way.
                if (!Model.Users.ContainsKey(args.User.Name))
                {
                    Model.Users.Add(args.User.Name, args.User);
                }
                m_userCol.Add(args.User);
            });
        }
        void OnUserDeleted(object sender, Appliance.UserDeletedEventArgs args)
        {
            Execute.OnUIThread( delegate()
            {
                // A deletion event carries a user name. The dictionary entry is removed by that
                // key, and the matching view model is found by Model.Name before its User is
                // removed from the wrapped collection.
                Model.Users.Remove(args.User);
                UserViewModel user = m_users.FirstOrDefault(user1 => user1.Model.Name == args.User);
                if (user != null)
                {
                  m_userCol.Remove(user.Model);
                }
            });
        }
        void OnRoleAdded(object sender, Appliance.RoleAddedEventArgs args)
        {
           Execute.OnUIThread( () => 
           {
               User user;
               // Role changes apply only to users already in the model. Adding skips a role the
               // user already has, so a repeated event leaves only one copy.
               if (Model.Users.TryGetValue(args.User, out user))
               {
                   if (!user.Roles.Contains(args.Role))
                   {
                       user.Roles.Add(args.Role);
                   }
               }
            });
        }

        void OnRoleRemoved(object sender, Appliance.RoleRemovedEventArgs args)
        {
            Execute.OnUIThread( () => 
            {
                User user;
                if (Model.Users.TryGetValue(args.User, out user))
                {
                    user.Roles.Remove(args.Role);
                }
            });
        }

        public IList<UserViewModel> Users
        {
            get 
            { 
                return m_users; 
            }        
        }
        [Command]
        public void CreateUser()
        {
            // The new view model is not added to Users here; it gets the same parent and appliance
            // as wrapped users before Edit starts.
            UserViewModel newUser = new UserViewModel()
            {
                Parent = this,
                Appliance = m_app
            };
            newUser.Edit();
        }

        void initialization(UserViewModel user)
        {
            user.Parent = this;
            user.Appliance = m_app;
        }
    }
}
