/*
 * Wraps one database table schema as an item in a list owned by a DBTableManager, so that the user
 * can pick a single table. Selecting an item clears the Selected flag on every other item in the
 * manager's DBTableList and passes this item's schema path to the manager. Views bound to Selected
 * follow these changes through PropertyChanged. All items are linked only through the manager they
 * share.
 */
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.ViewModels
{
    public class DBTableViewModel : ConfigObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every sibling item. SelectTable walks its DBTableList to keep only this item
        /// selected.
        /// </summary>
        public DBTableManager dbTableManager;
        private bool selected;

        /// <summary>
        /// The schema this item stands for. Its Name becomes the item's Name, and its Path is what
        /// SelectTable passes to the manager.
        /// </summary>
        public UISchema DBTableSchema;

        private ICommand _selectTableCommand = null;
        private ICommand _deleteCommand = null;

        public event PropertyChangedEventHandler PropertyChanged = null;
        public bool Selected
        {
            get { return selected; }
            set
            {
                // PropertyChanged fires on every assignment, even when the value has not changed.
                selected = value;
                OnPropertyChanged("Selected");
            }
        }
        protected void OnPropertyChanged(string propName)
        {
            // The handler is copied into a local before the null check, so a subscriber that
            // detaches between the check and the call cannot turn the invocation into a null call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propName));
        }

        #region DBTableViewModel Constructor
        /// <summary>
        /// dbTableSchema must not be null, because its Name is read here to set the item's Name.
        /// </summary>
        public DBTableViewModel(UISchema dbTableSchema, DBTableManager dbTableManager)
        {
            this.DBTableSchema = dbTableSchema;
            this.dbTableManager = dbTableManager;
            this.Name = dbTableSchema.Name;
        }
        #endregion


        #region SelectTableCommand
        public ICommand SelectTableCommand
        {
            get
            {
                // The command is built on first access and cached, so bindings always get the same
                // instance. Its can-execute delegate reads CanSelectTableExecute, which is always
                // true.
                return _selectTableCommand ?? (_selectTableCommand = new CommandHandler(() => SelectTable(),
                                                                                        () => CanSelectTableExecute));
            }
        }

        public bool CanSelectTableExecute
        {
            get { return true; }
        }

        public void SelectTable()
        {
            // Every other item that is still marked selected is cleared, and the manager is told
            // this item's schema path. This item's own Selected flag is left as it is.
            foreach (DBTableViewModel vm in dbTableManager.DBTableList)
            {
                if (vm != this && vm.Selected == true)
                {
                    vm.Selected = false;
                }
                if (vm == this)
                {
                    dbTableManager.SetSelectedTable(DBTableSchema.Path, TransactionManager.SType.OUTGOING);
                }
                else if (vm.Selected)
                {
                    vm.Selected = false;
                }
            }
        }

        #endregion

        #region DeleteCommand
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new CommandHandler(() => Delete(), () => CanDeleteExecute));
            }
        }

        public bool CanDeleteExecute
        {
            get { return true; }
        }


        public void Delete()
        {
        }

        private void PerformDelete(string delType, string delName, EditCommand cmd, int stopCountCheck)
        {
        }

        private void DeleteCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
        }
        #endregion

    }
}
