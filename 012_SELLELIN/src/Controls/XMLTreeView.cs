/*
 * Saves and restores the expanded and selected state of tree items as XML. Export walks the items
 * recursively and writes one TreeViewItem element per item, with Open and Selected attributes and
 * nested child elements. Import walks the saved elements alongside the live items, matching them
 * by position. When item containers are not yet generated, the work is postponed through
 * ItemContainerGenerator.StatusChanged handlers. Pending subtrees are kept in m_xmlData, keyed by
 * the generator being waited on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.Controls
{
    public class XMLTreeView : SELLELINTreeView, IXMLConvertable, IXMLExportable
    {
        public XMLTreeView()
            : base()
        {
        }
        #region IXMLExportable Members

        public System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            // The root element gets one child per top-level item, in Items order.
            XmlElement treeNode = doc.CreateElement("XMLTreeView");

            foreach (Object o in this.Items)
            {
                // An item may be a data object with a generated container, or it may be a
                // TreeViewItem itself. An item that is neither produces no element.
                DependencyObject d = this.ItemContainerGenerator.ContainerFromItem(o);

                if (d is TreeViewItem)
                {
                    treeNode.AppendChild(this.SaveItems(d as TreeViewItem, doc));
                }
                else if (o is TreeViewItem)
                {
                    treeNode.AppendChild(this.SaveItems(o as TreeViewItem, doc));
                }
            }

            return treeNode;
        }

        private XmlElement SaveItems(TreeViewItem container, XmlDocument doc)
        {
            XmlElement element = doc.CreateElement("TreeViewItem");

            // bool.ToString writes "True" or "False", which bool.Parse in LoadItems reads back.
            element.SetAttribute("Open", container.IsExpanded.ToString());
            element.SetAttribute("Selected", container.IsSelected.ToString());

            ItemContainerGenerator generator = container.ItemContainerGenerator;

            foreach (Object o in container.Items)
            {
                // Children of a collapsed or not-yet-shown item may have no container, so
                // ContainerFromItem gives null and only the TreeViewItem fallback applies.
                DependencyObject d = generator.ContainerFromItem(o);

                if (d is TreeViewItem)
                {
                    element.AppendChild(this.SaveItems(d as TreeViewItem, doc));
                }
                else if (o is TreeViewItem)
                {
                    element.AppendChild(this.SaveItems(o as TreeViewItem, doc));
                }
            }

            return element;
        }

        /// <summary>
        /// This method imports an XmlElement produced by IXMLExportable.Export() and turns that into a valid tree node and items.
        /// </summary>
        /// <param name="elem">The XmlElement which represents the tree node</param>
        public void Import(XmlElement elem)
        {
            // When the root containers are not ready, the element is stored and Import runs again
            // on the next status change. The loop below still runs now on whatever containers
            // already exist.
            if (this.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                m_treeNode = elem;
                ItemContainerGenerator.StatusChanged += WaitForTreeViewLoad;
            }
			
            // Clearing drops pending subtrees from an earlier import. Their handlers then find no
            // entry and simply unsubscribe.
            this.m_xmlData.Clear();

            // The first XML child goes to the first item, the second to the second, and so on.
            // When the XML children run out before the items do, the import stops.
            XmlNode treeNode = elem.FirstChild;

            foreach (Object o in this.Items)
            {
                if (treeNode == null)
                {
                    return;
                }

                DependencyObject d = this.ItemContainerGenerator.ContainerFromItem(o);

                if (d is TreeViewItem)
                {
                    this.LoadItems(d as TreeViewItem, treeNode);
                }

                if (o is TreeViewItem)
                {
                    this.LoadItems(o as TreeViewItem, treeNode);
                }

                treeNode = treeNode.NextSibling;
            }
        }

        private void WaitForTreeViewLoad(object sender, EventArgs e)
        {
            // Unsubscribing before calling Import again means a still-pending generator gets
            // exactly one fresh handler instead of stacking them.
            ItemContainerGenerator.StatusChanged -= WaitForTreeViewLoad;
            Import(m_treeNode);
        }

        private void LoadItems(TreeViewItem container, XmlNode treeNode)
        {
            XmlAttributeCollection attrs = treeNode.Attributes;

            // Both attributes must be present, or GetNamedItem returns null and reading Value
            // throws. Their text must parse as a boolean, so "true" and "True" both work.
            container.IsExpanded = bool.Parse(attrs.GetNamedItem("Open").Value);
            container.IsSelected = bool.Parse(attrs.GetNamedItem("Selected").Value);

            // Saved children are applied only under expanded items, so the saved child state of a
            // collapsed item is ignored.
            if (container.IsExpanded)
            {
                ItemContainerGenerator childGenerator = container.ItemContainerGenerator;
                if (childGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    // container contents aren't generated yet, so
                    // wait until they are and then continue processing this subtree.
                    m_xmlData.AddItem(childGenerator, new ItemData(treeNode, container));
                    childGenerator.StatusChanged += WaitForContainerLoad;
                }
                else
                {
                    XmlNode childNode = treeNode.FirstChild;

                    foreach (Object o in container.Items)
                    {
                        // Running out of XML children ends this level only, because the return
                        // leaves just this LoadItems call.
                        if (childNode == null)
                        {
                            return;
                        }

                        DependencyObject d = childGenerator.ContainerFromItem(o);

                        if (d is TreeViewItem)
                        {
                            this.LoadItems(d as TreeViewItem, childNode);
                        }
                        else if (o is TreeViewItem)
                        {
                            this.LoadItems(o as TreeViewItem, childNode);
                        }

                        childNode = childNode.NextSibling;
                    }
                }
            }
        }

        private void WaitForContainerLoad(object sender, EventArgs e)
        {
            // one of our child generators has finished its work.
            ItemContainerGenerator childGenerator = sender as ItemContainerGenerator;
            childGenerator.StatusChanged -= this.WaitForContainerLoad;

            List<ItemData> children;
            
            // No entry means a later Import cleared the pending list, so there is nothing left to
            // restore.
            if (!this.m_xmlData.TryGetValue(childGenerator, out children))
            {
                return;
            }

            // clean up our callback list
            this.m_xmlData.Remove(childGenerator);

            foreach(ItemData data in children)
            {
                // StatusChanged fires on any status change, not only on completion. LoadItems
                // therefore checks the status again, and queues the subtree again if its
                // containers are still not generated.
                this.LoadItems(data.item, data.node);
            }
        }

        /// <summary>
        /// Pairs a saved XML node with the container it belongs to, so the subtree can be resumed
        /// once that container's children exist.
        /// </summary>
        private struct ItemData
        {
            public XmlNode node;
            public TreeViewItem item;

            public ItemData(XmlNode n, TreeViewItem i)
            {
                this.node = n;
                this.item = i;
            }

        }

        /// <summary>
        /// Maps each child generator being waited on to a list of pending node and container pairs,
        /// allowing several entries per generator.
        /// </summary>
        private ListDictionary<ItemContainerGenerator, ItemData> m_xmlData = new ListDictionary<ItemContainerGenerator, ItemData>();

        #endregion
        /// <summary>
        /// Holds the element of a root-level Import deferred until the tree's own containers are
        /// generated.
        /// </summary>
        private XmlElement m_treeNode;
    }
}
