/*
 * Covers ViewModel<T> model handling. Setting Model clears the old model, loads the new one and
 * mirrors a model collection into wrapper view models. Model changes mark the view model dirty
 * unless UpdatingModel is set or a significant property is excluded. ProtectModel edits a copy
 * while SavedModel keeps the original. The file also covers the two validation behaviors,
 * DefaultEditBehavior's copy and revert, and CollectionSynchronizer's matching of a wrapper added
 * ahead of its model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MvvmPearls.Utilities;
using MvvmPearls.ViewModels;
using MvvmPearls.ViewModels.Behaviors;
using Xunit;

namespace Program.Tests.Mvvm
{
    public class ViewModelTests
    {
        class Profile : INotifyPropertyChanged, ICloneable
        {
            public event PropertyChangedEventHandler PropertyChanged;
            string m_name;
            public string Name
            {
                get { return m_name; }
                set { m_name = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Name")); }
            }
            public ObservableCollection<string> Roles = new ObservableCollection<string>();
            public IEnumerable<string> ObsRoles { get { return Roles; } }
            /// <summary>
            /// Clone copies Name only, so the copy starts with empty Roles.
            /// </summary>
            public object Clone() { return new Profile { Name = Name }; }
        }

        class RoleViewModel : ViewModel<string> { }

        class ProfileViewModel : ViewModel<Profile>
        {
            public List<string> Calls = new List<string>();

            public ProfileViewModel()
            {
                // The collection is named by the ObsRoles property, which is also the key
                // GetWrappedCollection takes. Init runs for each wrapper created for a role, and
                // cleanup runs for each wrapper removed.
                WrapCollection<RoleViewModel, string>(p => p.ObsRoles, role => Calls.Add("init " + role.Model), role => Calls.Add("cleanup " + role.Model));
            }

            public IEnumerable<RoleViewModel> Roles { get { return GetWrappedCollection("ObsRoles").Cast<RoleViewModel>(); } }

            protected override void OnLoadModel() { Calls.Add("load " + (Model == null ? "null" : Model.Name)); }
            /// <summary>
            /// This runs while the old model is still in Model, which is why it can read
            /// Model.Name.
            /// </summary>
            protected override void OnClearModel() { Calls.Add("clear " + Model.Name); }
        }

        [Fact]
        public void SettingModelClearsOldLoadsNewAndWrapsItsCollection()
        {
            var vm = new ProfileViewModel();
            var first = new Profile { Name = "a" };
            first.Roles.Add("admin");
            vm.Model = first;
            vm.Model = new Profile { Name = "b" };

            // The order shows wrappers are built before OnLoadModel. On replacement, OnClearModel
            // runs before the old wrappers are cleaned up. The new profile has no roles, so Roles
            // ends empty.
            Assert.Equal(new[] { "init admin", "load a", "clear a", "cleanup admin", "load b" }, vm.Calls);
            Assert.Empty(vm.Roles);
        }

        [Fact]
        public void WrappedCollectionFollowsTheModelCollection()
        {
            var vm = new ProfileViewModel();
            var p = new Profile { Name = "a" };
            p.Roles.Add("admin");
            p.Roles.Add("user");
            vm.Model = p;

            // Insert and Remove on the model's ObservableCollection update the wrappers in place
            // and keep the model's order.
            p.Roles.Insert(1, "audit");
            p.Roles.Remove("admin");

            Assert.Equal(new[] { "audit", "user" }, vm.Roles.Select(r => r.Model));
            Assert.Contains("cleanup admin", vm.Calls);
        }

        [Fact]
        public void ModelChangesMarkDirtyExceptWhileUpdatingModel()
        {
            var vm = new ProfileViewModel { Model = new Profile { Name = "a" } };
            vm.UseDirty = true;
            // Cleared after UseDirty is turned on, so only the changes below are measured.
            vm.IsDirty = false;

            // While UpdatingModel is true, model notifications leave IsDirty unset.
            vm.UpdatingModel = true;
            vm.Model.Name = "sent";
            Assert.False(vm.IsDirty);

            vm.UpdatingModel = false;
            vm.Model.Name = "edited";
            Assert.True(vm.IsDirty);
        }

        [Fact]
        public void ProtectedModelIsEditedAsCopyAndReverted()
        {
            var saved = new Profile { Name = "a" };
            var vm = new ProfileViewModel { ProtectModel = true, Model = saved };

            vm.Model.Name = "b";
            // With ProtectModel set, Model is the working copy, while SavedModel and the
            // IModelWrapper view keep the untouched original.
            Assert.Same(saved, vm.SavedModel);
            Assert.Same(saved, ((IModelWrapper<Profile>)vm).Model);
            Assert.Equal("a", saved.Name);

            // RevertModel puts a fresh copy of the saved model in Model and clears IsDirty.
            vm.RevertModel();
            Assert.Equal("a", vm.Model.Name);
            Assert.NotSame(saved, vm.Model);
            Assert.False(vm.IsDirty);
        }

        [Fact]
        public void DirtyTrackingHonoursSignificantProperties()
        {
            var vm = new ProfileViewModel { Model = new Profile { Name = "a" } };
            // Once a significant property is registered, only changes to it set IsDirty;
            // DisplayName is not one.
            vm.RegisterSignificantProperty("Name");
            vm.DisplayName = "x";
            Assert.False(vm.IsDirty);
            vm.Model.Name = "b";
            Assert.True(vm.IsDirty);
        }

        [Fact]
        public void OnChangeValidationFollowsTheProperty()
        {
            var vm = new ProfileViewModel { Model = new Profile { Name = "ok" } };
            var validation = new OnChangeValidationBehavior<ProfileViewModel>(vm);
            // The rule reads Model.Name and is checked again on each Name change. The indexer
            // returns the message while the rule fails and null once it passes.
            validation.AddRule("Name", x => x.Model.Name, (string name) => !string.IsNullOrEmpty(name), "Name is required");

            Assert.True(validation.IsValid);
            vm.Model.Name = "";
            Assert.False(validation.IsValid);
            Assert.Equal("Name is required", validation["Name"]);
            vm.Model.Name = "again";
            Assert.Null(validation["Name"]);
        }

        [Fact]
        public void PropertyWithoutRulesHasNoError()
        {
            var vm = new ProfileViewModel { Model = new Profile { Name = "" } };
            var onChange = new OnChangeValidationBehavior<ProfileViewModel>(vm);
            onChange.AddRule("Name", x => x.Model.Name, (string name) => !string.IsNullOrEmpty(name), "Name is required");
            var onDemand = new OnDemandValidationBehavior<ProfileViewModel>(vm);
            onDemand.AddRule("Name", x => x.Model.Name, (string name) => !string.IsNullOrEmpty(name), "Name is required");

            // A property with no rules reports no error under either behavior. The on-demand
            // behavior still reports Name, which starts empty.
            Assert.False(onChange.HasPropertyError("DisplayName"));
            Assert.False(onDemand.HasPropertyError("DisplayName"));
            Assert.True(onDemand.HasPropertyError("Name"));
        }

        class Account : INotifyPropertyChanged, ICopyForEdit<Account>
        {
            public event PropertyChangedEventHandler PropertyChanged;
            string m_owner;
            public string Owner
            {
                get { return m_owner; }
                set { m_owner = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Owner")); }
            }
            /// <summary>
            /// Supplies the copy DefaultEditBehavior keeps and the means to copy values between
            /// instances.
            /// </summary>
            public Account CopyForEdit() { return new Account { Owner = Owner }; }
            public void CopyFrom(Account other) { Owner = other.Owner; }
            public void CopyTo(Account other) { other.Owner = Owner; }
        }

        class AccountViewModel : ViewModel<Account> { }

        [Fact]
        public void EditBehaviorRevertRestoresTheCopyAndIsCleanAgain()
        {
            var vm = new AccountViewModel { Model = new Account { Owner = "a" } };
            var edit = new DefaultEditBehavior<AccountViewModel, Account>(vm);
            // CopyModel takes the snapshot that Revert restores. IsDirty is cleared afterwards so
            // the edit below is the only change.
            edit.CopyModel();
            edit.IsDirty = false;

            vm.Model.Owner = "b";
            Assert.True(edit.IsDirty);
            // Puts the snapshot's Owner back into Model and leaves the behavior clean.
            edit.Revert();

            Assert.Equal("a", vm.Model.Owner);
            Assert.False(edit.IsDirty);
        }

        [Fact]
        public void SynchronizerMatchesPendingWrapperWithArrivingModel()
        {
            var parent = new Profile { Name = "p" };
            var wrappers = new ObservableCollection<RoleViewModel>();
            // Update fills wrappers from the current, empty ObsRoles. The two nulls pass no init
            // or cleanup callbacks.
            var sync = new CollectionSynchronizer<Profile, RoleViewModel, string>(parent, p => p.ObsRoles, wrappers, null, null);
            sync.Update();
            var pending = new RoleViewModel { Model = "new" };
            // Adds a wrapper whose model is not yet in the parent collection; IsNew stays true
            // until a matching item arrives.
            sync.Add(pending);
            Assert.True(sync.IsNew(pending));

            // When "new" appears in Roles, the synchronizer reuses the pending wrapper rather than
            // creating another, so wrappers holds just that one.
            parent.Roles.Add("new");

            Assert.Same(pending, wrappers.Single());
            Assert.False(sync.IsNew(pending));
        }
    }
}
