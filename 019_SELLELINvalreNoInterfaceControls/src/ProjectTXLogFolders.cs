/*
 * Keeps a live view of a configuration's projects: Subscribe builds one TXLogFolders per project
 * and follows the project list's change events, and each TXLogFolders moves itself between this
 * collection and m_empty through its Occupied and Emptied events. Every TXLogFolders made here
 * sits in exactly one of the two lists until it is released, so bound views see only projects with
 * logged items. Unsubscribe releases both lists and the configuration, and Subscribe calls it
 * first when already subscribed.
 */
using SELLELIN.valreNo.EditModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// Lists the projects of a configuration that hold logged items, one TXLogFolders each; the
    /// level above TXLogFolders, kept the same way (projects with nothing logged wait in m_empty).
    /// </summary>
    public class ProjectTXLogFolders : ObservableCollection<TXLogFolders>
    {
        /// <summary>
        /// Kept so Unsubscribe can detach from the same Projects list; null while not subscribed.
        /// </summary>
        private Config m_config;

        private IList<TXLogFolders> m_empty = new List<TXLogFolders>();

        /// <summary>
        /// Guards Unsubscribe so a second call, or one before any Subscribe, does nothing.
        /// </summary>
        private bool m_subscribed = false;

        /// <summary>
        /// Any earlier configuration is released first. A null configuration changes nothing and
        /// returns false.
        /// </summary>
        public bool Subscribe(Config config)
        {
            if (config != null)
            {
                if (m_subscribed)
                    Unsubscribe();
                m_config = config;
                foreach (Project project in m_config.Projects)
                {
                    AddFolders(project);
                }
                m_config.Projects.CollectionChanged += Projects_CollectionChanged;
                m_subscribed = true;
                return true;
            }
            return false;
        }

        public void Unsubscribe()
        {
            if (m_subscribed)
            {
                // UnloadFolders detaches the handlers before each TXLogFolders is unsubscribed, so
                // no Emptied handler can change this collection while it is being enumerated here.
                foreach (TXLogFolders folders in this)
                {
                    UnloadFolders(folders);
                }
                this.Clear();
                foreach (TXLogFolders folders in m_empty)
                {
                    UnloadFolders(folders);
                }
                m_empty.Clear();
                m_config.Projects.CollectionChanged -= Projects_CollectionChanged;
                m_subscribed = false;
                m_config = null;
            }
        }

        private void FoldersOccupied(TXLogFolders folders)
        {
            m_empty.Remove(folders);
            Add(folders);
        }

        private void FoldersEmptied(TXLogFolders folders)
        {
            Remove(folders);
            m_empty.Add(folders);
        }

        private void Projects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A reset gives no list of old items, so everything is rebuilt from the current projects.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Unsubscribe sets m_config to null, so the configuration is kept in a local to
                // subscribe again.
                Config config = m_config;
                Unsubscribe();
                Subscribe(config);
                return;
            }

            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    Project project = item as Project;
                    if (project != null)
                        RemoveFolders(project);
                }
            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    Project project = item as Project;
                    if (project != null)
                        AddFolders(project);
                }
            }
        }

        private void AddFolders(Project project)
        {
            var folders = new TXLogFolders();
            folders.Subscribe(project);
            folders.Occupied += FoldersOccupied;
            folders.Emptied += FoldersEmptied;

            // A project with nothing logged yet starts in m_empty and reaches the visible list
            // only when its Occupied event fires.
            if (folders.Any())
                Add(folders);
            else
                m_empty.Add(folders);
        }

        private void RemoveFolders(Project project)
        {
            // The folders may be in either list, so the visible one is searched first and then
            // m_empty; matching is by project reference.
            var folders = this.FirstOrDefault(f => f.Project == project) ?? m_empty.FirstOrDefault(f => f.Project == project);
            if (folders != null)
            {
                UnloadFolders(folders);
                // Remove returns false when the folders were not visible, which means they are in
                // m_empty.
                if (!Remove(folders))
                    m_empty.Remove(folders);
            }
        }

        private void UnloadFolders(TXLogFolders folders)
        {
            folders.Occupied -= FoldersOccupied;
            folders.Emptied -= FoldersEmptied;
            folders.Unsubscribe();
        }
    }
}
