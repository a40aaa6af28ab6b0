/*
 * Saves and restores the expanded and selected state of a tree's items as nested XML elements.
 * Export walks the realized containers and writes one "TreeViewItem" element per item, nested like
 * the tree. Import matches XML children to items by position. Children of expanded items often
 * have no containers yet, so their XML nodes are parked in m_xmlData, keyed by generator. When a
 * generator raises StatusChanged, WaitForContainerLoad pulls those entries and retries LoadItems.
 * Import does the same at the root by keeping the element in m_treeNode.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using SELLELIN.Tools;
using XmlElement = SELLELIN.Tools.IXmlElement;

namespace SELLELIN.Controls
{
    public class XMLTreeView : SELLELINTreeView, IXMLConvertable, IXMLExportable
    {
        public XMLTreeView()
            : base() { }

        #region IXMLExportable

        public XmlElement Export(IXmlDocument doc)
        {
            // create an element uniquely identifying this viewgroup
            XmlElement viewElement = doc.CreateElement("XMLTreeView");

            // iterate over the list of stored items
            foreach (Object obj in Items)
            {
                // ContainerFromItem returns null for items whose container has not been generated.
                // In that case the item is exported only if it is itself a TreeViewItem.
                DependencyObject container = ItemContainerGenerator.ContainerFromItem(obj);
                if (container is TreeViewItem)
                {
                    // export the item
                    viewElement.AppendChild(SaveItems(container as TreeViewItem, doc));
                }
                else if (obj is TreeViewItem)
                {
                    viewElement.AppendChild(SaveItems(obj as TreeViewItem, doc));
                }
            }

            // return the completed element
            return viewElement;
        }

        /// <summary>
        /// Recursively builds one element per item. The booleans are written with ToString, giving
        /// "True" or "False", which LoadItems reads back with Boolean.Parse.
        /// </summary>
        private XmlElement SaveItems(TreeViewItem container, IXmlDocument doc)
        {
            //create an element for this item
            XmlElement treeElement = doc.CreateElement("TreeViewItem");
            // store the expanded state of the item
            treeElement.SetAttribute("Open", container.IsExpanded.ToString());
            // store the selected state of the item
            treeElement.SetAttribute("Selected", container.IsSelected.ToString());


            // Each item has its own generator for its children, so the lookup must use this item's
            // generator, not the tree's.
            ItemContainerGenerator icg = container.ItemContainerGenerator;
            foreach (Object obj in container.Items)
            {
                DependencyObject contained = icg.ContainerFromItem(obj);
                if (contained is TreeViewItem)
                {
                    // export the item
                    treeElement.AppendChild(SaveItems(contained as TreeViewItem, doc));
                }
                else if (obj is TreeViewItem)
                {
                    treeElement.AppendChild(SaveItems(obj as TreeViewItem, doc));
                }
            }

            return treeElement;
        }

        /// <summary>
        /// Child elements are matched to Items by index: the first child goes to the first item,
        /// and so on. The loop stops when the XML runs out, and extra XML children are ignored.
        /// </summary>
        public void Import(XmlElement elem)
        {
            // if the list containers are not already created we can not do anything and need to wait for that to happen
            if(ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                // The element is kept so WaitForTreeViewLoad can replay Import once the root
                // generator changes status.
                m_treeNode = elem;
                ItemContainerGenerator.StatusChanged += WaitForTreeViewLoad;
            }

            // clear the list
            m_xmlData.Clear();

            // iterate over the items in the XML and use them to fill the list
            IXmlNode child = elem.FirstChild;
            foreach (Object obj in Items)
            {
                if(child == null)
                {
                    break;
                }
                DependencyObject container = ItemContainerGenerator.ContainerFromItem(obj);
                if (container is TreeViewItem)
                {
                    // set up the item
                    LoadItems(container as TreeViewItem, child);
                }
                if(obj is TreeViewItem)
                {
                    LoadItems(obj as TreeViewItem, child);
                }
                // move to the next item
                child = child.NextSibling;
            }
        }

        /// <summary>
        /// Unsubscribes first, so the replayed Import can subscribe again if containers are still
        /// not ready.
        /// </summary>
        private void WaitForTreeViewLoad(object sender, EventArgs e)
        {
            ItemContainerGenerator.StatusChanged -= WaitForTreeViewLoad;
            Import(m_treeNode);
        }

        /// <summary>
        /// The attributes are applied before the children, because only an expanded item is
        /// searched for sub-items. Collapsed items keep any deeper XML unread.
        /// </summary>
        private void LoadItems(TreeViewItem container, IXmlNode treeNode)
        {
            // read the expanded state
            IXmlAttributeCollection atts = treeNode.Attributes;
            container.IsExpanded = Boolean.Parse(atts.GetNamedItem("Open").Value);
            // read the selected state
            container.IsSelected = Boolean.Parse(atts.GetNamedItem("Selected").Value);

            // if the item is expanded, look for subitems
            if (container.IsExpanded)
            {
                ItemContainerGenerator icg = container.ItemContainerGenerator;
                // Expanding an item does not create its child containers at once, so the work is
                // deferred until this generator raises StatusChanged.
                if(icg.Status != GeneratorStatus.ContainersGenerated)
                {
                    // Several pending nodes can share one generator, so entries are collected per
                    // generator and read back as a list.
                    m_xmlData.AddItem(icg, new ItemData(treeNode, container));
                    icg.StatusChanged += WaitForContainerLoad;
                }
                else
                {
                    IXmlNode child = treeNode.FirstChild;
                    foreach (Object obj in container.Items)
                    {
                        if(child == null)
                        {
                            break;
                        }
                        DependencyObject contained = icg.ContainerFromItem(obj);
                        if (contained is TreeViewItem)
                        {
                            // set up the item
                            LoadItems(contained as TreeViewItem, child);
                        }
                        else if (obj is TreeViewItem)
                        {
                            LoadItems(obj as TreeViewItem, child);
                        }
                        // move to the next item
                        child = child.NextSibling;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the first StatusChanged of a generator that has pending nodes. Each entry goes
        /// back through LoadItems, which checks the status again and queues the entry once more if
        /// containers are still missing.
        /// </summary>
        private void WaitForContainerLoad(object sender, EventArgs e)
        {
            ItemContainerGenerator icg = sender as ItemContainerGenerator;
            icg.StatusChanged -= WaitForContainerLoad;

            IList<ItemData> data;
            // Several subscriptions can exist for one generator. If an earlier call already took
            // and removed the entries, there is nothing left to do.
            if(!m_xmlData.TryGetValue(icg, out data))
            {
                return;
            }
            m_xmlData.Remove(icg);
            foreach(ItemData item in data)
            {
                LoadItems(item.item, item.node);
            }
        }

        /// <summary>
        /// Pairs a deferred XML node with the container it must be applied to.
        /// </summary>
        struct ItemData
        {
            public IXmlNode node;
            public TreeViewItem item;

            public ItemData(IXmlNode n, TreeViewItem i)
            {
                node = n;
                item = i;
            }
        }

        /// <summary>
        /// Holds pending restore work, keyed by the generator whose containers were not yet
        /// generated when LoadItems ran.
        /// </summary>
        private ListDictionary<ItemContainerGenerator, ItemData> m_xmlData = new ListDictionary<ItemContainerGenerator, ItemData>();

        /// <summary>
        /// The root element held back by Import until the tree's containers exist.
        /// </summary>
        private IXmlElement m_treeNode;
        #endregion
    }
}
