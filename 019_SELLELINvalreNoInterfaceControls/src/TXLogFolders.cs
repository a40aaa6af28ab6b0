/*
 * Tracks one log folder per adapter of a project and exposes as its own items only the folders
 * that currently hold something, parking the rest in m_empty. Each folder's Occupied and Emptied
 * events move it between the two lists. This collection raises its own Occupied and Emptied when
 * its visible count changes from zero to non-zero and back. Subscribe builds the folders from the
 * project's adapters and follows later adapter additions, removals and resets; Unsubscribe
 * detaches every folder in both lists.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace SELLELIN.valreNo.InterfaceControls
{
    public class TXLogFolders : ObservableCollection<TXLogFolder>
    {
        public Project Project { get; set; }

        public string Name { get { return Project.Name; } }

        /// <summary>
        /// Folders whose adapter currently has nothing logged; kept subscribed so they can move
        /// into the visible list once an item appears.
        /// </summary>
        private IList<TXLogFolder> m_empty = new List<TXLogFolder>();

        private bool m_subscribed = false;


        public event Action<TXLogFolders> Occupied;

        public event Action<TXLogFolders> Emptied;

        private void FireOccupied()
        {
            if (Occupied != null)
                Occupied(this);
        }

        private void FireEmptied()
        {
            if (Emptied != null)
                Emptied(this);
        }


        /// <summary>
        /// Returns false and changes nothing for a null project; otherwise it replaces any earlier
        /// subscription and returns true.
        /// </summary>
        public bool Subscribe(Project project)
        {
            if (project != null)
            {
                if (m_subscribed)
                    Unsubscribe();
                Project = project;
                foreach (Adapter adapter in Project.Adapters)
                {
                    AddFolder(adapter);
                }
                Project.Adapters.CollectionChanged += Adapters_CollectionChanged;
                m_subscribed = true;
                return true;
            }
            return false;
        }

        public void Unsubscribe()
        {
            if (m_subscribed)
            {
                // UnloadFolder detaches this collection's handlers before the folder unsubscribes.
                // As a result, the folder's Emptied does not reach FolderEmptied and does not
                // alter this collection while it is being enumerated.
                foreach (TXLogFolder folder in this)
                {
                    UnloadFolder(folder);
                }
                // Taken before Clear so Emptied fires only if visible folders existed.
                bool occupied = Count > 0;
                this.Clear();
                if (occupied)
                    FireEmptied();
                foreach (TXLogFolder folder in m_empty)
                {
                    UnloadFolder(folder);
                }
                m_empty.Clear();
                Project.Adapters.CollectionChanged -= Adapters_CollectionChanged;
                m_subscribed = false;
                Project = null;
            }
        }


        private void FolderOccupied(TXLogFolder folder)
        {
            // Checked before Add so Occupied fires only for the first visible folder.
            if (Count == 0)
                FireOccupied();

            m_empty.Remove(folder);
            Add(folder);
        }

        private void FolderEmptied(TXLogFolder folder)
        {
            Remove(folder);
            m_empty.Add(folder);

            if (Count == 0)
                FireEmptied();
        }

        private void Adapters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                Project project = Project;
                Unsubscribe();
                Subscribe(project);
                return;
            }

            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    Adapter adapter = item as Adapter;
                    if (adapter != null)
                        RemoveFolder(adapter.Name);
                }
            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    Adapter adapter = item as Adapter;
                    if (adapter != null)
                        AddFolder(adapter);
                }
            }
        }

        private void AddFolder(Adapter adapter)
        {
            // The folder is filled before the handlers are attached, so its initial Occupied is
            // not heard here; Any decides which list it starts in.
            var folder = new TXLogFolder();
            folder.Subscribe(adapter);
            folder.Occupied += FolderOccupied;
            folder.Emptied += FolderEmptied;

            if (folder.Any())
            {
                if (Count == 0)
                    FireOccupied();
                Add(folder);
            }
            else
            {
                m_empty.Add(folder);
            }
        }

        /// <summary>
        /// Adapters are matched by Name, first among the visible folders and then among the empty
        /// ones. Handlers are detached before Remove so the folder's own Emptied cannot push it
        /// into m_empty.
        /// </summary>
        private void RemoveFolder(string name)
        {
            var folder = this.FirstOrDefault(f => f.Name == name);
            if (folder != null)
            {
                UnloadFolder(folder);
                if (Remove(folder))
                {
                    // Emptied fires only when this removal left no visible folders.
                    if (!this.Any())
                        FireEmptied();
                }
            }
            else
            {
                folder = m_empty.FirstOrDefault(f => f.Name == name);
                if (folder != null)
                {
                    UnloadFolder(folder);
                    m_empty.Remove(folder);
                }
            }
        }

        private void UnloadFolder(TXLogFolder folder)
        {
            folder.Occupied -= FolderOccupied;
            folder.Emptied -= FolderEmptied;
            folder.Unsubscribe();
        }
    }
}
