/*
 * Builds a WPF tree from the configuration inside the constructor. Each project becomes a
 * top-level item holding one item per adapter, then a Message Paths group. Each adapter holds a
 * Triggers group and then an Endpoints group. Each trigger lists one item per message path link,
 * and that item's only child is a CMessagePathLinkView bound to a view model made from the trigger
 * and the link. The control keeps no reference to the config, so nothing here updates the tree
 * afterwards.
 */
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.valreNoManager.Configuration_Overview
{
    /// <summary>
    /// The Configuration Overview pane of the dashboard: the appliance's projects with their
    /// adapters, each adapter's triggers (with the message paths each trigger starts) and endpoints,
    /// and each project's message paths. The tree is built once from the configuration handed in.
    /// </summary>
    public partial class ConfigOverviewCtrl : UserControl
    {
        public ConfigOverviewCtrl(Config config)
        {
            // InitializeComponent must run first because it creates overviewTree, which the loop
            // below fills.
            InitializeComponent();

            // A null config leaves the tree empty rather than throwing.
            if (config == null)
                return;

            foreach (Project project in config.Projects)
            {
                // Only project items start expanded; adapter, trigger, group and link items keep
                // the TreeViewItem default of collapsed.
                TreeViewItem projectItem = new TreeViewItem { Header = project.Name, IsExpanded = true };
                foreach (Adapter adapter in project.Adapters)
                {
                    TreeViewItem adapterItem = new TreeViewItem { Header = adapter.Name };
                    TreeViewItem triggersItem = new TreeViewItem { Header = "Triggers" };
                    foreach (Trigger trigger in adapter.Triggers)
                    {
                        TreeViewItem triggerItem = new TreeViewItem { Header = trigger.Name };
                        foreach (CMessagePathLink link in trigger.MessagePathLinks)
                        {
                            CMessagePathLinkView linkView = new CMessagePathLinkView();
                            linkView.DataContext = new CMessagePathLinkViewModel(trigger, link);
                            // The collection initializer Items = { linkView } adds to the new
                            // item's existing Items collection, so the link view is that item's
                            // single child, shown when the item is expanded under the link's
                            // MessagePathPath header.
                            triggerItem.Items.Add(new TreeViewItem { Header = link.MessagePathPath, Items = { linkView } });
                        }
                        triggersItem.Items.Add(triggerItem);
                    }
                    TreeViewItem endpointsItem = new TreeViewItem { Header = "Endpoints" };
                    foreach (Endpoint endpoint in adapter.Endpoints)
                    {
                        endpointsItem.Items.Add(new TreeViewItem { Header = endpoint.Name });
                    }
                    // The Triggers and Endpoints groups are added even when empty, so every
                    // adapter shows both, in this order.
                    adapterItem.Items.Add(triggersItem);
                    adapterItem.Items.Add(endpointsItem);
                    projectItem.Items.Add(adapterItem);
                }
                // The Message Paths group is added after the adapter loop, so it is always the
                // last child of its project.
                TreeViewItem pathsItem = new TreeViewItem { Header = "Message Paths" };
                foreach (MessagePath path in project.MessagePaths)
                {
                    pathsItem.Items.Add(new TreeViewItem { Header = path.Name });
                }
                projectItem.Items.Add(pathsItem);
                overviewTree.Items.Add(projectItem);
            }
        }
    }
}
