/*
 * Presents a list of locks with a checkbox per row and, on Unlock, sends the checked ones as one
 * unlock command before closing its host pane. LoadLocks fills the list with LockEntry items built
 * from each lock's name and type text. OnUnlock walks the list's generated row containers in the
 * visual tree, reads each row's checkbox, maps the container back to its item index and rebuilds a
 * Lock from that entry. Select all and clear all use the same walk, and OnUnlock and OnCancel both
 * end by closing Host.
 */
namespace SELLELIN.valreNo.InterfaceControls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using SELLELIN.Controls.ViewPaneLibrary;
    using SELLELIN.valreNo.EditModel.EditCommands;
    using SELLELIN.valreNo.EditModel.Comm;

    /// <summary>
    /// Interaction logic for ClearLocks.xaml
    /// </summary>
    public partial class ClearLocks : UserControl, IPaneContent
    {
        #region Constructors
        public ClearLocks()
        {
            InitializeComponent(); 
        }

        #endregion

        /// <summary>
        /// Focus is set here rather than in the constructor because the Unlock element can only
        /// take keyboard focus once the control is loaded into the tree.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Unlock.Focus();
        }

        #region IPaneContent Interface

        /// <summary>
        /// Gets or sets the host pane of the control
        /// </summary>
        public ViewPane Host { get; set; }


        /// <summary>
        /// Gets or sets communication object
        /// </summary>
        public ICommClient Comm { get; set; }
        #endregion

        #region Public members

        /// <summary>Function to load the locks in the list view
        /// </summary>
        public void LoadLocks(IList<Lock> locks)
        {
            // Items are appended, not replaced, so a second call lists each lock again. The lock's
            // Name goes into the entry's Path, and the enum value's text goes into LockType, which
            // CreateLockForEntry later parses back.
            foreach (Lock l in locks)
            {
                LockEntry lockEntry = new LockEntry(l.Name, l.Type.ToString());
                lockEntries.Items.Add(lockEntry);
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Depth-first search of the visual subtree below obj that returns the first CheckBox met
        /// in child order, or null when there is none. Only descendants are tested, not obj itself.
        /// </summary>
        private CheckBox GetCheckBox(DependencyObject obj)
        {
            int children = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < children; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is CheckBox)
                {
                    return child as CheckBox;
                }
                CheckBox box = GetCheckBox(child);
                if (box != null)
                {
                    return box;
                }
            }
            return null;
        }

        /// <summary>
        /// Same depth-first search, here for the first VirtualizingStackPanel below the list, which
        /// holds the row containers. It returns null before the list's template has been applied,
        /// and callers then skip the row walk.
        /// </summary>
        private DependencyObject GetStackPanel(DependencyObject parent)
        {
            int children = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < children; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is VirtualizingStackPanel)
                {
                    return child;
                }
                DependencyObject obj = GetStackPanel(child);
                if (obj != null)
                {
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds a Lock from the entry at index by parsing its LockType text back into the enum,
        /// so the text must be a name that the enum's ToString produced, or Enum.Parse throws. It
        /// returns null when the item is not a LockEntry.
        /// </summary>
        private Lock CreateLockForEntry(int index)
        {
            // The caller takes index from the container generator, so it is an index into
            // Items.
            LockEntry lockEntry = lockEntries.Items[index] as LockEntry;
            if (lockEntry != null)
            {
                return new Lock((LockType)System.Enum.Parse(typeof(LockType), lockEntry.LockType), lockEntry.Path);
            }
            return null;
        }
        #endregion

        #region Event handlers
        private void OnUnlock(object sender, RoutedEventArgs e)
        {
            DependencyObject stackPanel = GetStackPanel(lockEntries);
            if (stackPanel != null)
            {
                List<Lock> locks = new List<Lock>();
                int children = VisualTreeHelper.GetChildrenCount(stackPanel);
                // When the panel virtualizes, it may hold containers for only part of the rows,
                // and child i is then not item i, so each container's item index is looked up.
                for (int i = 0; i < children; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(stackPanel, i);
                    CheckBox box = GetCheckBox(child);
                    // IndexFromContainer returns -1 for a child that is not a container of this
                    // list, and the index check below filters that case out.
                    int index = lockEntries.ItemContainerGenerator.IndexFromContainer(child);
                    if (box != null && box.IsChecked == true && index >= 0)
                    {
                        Lock createdLock = CreateLockForEntry(index);
                        if (createdLock != null)
                        {
                            locks.Add(createdLock);
                        }
                    }
                }

                // Nothing is sent when no communication object is set or no box is checked. The
                // command goes out with null for the remaining arguments, and the pane closes in
                // either case.
                if (Comm != null && locks.Count > 0)
                {
                    UnlockCommand command = new UnlockCommand();
                    command.Locks = locks;
                    Comm.SendCommandAsync(command, null, null, null); 
                }
            }

            Host.Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Host.Close();
        }

        /// <summary>
        /// Checks each checkbox found among the panel's current children, so only rows whose
        /// containers exist at that moment are changed.
        /// </summary>
        private void SelectAll(object sender, RoutedEventArgs e)
        {
            DependencyObject stackPanel = GetStackPanel(lockEntries);
            if (stackPanel != null)
            {
                int children = VisualTreeHelper.GetChildrenCount(stackPanel);
                for (int i = 0; i < children; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(stackPanel, i);
                    CheckBox box = GetCheckBox(child);
                    if (box != null)
                    {
                        box.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of SelectAll: it unchecks the boxes it finds in the same way.
        /// </summary>
        private void ClearAll(object sender, RoutedEventArgs e)
        {
            DependencyObject stackPanel = GetStackPanel(lockEntries);
            if (stackPanel != null)
            {
                int children = VisualTreeHelper.GetChildrenCount(stackPanel);
                for (int i = 0; i < children; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(stackPanel, i);
                    CheckBox box = GetCheckBox(child);
                    if (box != null)
                    {
                        box.IsChecked = false;
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// This class contains the information needed for an entry in the lock list
    /// </summary>
    public class LockEntry
    {
        #region Public properties

        /// <summary>
        /// Gets and sets the path
        /// </summary>
        public string Path
        {
            get { return m_path; }
            set { m_path = value; }
        }

        /// <summary>
        /// Gets and sets the lock type
        /// </summary>
        public string LockType
        {
            get { return m_lockType; }
            set { m_lockType = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new instance of <see cref="LockEntry"/>.
        /// </summary>
        /// <param name="path">Lock path</param>
        /// <param name="lockType">Lock Type</param>
        public LockEntry(string path, string lockType)
        {
            // The strings are stored as given. A null lockType would make Enum.Parse in
            // CreateLockForEntry throw.
            m_path = path;
            m_lockType = lockType;
        }
        #endregion

        #region Private members

        private string m_path;
        private string m_lockType;
        #endregion
    }
}
