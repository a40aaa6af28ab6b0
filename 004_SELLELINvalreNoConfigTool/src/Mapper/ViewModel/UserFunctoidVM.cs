/*
 * Edits and debugs one user-defined functoid by wrapping its map in a UniDirMapVM. The first
 * constructor edits with debugging off. The other two set Scope and FunctoidPath for debugging
 * before Init runs. Name, description and password are buffered in fields: ending an edit writes
 * them to the functoid, and cancelling reloads them from it. Validation covers the name, the map's
 * connections, recursion and the password. The view model reloads itself when the config reports
 * an edit to a functoid of the same name, unless an edit is in progress. Debug events from the
 * appliance are filtered by Scope, and values under FunctoidPath are passed to the map with that
 * prefix removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
    public class UserFunctoidVM: ViewModelBase, IQueryService
    {
        private UIConfig m_config;
        private bool m_new;
        private bool m_hasPassword;
        private string m_password;
        private MapElementViewModel m_input;
        private MapElementViewModel m_output;
        private IApplianceInfoService m_appliance;
        private string m_name;
        private string m_desc;
        private bool m_debugging;

        /// <summary>
        /// Editing constructor: debugging is off, so no appliance debug subscription is made even
        /// after Appliance is set.
        /// </summary>
        public UserFunctoidVM(UIConfig config, UserFunctoid functoid, bool newFunctoid, string password)
        {
            Init(config, functoid, newFunctoid, password);
            DisplayName = Functoid.Name;
            Debugging = false;
        }

        /// <summary>
        /// Scope is set before Init because Init copies it into Map.Scope. The instance name and
        /// functoidFlag are appended to funcPath to form the prefix that UpdateWithDebugValues
        /// strips from debug keys.
        /// </summary>
        public UserFunctoidVM(UIConfig config, UserFunctoid functoid, string mapPath, string funcPath, string instName, string title, string password)
        {
            Scope = mapPath;
            FunctoidPath = funcPath + instName + functoidFlag;
            Init(config, functoid, false, password);
            Map.FunctoidPath = FunctoidPath;
            Title = title;
            DisplayName = string.Format("{0} : {1}", Scope, title);
            Map.DisplayName = Title;
            Debugging = true;
        }

        public UserFunctoid Functoid { get; private set; }
        public UniDirMapVM Map { get; private set; }
        public string Scope { get; private set; }
        public string FunctoidPath { get; private set; }
        public string Title { get; private set; }

        /// <summary>
        /// Same as the public debug constructor, except that funcPath is used as the full
        /// FunctoidPath with nothing appended.
        /// </summary>
        internal UserFunctoidVM(UIConfig config, UserFunctoid functoid, string mapPath, string funcPath, string title, string password)
        {
            Scope = mapPath;
            FunctoidPath = funcPath;
            Init(config, functoid, false, password);
            Map.FunctoidPath = FunctoidPath;
            Title = title;
            DisplayName = string.Format("{0} : {1}", Scope, title);
            Map.DisplayName = Title;
            Debugging = true;
        }

        /// <summary>
        /// A functoid with a non-empty stored password only opens when the same password is
        /// supplied. Otherwise InvalidOperationException is thrown before Functoid or Map is set.
        /// An unprotected functoid accepts any password argument.
        /// </summary>
        private void Init(UIConfig config, UserFunctoid functoid, bool newFunctoid, string password)
        {
            New = newFunctoid;
            m_config = config;
            m_config.UserFunctoidEdited += OnUserFunctoidEdited;
            if (!string.IsNullOrEmpty(functoid.Password) && functoid.Password != password)
            {
                throw new InvalidOperationException("Incorrect password supplied.");
            }
            Functoid = functoid;
            Map = new UniDirMapVM(m_config);
            // Queries raised by the map go to Query on this view model, which passes them on to
            // this view model's own query service.
            Map.QueryBehavior.QueryService = this;
            Map.NotifyBehavior.Notify += OnMapNotify;
            Map.Scope = Scope;
            Map.Load(functoid.map);
            Map.DebugComplete += (sender, args) => OnDebugComplete(sender, args);
            var edit = new DataEditBehavior(this);
            var validation = new ValidationBehavior(this);

            EditBehavior = edit;
            ValidationBehavior = validation;
            NotifyBehavior = new NotifyBehavior(this);
            QueryBehavior = new QueryBehavior(this);
            SyncBehavior = new SyncBehavior(this);

            edit.OnBeginEdit = OnBeginEdit;
            edit.OnCancelEdit = OnCancelEdit;
            edit.OnEndEdit = OnEndEdit;

            validation.RegisterValidation("Name", ValidateName);
            validation.RegisterValidation(ValidateFunctoid);
            validation.RegisterValidation(ValidateNoRecursion);
            validation.RegisterValidation("Password", ValidatePassword);

            // The sync registrations link the map's GettingDebugValues and AllowDebugRequest to
            // the properties of the same name here, and the edit behavior's IsEditing to
            // CanEditName.
            SyncBehavior.RegisterSyncObject("map", Map);
            SyncBehavior.RegisterSync("map", "GettingDebugValues", "GettingDebugValues");
            SyncBehavior.RegisterSync("map", "AllowDebugRequest", "AllowDebugRequest");

            SyncBehavior.RegisterSyncObject("edit", edit);
            SyncBehavior.RegisterSync("edit", "IsEditing", "CanEditName");

            // Runs last so the buffered name, description and password start from the loaded
            // functoid.
            RestoreSettings();
        }

        /// <summary>
        /// Removes the config subscription made in Init.
        /// </summary>
        protected override void OnDispose()
        {
            m_config.UserFunctoidEdited -= OnUserFunctoidEdited;
        }

        /// <summary>
        /// The reload happens only when the name matches, the config holds that functoid and no
        /// edit is open. An edit in progress is not overwritten. The change is not applied later,
        /// once the edit ends.
        /// </summary>
        private void OnUserFunctoidEdited(object sender, UserFunctoidArgs e)
        {
            UserFunctoid func;
            if (e.FunctoidName == Name)
            {
                if (m_config.UserFunctoids.TryGetValue(e.FunctoidName, out func))
                {
                    if (!EditBehavior.IsEditing)
                    {
                        Functoid = func;
                        RestoreSettings();
                        Map.Load(func.map);
                        Map.OnRequestUpdate();
                    }
                }
            }
        }

        private void OnMapNotify(object sender, NotifyEventArgs e)
        {
            NotifyBehavior.OnNotify(e.Success, e.Reason, e.Message);
        }

        /// <summary>
        /// Returns false when no query service is attached, so questions from the map count as
        /// declined.
        /// </summary>
        public bool Query(QueryType type, string reason, string message)
        {
            return QueryBehavior.QueryService != null && QueryBehavior.QueryService.Query(type, reason, message);
        }

        #region Properties
        /// <summary>
        /// Is this a new functoid or are we editing an existing one
        /// </summary>
        public bool New
        {
            get
            {
                return m_new;
            }
            // CanEditName is also raised because it depends on New.
            private set
            {
                if (m_new != value)
                {
                    m_new = value;
                    OnPropertyChanged("New");
                    OnPropertyChanged("CanEditName");
                }
            }
        }
        /// <summary>
        /// has this functoid been password protected
        /// </summary>
        public bool HasPassword
        {
            get
            {
                return m_hasPassword;
            }
            set
            {
                if (m_hasPassword != value)
                {
                    m_hasPassword = value;
                    OnPropertyChanged("HasPassword");
                }
            }
        }
        /// <summary>
        /// Suffix that the public debug constructor adds after the instance name in FunctoidPath.
        /// </summary>
        const string functoidFlag = ".I#";
        /// <summary>
        /// the password to enter the functoid
        /// </summary>
        public string Password
        {
            get
            {
                return m_password;
            }
            set
            {
                if (m_password != value)
                {
                    m_password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// True only for a new functoid while an edit is open. It is the one case in which the Name
        /// setter accepts a value.
        /// </summary>
        public bool CanEditName
        {
            get
            {
                return New && EditBehavior.IsEditing;
            }
        }

        /// <summary>
        /// Built on first access as a non-array string parameter "In1" in the input column and put
        /// into edit mode. First throws if DataTypes holds no STRING type.
        /// </summary>
        public MapElementViewModel InputParam
        {
            get
            {
                if (m_input == null)
                {
                    //create the parameter that will be added to the input column
                    //this will be removable by the user
                    UserFunctoidSchemaEntry input = new UserFunctoidSchemaEntry(
                        new FunctoidParm("In1", MapElementViewModel.DataTypes.First(dt => dt.BaseType == Config.BaseType.STRING), false)
                    );
                    //create the actual item and wrap it in the view model, stored up here as a member
                    //so we can know when it has been removed from the displayed column
                    MapElement elem = Map.CreateElement(Map.InputItemsCol, input, ItemValueType.SchemaEntry);
                    m_input = new MapElementViewModel(elem);
                    m_input.Column = Map.InputItemsCol;
                    m_input.IsArray = false;
                    m_input.ArraySize = 1;
                    //make sure we are editing
                    m_input.EditBehavior.Edit();
                }
                return m_input;
            }
        }

        /// <summary>
        /// Same as InputParam, except that it is "Out1" in the output column with ArraySize set to
        /// int.MaxValue.
        /// </summary>
        public MapElementViewModel OutputParam
        {
            get
            {
                if (m_output == null)
                {
                    //create the parameter that will be added to the output column
                    //this will be removable by the user
                    UserFunctoidSchemaEntry input = new UserFunctoidSchemaEntry(
                        new FunctoidParm("Out1", MapElementViewModel.DataTypes.First(dt => dt.BaseType == Config.BaseType.STRING), false)
                    );
                    //create the actual item and wrap it in the view model, stored up here as a member
                    //so we can know when it has been removed from the displayed column
                    MapElement elem = Map.CreateElement(Map.OutputItemsCol, input, ItemValueType.SchemaEntry);
                    m_output = new MapElementViewModel(elem);
                    m_output.Column = Map.OutputItemsCol;
                    m_output.IsArray = false;
                    m_output.ArraySize = int.MaxValue;
                    //make sure we are editing
                    m_output.EditBehavior.Edit();
                }
                return m_output;
            }
        }
        #endregion Properties

        #region Edit

        private bool OnBeginEdit()
        {
            Map.EditBehavior.BeginEdit();
            return true;
        }

        private bool OnCancelEdit()
        {
            Map.EditBehavior.CancelEdit();
            RestoreSettings();
            return true;
        }

        /// <summary>
        /// The map's edit is ended first, then the buffered settings are written to Functoid. The
        /// title becomes "Scope:Name", or just the name when there is no Scope. Clearing New then
        /// turns off name editing.
        /// </summary>
        private bool OnEndEdit()
        {
            Map.EditBehavior.EndEdit();
            SaveSettings(Functoid);
            if (string.IsNullOrEmpty(Scope))
            {
                DisplayName = Functoid.Name;
            }
            else
            {
                DisplayName = string.Format("{0}:{1}", Scope, Functoid.Name);
            }
            New = false;
            return true;
        }

        /// <summary>
        /// When HasPassword is false, the password is set to null, which removes any protection
        /// from the functoid.
        /// </summary>
        private void SaveSettings(UserFunctoid functoid)
        {
            functoid.SetName(m_name);
            functoid.SetDescription(m_desc);
            if (HasPassword)
            {
                functoid.Password = Password;
            }
            else
            {
                functoid.Password = null;
            }
        }

        /// <summary>
        /// m_name is set directly because the Name setter ignores values unless the functoid is
        /// new. A null or empty stored password means no protection.
        /// </summary>
        private void RestoreSettings()
        {
            m_name = Functoid.Name;
            OnPropertyChanged("Name");
            Description = Functoid.Description;
            if (string.IsNullOrEmpty(Functoid.Password))
            {
                HasPassword = false;
                Password = null;
            }
            else
            {
                HasPassword = true;
                Password = Functoid.Password;
            }
        }

        /// <summary>
        /// Builds a clone of Functoid with the edited map, parameters taken from that map, an
        /// updated schema and the buffered settings. The Functoid property is not reassigned.
        /// </summary>
        public UserFunctoid CreateEditFunctoid()
        {
            UserFunctoid func = (UserFunctoid)Functoid.Clone();
            func.map = Map.CreateEditedMap();
            GenerateParameters(func);
            func.UpdateSchema();
            SaveSettings(func);
            return func;
        }

        /// <summary>
        /// Input and output lists are rebuilt from the map's elements whose ValueType is not
        /// Parameter. An input named like an earlier one is skipped, but outputs are not checked
        /// for duplicates. For an array element, the first dimension of the copied type becomes
        /// int.MaxValue for inputs and 1 for outputs. For example, an input typed with ArrayDims
        /// [10] becomes [int.MaxValue] on the copy.
        /// </summary>
        private void GenerateParameters(UserFunctoid functoid)
        {
            functoid.Inputs.Clear();
            functoid.Outputs.Clear();
            foreach (MapElement elem in functoid.map.MapElements)
            {
                if (elem.ValueType != ItemValueType.Parameter)
                {
                    //need a unique copy so that array dimension changes don't hurt the original schema
                    DataType elemtype = (DataType)elem.Type.Clone();
                    //if it is an input add it to the function inputs
                    if (elem.Input)
                    {
                        //ignore duplicates
                        if (!functoid.Inputs.Any(item => item.Name == elem.Name))
                        {
                            //if this is an array make sure it is variable (it is on the source side)
                            if (elem.Type.ArrayDims != null)
                            {
                                elemtype.ArrayDims[0] = int.MaxValue;
                            }
                            functoid.Inputs.Add(new FunctoidParm(elem.Name, elemtype));
                        }
                    }
                    else
                    {
                        //if this is an array make sure it is fixed
                        if (elem.Type.ArrayDims != null)
                        {
                            elemtype.ArrayDims[0] = 1;
                        }
                        functoid.Outputs.Add(new FunctoidParm(elem.Name, elemtype));
                    }
                }
            }
        }

        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        #endregion

        #region service
        public IApplianceInfoService Appliance
        {
            get
            {
                return m_appliance;
            }
            // The DebugMapEvent subscription moves to the new appliance only while Debugging is
            // true. The map gets the appliance either way.
            set
            {
                if (m_appliance != value)
                {
                    if (m_appliance != null && Debugging)
                    {
                        m_appliance.DebugMapEvent -= OnDebug;
                    }
                    m_appliance = value;
                    Map.Appliance = m_appliance;
                    if (m_appliance != null && Debugging)
                    {
                        m_appliance.DebugMapEvent += OnDebug;
                    }
                    OnPropertyChanged("Appliance");
                }
            }
        }
        #endregion service

        #region Properties
        public string Name
        {
            get { return m_name; }
            // Values are ignored unless New is true, so an existing functoid keeps its name.
            set
            {
                if (New)
                {
                    if (value != m_name)
                    {
                        m_name = value;
                        OnPropertyChanged("Name");
                    }
                }
            }
        }

        public string Description
        {
            get { return m_desc; }
            set
            {
                if (m_desc != value)
                {
                    m_desc = value;
                    OnPropertyChanged("Description");
                }
            }
        }
        #endregion Properties

        #region validation

        /// <summary>
        /// Returns null when the name is valid, or else the first error message. The uniqueness
        /// checks run only when the name differs from the stored one, so an existing functoid is
        /// not reported as clashing with itself. A changed name must not match a user functoid in
        /// AppContainer.Config or any type FunctoidManager knows.
        /// </summary>
        public string ValidateName(ViewModelBase vm)
        {
            if (StringUtility.IsEmpty(Name))
            {
                return "No name specified for functoid.";
            }
            string reason;
            if (!Config.IsNameValid(Name, out reason))
            {
                return reason;
            }
            //if this is a new definition or the name changed, make sure it is not in use
            if (Name != Functoid.Name)
            {
                //check against user functoids
                if (AppContainer.Config.UserFunctoids.ContainsKey(Name))
                {
                    return "A user defined functoid with the specified name already exists.";
                }
                //check against builtin functoids
                if (FunctoidManager.Instance.GetType(Name) != null)
                {
                    return "Can't name a user functoid with a standard functoid name.";
                }
            }
            return null;
        }

        /// <summary>
        /// The map checks run first. After that, at least one element in the input column must
        /// reach, among its ItemsDF items, an item in an output column.
        /// </summary>
        public string ValidateFunctoid(ViewModelBase vm)
        {
            string error = ValidateFunctoidMap();
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            if (!Map.GetElementCollection(Map.GetInputColumn()).Any(
                    inputElem =>
                    inputElem.ItemsDF().Any(item => Map.IsOutputColumn(item.MapItem.Column))))
            {
                return "You must connect at least one input to an output.";
            }
            return null;
        }



        /// <summary>
        /// Runs the connection, element and functoid checks in that order and returns the first
        /// message that is not empty.
        /// </summary>
        private string ValidateFunctoidMap()
        {
            string error = Map.ValidateConnections(Map);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            error = Map.ValidateElements(Map);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            error = Map.ValidateFunctoids(Map);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            return null;
        }

        /// <summary>
        /// Each functoid in the map whose type name is a user functoid in the config is wrapped in
        /// a NavigableUserFunctoid. An error is returned if it has this functoid's name or if its
        /// IsConnected check finds a node with that name.
        /// </summary>
        public string ValidateNoRecursion(ViewModelBase vm)
        {
            foreach (NavigableUserFunctoid node in Map.Functoids.Where(func => m_config.UserFunctoids.ContainsKey(func.TypeName)).Select(func => new NavigableUserFunctoid(m_config, func.Functoid.LookUpType() as UserFunctoid)))
            {
                if (node.Functoid.Name == Name || node.IsConnected(fnode=>fnode.Functoid.Name==Name))
                {
                    return "This functoid is making a prohibited recursive functoid call. Please remove this call to continue.";
                }
            }
            return null;
        }

        /// <summary>
        /// Protection can't be on with an empty password. When HasPassword is off, Password is not
        /// checked.
        /// </summary>
        public string ValidatePassword(ViewModelBase vm)
        {
            if (HasPassword && string.IsNullOrEmpty(Password))
            {
                return "Password can't be blank. If you don't want to protect this functoid, uncheck the password protect box.";
            }
            return null;
        }

        #endregion validation

        #region Debug

        public bool Debugging
        {
            get { return m_debugging; }
            // Moves the appliance subscription the same way the Appliance setter does, so at most
            // one subscription follows the current pair of values.
            private set
            {
                if (m_debugging != value)
                {
                    if (m_debugging)
                    {
                        if (m_appliance != null)
                        {
                            m_appliance.DebugMapEvent -= OnDebug;
                        }
                    }
                    m_debugging = value;
                    if (m_debugging)
                    {
                        if (m_appliance != null)
                        {
                            m_appliance.DebugMapEvent += OnDebug;
                        }
                    }
                }
            }
        }

        public event EventHandler<DebugCompleteEventArgs> DebugComplete;

        public bool GettingDebugValues
        {
            get { return Map.GettingDebugValues; }
        }

        public bool AllowDebugRequest
        {
            // Debug requests are allowed only in a debugging instance and only while the map
            // allows them.
            get { return Debugging && Map.AllowDebugRequest; }
        }

        public bool ShowingDebug
        {
            get { return Map.ShowingDebug; }
        }

        public void RequestDebug()
        {
            Map.RequestDebug();
        }

        public void ClearDebug()
        {
            Map.ClearDebug();
        }

        /// <summary>
        /// Only events whose Path equals Scope are handled, so several instances can share one
        /// appliance. The map's debug state is unloaded after the values are applied.
        /// </summary>
        private void OnDebug(object sender, DebugMapEventArgs args)
        {
            if (args.Path == Scope)
            {
                UpdateWithDebugValues(args.Values);
                Map.UnloadDebug(true);
            }
        }

        /// <summary>
        /// Passes the map's completion on with this view model as the sender.
        /// </summary>
        private void OnDebugComplete(object sender, DebugCompleteEventArgs args)
        {
            if (DebugComplete != null)
            {
                DebugComplete(this, args);
            }
        }

        /// <summary>
        /// Keys under FunctoidPath are copied with that prefix removed. With FunctoidPath "X.I#",
        /// the key "X.I#Out1" becomes "Out1". Distinct keys with the same prefix stay distinct
        /// after it is removed, so Add never meets a duplicate. The full dictionary is passed on as
        /// well.
        /// </summary>
        public void UpdateWithDebugValues(Dictionary<string, string> values)
        {
            Dictionary<string, string> functoiddeb = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in values)
            {
                if (pair.Key.StartsWith(FunctoidPath))
                {
                    functoiddeb.Add(pair.Key.Substring(FunctoidPath.Length), pair.Value);
                }
            }
            Map.HandleMapResults(values, functoiddeb);
        }
        #endregion Debug
    }
}
