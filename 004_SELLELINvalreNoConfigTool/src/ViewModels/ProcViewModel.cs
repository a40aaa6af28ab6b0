/*
 * Wraps one proc schema as an item in a list owned by a ProcManager, so that the user can pick a
 * single proc. Selecting an item clears the Selected flag on every other item in the manager's
 * ProcList and passes this item's schema path to the manager. Views bound to Selected follow these
 * changes through PropertyChanged. All items are linked only through the manager they share.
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
    public class ProcViewModel : ConfigObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every sibling item. SelectProc walks its ProcList to keep only this item
        /// selected.
        /// </summary>
        public ProcManager procManager;
        private bool selected;

        /// <summary>
        /// The schema this item stands for. Its Name becomes the item's Name, and its Path is what
        /// SelectProc passes to the manager.
        /// </summary>
        public UISchema ProcSchema;

        private ICommand _selectProcCommand = null;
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

        #region ProcViewModel Constructor
        /// <summary>
        /// procSchema must not be null, because its Name is read here to set the item's Name.
        /// </summary>
        public ProcViewModel(UISchema procSchema, ProcManager procManager)
        {
            this.ProcSchema = procSchema;
            this.procManager = procManager;
            this.Name = procSchema.Name;
        }
        #endregion


        #region SelectProcCommand
        public ICommand SelectProcCommand
        {
            get
            {
                // The command is built on first access and cached, so bindings always get the same
                // instance. Its can-execute delegate reads CanSelectProcExecute, which is always
                // true.
                return _selectProcCommand ?? (_selectProcCommand = new CommandHandler(() => SelectProc(),
                                                                                        () => CanSelectProcExecute));
            }
        }

        public bool CanSelectProcExecute
        {
            get { return true; }
        }

        public void SelectProc()
        {
            // Every other item that is still marked selected is cleared, and the manager is told
            // this item's schema path. This item's own Selected flag is left as it is.
            foreach (ProcViewModel vm in procManager.ProcList)
            {
                if (vm != this && vm.Selected == true)
                {
                    vm.Selected = false;
                }
                if (vm == this)
                {
                    procManager.SetSelectedProc(ProcSchema.Path, TransactionManager.SType.OUTGOING);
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
