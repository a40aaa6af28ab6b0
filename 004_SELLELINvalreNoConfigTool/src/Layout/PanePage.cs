namespace SELLELIN.valreNo.ConfigTool.Layout
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Xml;

    using SELLELIN.Controls.ViewPaneLibrary;
    using SELLELIN.Tools;
    using SELLELIN.valreNo.ConfigTool.Content;

    /// <summary>
    /// Encapsulates a single space for viewing and manipulating a project.
    /// </summary>
    public class PanePage : UserControl, IConfigToolCommand, IXMLConvertable, IXMLExportable
    {
        #region Constants

        /// <summary>
        /// The amount that the default starting position of a <see cref="ViewPane"/> should be offset from the <see cref="PanePage"/>.
        /// </summary>
        public const double X_OFFSET = 12.0;

        /// <summary>
        /// The amount that the default starting position of a <see cref="ViewPane"/> should be offset from the <see cref="PanePage"/>.
        /// </summary>
        public const double Y_OFFSET = 24.0;

        #endregion

        #region Events

        /// <summary>
        /// Identifies the <see cref="Activated"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ActivatedEvent = EventManager.RegisterRoutedEvent("Activated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PanePage));

        /// <summary>
        /// Occurs when the page gets activated.
        /// </summary>
        public event RoutedEventHandler Activated
        {
            add { AddHandler(ActivatedEvent, value); }
            remove { RemoveHandler(ActivatedEvent, value); }
        }

        #endregion

        #region Private Members

        private string m_label;
        private Dictionary<int, Panel> m_layers = new Dictionary<int, Panel>();
        private ViewPane m_activePane;
        private Vector m_originPaneOffset = new Vector(0, 0);
        private Vector m_newPaneOffset = new Vector(0, 0);
        private Vector m_newSchemaPaneOffset = new Vector(0, 0);
        private bool m_alignLeft = true;
        private bool m_alignTop = true;
        private Panel m_layerContainer;
        private readonly ListDictionary<Type, ViewPane> m_openPanes = new ListDictionary<Type, ViewPane>();
        private readonly ListDictionary<Type, XmlElement> m_closedPanes = new ListDictionary<Type, XmlElement>();
        private readonly List<XmlElement> m_unavailablePanes = new List<XmlElement>();
        private Rectangle m_background;
        private bool m_overlay;
        private PaneManager m_parent;

        #endregion

        #region Enumerations

        /// <summary>
        /// Describes the outcome of a request to activate a pane.
        /// </summary>
        public enum ActivePaneStatus
        {
            notFound,
            foundButNotOpen,
            foundAndOpen
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PanePage"/> class.
        /// </summary>
        /// <param name="manager">The current pane manager.</param>
        public PanePage(PaneManager manager)
        {
            m_parent = manager;

            // Create Layers
            var pane = new Grid();
            pane.Background = null;
            pane.ClipToBounds = true;
            pane.HorizontalAlignment = HorizontalAlignment.Stretch;
            pane.VerticalAlignment = VerticalAlignment.Stretch;

            m_background = new Rectangle();
            m_background.Fill = new SolidColorBrush(Colors.LightGray);
            m_background.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_background.VerticalAlignment = VerticalAlignment.Stretch;
            m_background.Focusable = false;
            m_background.IsHitTestVisible = false;
            m_background.Visibility = Visibility.Collapsed;
            m_background.Opacity = 0.5;

            m_layerContainer = new Grid();
            m_layerContainer.Background = null;
            m_layerContainer.ClipToBounds = true;
            m_layerContainer.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_layerContainer.VerticalAlignment = VerticalAlignment.Stretch;
            m_layerContainer.Margin = new Thickness(0);

            pane.Children.Add(m_background);
            pane.Children.Add(m_layerContainer);

            // Complete root element
            this.Content = pane;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the visual will use a custom overlay color.
        /// </summary>
        public bool Overlay
        {
            get { return m_overlay; }
            set
            {
                if (value)
                {
                    m_background.Visibility = Visibility.Visible;
                    m_overlay = true;
                }
                else
                {
                    m_background.Visibility = Visibility.Collapsed;
                    m_overlay = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of this pane page.
        /// </summary>
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        /// <summary>
        /// Returns the pane that is currently active.
        /// </summary>
        public ViewPane ActivePane
        {
            get { return m_activePane; }
        }

        /// <summary>
        /// Gets a list of all open <see cref="ViewPane"/> instances that are contained within this <see cref="PanePage"/>.
        /// </summary>
        public IList<ViewPane> OpenPanes
        {
            get { return m_openPanes.Items; }
        }

        /// <summary>
        /// Gets a list containing all the <see cref="XmlElement"/> instances that represent closed <see cref="ViewPane"/>
        ///  instances.
        /// </summary>
        public IList<XmlElement> ClosedPanes
        {
            get { return m_closedPanes.Items; }
        }

        /// <summary>
        /// Gets a list containing all the <see cref="XmlElement"/> instances that represent <see cref="ViewPane"/>
        ///  instances that have been made unavailable.
        /// </summary>
        public IList<XmlElement> UnavailablePanes
        {
            get { return m_unavailablePanes; }
        }

        /// <summary>
        /// Gets or sets a vector representing the amount that the position of newly opened <see cref="ViewPane"/> instance's
        ///  position are offset from the <see cref="PanePage"/> edges.
        /// </summary>
        public Vector PaneStartPosition
        {
            get { return m_originPaneOffset; }
            // Setting the start position also restarts the left-side cascade; the right-side
            // cascade counter is left as it is.
            set { m_originPaneOffset = value; m_newPaneOffset = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether panes will start on the left side of this <see cref="PanePage"/>.
        /// </summary>
        public bool StartPanesOnLeft
        {
            get { return m_alignLeft; }
            set { m_alignLeft = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether panes will start on the top of this <see cref="PanePage"/>.
        /// </summary>
        public bool StartPanesOnTop
        {
            get { return m_alignTop; }
            set { m_alignTop = value; }
        }

        #endregion

        #region Public Methods

        #region Command Interface

        #region IConfigToolCommand Members

        /// <summary>
        /// Instructs the active <see cref="ViewPane"/> to create a new item.
        /// </summary>
        public void PerformNewCmd()
        {
            if (m_activePane != null)
            {
                if (m_activePane.Content is IConfigToolCommand)
                {
                    (m_activePane.Content as IConfigToolCommand).PerformNewCmd();
                }
            }
        }

        /// <summary>
        /// Instructs the active <see cref="ViewPane"/> to delete its selected items.
        /// </summary>
        public void PerformDeleteCmd()
        {
            if (m_activePane != null)
            {
                if (m_activePane.Content is IConfigToolCommand)
                {
                    (m_activePane.Content as IConfigToolCommand).PerformDeleteCmd();
                }
            }
        }

        /// <summary>
        /// Instructs the active <see cref="ViewPane"/> to edit its selected items.
        /// </summary>
        public void PerformEditCmd()
        {
            if (m_activePane != null)
            {
                if (m_activePane.Content is IConfigToolCommand)
                {
                    (m_activePane.Content as IConfigToolCommand).PerformEditCmd();
                }
            }
        }

        /// <summary>
        /// Instructs the active <see cref="ViewPane"/> to apply changes.
        /// </summary>
        public void PerformApplyCmd()
        {
            if (m_activePane != null)
            {
                if (m_activePane.Content is IConfigToolCommand)
                {
                    (m_activePane.Content as IConfigToolCommand).PerformApplyCmd();
                }
            }
        }

        /// <summary>
        /// Instructs the active <see cref="ViewPane"/> to copy its selected data.
        /// </summary>
        public void PerformCopyCmd()
        {
            if (m_activePane != null)
            {
                if (m_activePane.Content is IConfigToolCommand)
                {
                    (m_activePane.Content as IConfigToolCommand).PerformCopyCmd();
                }
            }
        }

        /// <summary>
        /// Instructs the active <see cref="ViewPane"/> to paste data.
        /// </summary>
        public void PerformPasteCmd()
        {
            if (m_activePane != null)
            {
                if (m_activePane.Content is IConfigToolCommand)
                {
                    (m_activePane.Content as IConfigToolCommand).PerformPasteCmd();
                }
            }
        }

        /// <summary>
        /// Instructs the active <see cref="ViewPane"/> to cut its selected data.
        /// </summary>
        public void PerformCutCmd()
        {
            if (m_activePane != null)
            {
                if (m_activePane.Content is IConfigToolCommand)
                {
                    (m_activePane.Content as IConfigToolCommand).PerformCutCmd();
                }
            }
        }

        public void PerformCloseCmd()
        {
            if (m_activePane != null)
            {
                PaneManager.ClosePane(m_activePane);
            }
        }

        /// <summary>
        /// Commands the pane to close all open <see cref="ViewPane"/> instances.
        /// </summary>
        /// <param name="forceClose">A value indicating whether the panes should prompt the user if they have unsaved changes.</param>
        /// <returns><see langword="true"/> if the <see cref="PanePage"/> was successfully closed; <see langword="false"/> otherwise.</returns>
        public bool CloseAll(bool forceClose)
        {
            // Closing stops at the first pane that refuses, leaving later panes open.
            foreach (ViewPane pane in m_openPanes.Items)
            {
                if (!pane.Close(forceClose))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resets the positions of all closed panes so that they will open at the default location.
        /// </summary>
        public void ResetPositions()
        {
            // Discarding closed records makes those panes open at the default cascade position
            // later, since no saved position remains.
            m_closedPanes.Clear();
        }

        #endregion

        /// <summary>
        /// Removes the specified entry from this <see cref="PanePage"/>.
        /// </summary>
        /// <param name="contentType">The type of content the pane hosts.</param>
        /// <param name="keyContent">The keyContent associated with content in the pane.</param>
        public void Remove(Type contentType, string[] keyContent)
        {
            ViewPane pane = FindPaneFromKeys(contentType, keyContent);
            if (pane != null)
            {
                // Close and Remove the pane.
                pane.Closing -= PaneClosing;
                PaneManager.ClosePane(pane);
                m_openPanes.RemoveItem(contentType, pane);

                // If the pane that was closed was the active pane, make the next available pane active.
                if (m_activePane == pane)
                {
                    ActivateTopPane();
                }
            }
            else
            {
                XmlElement record = FindRecord(contentType, keyContent);
                if (record != null)
                {
                    m_closedPanes.RemoveItem(contentType, record);
                }
            }
        }

        /// <summary>
        /// Adds the specified record to this <see cref="PanePage"/> instance.
        /// </summary>
        /// <param name="paneRecord">The record for the pane that is to be added.</param>
        public void AddRecord(XmlElement paneRecord)
        {
            Type contentType = ViewPane.GetContentType(paneRecord);
            if (contentType != null)
            {
                m_closedPanes.AddItem(contentType, paneRecord);
            }
        }

        /// <summary>
        /// Looks for a <see cref="ViewPane"/> containing content specified by the parameters and activates it.
        /// </summary>
        /// <param name="contents">The <see cref="Type"/> of the content hosted by the pane.</param>
        /// <param name="keyContent">The key content that detemines which instance of the <see cref="Type"/> should be found.</param>
        /// <param name="pane">The <see cref="ViewPane"/> containing the content that was found or created based on the
        ///  request. if <see langword="null"/> if this method returns <see cref="ActivePaneStatus.notFound"/>.</param>
        /// <returns>One of the <see cref="ActivePaneStatus"/> enumerations describing the outcome of the method.</returns>
        public ActivePaneStatus TryActivatePane(Type contents, string[] keyContent, out ViewPane pane)
        {
            ActivePaneStatus foundStatus = GetMatchingPane(contents, keyContent, out pane);

            if (pane != null)
            {
                pane.Active = true;
                pane.Focus();
                // Panes restored or found off screen are moved back to the next cascade position.
                if (!pane.IsOnScreen)
                {
                    PositionPane(pane);
                }
            }

            return foundStatus;
        }

        /// <summary>
        /// Opens the specified <see cref="ViewPane"/> on this <see cref="PanePage"/>.
        /// </summary>
        /// <param name="pane">The <see cref="ViewPane"/> that is to be opened.</param>
        /// <param name="position">A value indicating whether the pane should be automatically repositioned to the next available space on the <see cref="PanePage"/>.</param>
        /// <returns><see langword="true"/> if the pane was opened successfully; <see langword="false"/> if the contents pane does not
        /// have the apropporiate display state for the project type.</returns>
        public bool OpenPane(ViewPane pane, bool position = true)
        {
            // Without a parent manager or current project the pane is not opened and false is
            // returned.
            return m_parent != null && m_parent.CurrentProject != null && OpenPane(pane, position, m_parent.CurrentProject.ProjectType);
        }

        /// <summary>
        /// Opens the specified <see cref="ViewPane"/> on this <see cref="PanePage"/>.
        /// </summary>
        /// <param name="pane">The <see cref="ViewPane"/> that is to be opened.</param>
        /// <param name="position">A value indicating whether the pane should be automatically repositioned to the next available space on the <see cref="PanePage"/>.</param>
        /// <param name="properties">The properties out of which the pane should be restored.</param>
        /// <returns><see langword="true"/> if the pane was opened successfully; <see langword="false"/> if the contents pane does not
        /// have the apropporiate display state for the project type.</returns>
        public bool OpenPane(ViewPane pane, bool position, ProjectType properties)
        {
            // Validate that the pane has the correct visiblity state.
            ConfigToolContent content = pane.Content as ConfigToolContent;
            // Content that is not ConfigToolContent skips the display-state check and is always
            // opened.
            if (content == null || content.GetDisplayState(properties))
            {
                if (content != null)
                {
                    content.SetScope(properties);
                }

                if (position)
                {
                    PositionPane(pane);
                }
                AddPane(pane);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the specified <see cref="ViewPane"/> on this <see cref="PanePage"/>.
        /// </summary>
        /// <param name="pane">The <see cref="ViewPane"/> that is to be opened.</param>
        /// <returns><see langword="true"/> if the pane was opened successfully; <see langword="false"/> if the contents pane does not
        /// have the apropporiate display state for the project type.</returns>
        public bool OpenPaneFromRight(ViewPane pane)
        {
            return m_parent != null && m_parent.CurrentProject != null && OpenPaneFromRight(pane, m_parent.CurrentProject.ProjectType);
        }

        /// <summary>
        /// Opens the specified <see cref="ViewPane"/> on this <see cref="PanePage"/>.
        /// </summary>
        /// <param name="pane">The <see cref="ViewPane"/> that is to be opened.</param>
        /// <param name="properties">The properties out of which the pane should be restored.</param>
        /// <returns><see langword="true"/> if the pane was opened successfully; <see langword="false"/> if the contents pane does not
        /// have the apropporiate display state for the project type.</returns>
        public bool OpenPaneFromRight(ViewPane pane, ProjectType properties)
        {
            // Validate that the pane has the correct visiblity state.
            ConfigToolContent content = pane.Content as ConfigToolContent;
            if (content == null || content.GetDisplayState(properties))
            {
                if (content != null)
                {
                    content.SetScope(properties);
                }

                PositionPaneFromRight(pane);
                AddPane(pane);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the specified pane to this page.
        /// </summary>
        /// <param name="pane">The pane that is to be added to the page.</param>
        private void AddPane(ViewPane pane)
        {
            Panel grid;
            // Layers are created lazily, one per layer number, when the first pane using it is
            // added.
            if (m_layers.TryGetValue(pane.Layer, out grid))
            {
                grid.Children.Add(pane);
            }
            else
            {
                grid = CreateNewLayer();
                m_layers.Add(pane.Layer, grid);
                grid.Children.Add(pane);

                // m_layers already holds the new layer here, but it is not counted because only
                // keys strictly below pane.Layer increment the rank.
                int layerRank = 0;
                foreach (int rank in m_layers.Keys)
                {
                    if (rank < pane.Layer)
                    {
                        layerRank++;
                    }
                }

                // The new layer is inserted at the count of existing layer numbers below it, so
                // the layer container stays sorted by layer number and higher layers draw above
                // lower ones. Example: with layers 0 and 5 present, adding layer 3 gives rank 1,
                // placing it between them.
                m_layerContainer.Children.Insert(layerRank, grid);
            }
            m_openPanes.AddItem(pane.Content.GetType(), pane);

            // Setup pane shell
            Panel.SetZIndex(pane, grid.Children.Count - 1);
            pane.Closing += PaneClosing;
            pane.Closed += PaneClosed;
            pane.Activated += PaneActivated;
            pane.PreviewMouseDown += PaneClicked;
            if (m_parent != null)
            {
                pane.GridSize = m_parent.GridSize;
                pane.SnapToGrid = m_parent.SnapToGrid;
            }

            // Activate pane
            pane.Focus();
            // Setting Active last raises activation after the handlers are attached, so
            // PaneActivated brings this pane to the front and records it as active.
            pane.Active = true;
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Called when a pane is closing. Ensures that the location of the pane is remembered.
        /// </summary>
        /// <param name="sender">The pane that is closing.</param>
        /// <param name="e">Not used.</param>
        private void PaneClosing(object sender, RoutedEventArgs e)
        {
            // Get information about closed pane
            ViewPane pane = sender as ViewPane;
            Type paneContent = pane.Content.GetType();
            if (pane.Serialize)
            {
                XmlElement closedPane = pane.Export(DefaultLayoutBuilder.XmlDoc);

                List<XmlElement> closedPanes;
                // At most one closed record per type and key content is kept: an earlier record
                // with equal keys is removed before the new one is added, so reopening restores
                // the latest position.
                if (m_closedPanes.TryGetValue(paneContent, out closedPanes))
                {
                    // Check if another closed pane has identical key content that needs to be removed.
                    XmlElement keyNode = closedPane.SelectSingleNode("descendant::KeyContent") as XmlElement;
                    if (keyNode != null)
                    {
                        string[] keyContent = KeyContentUtility.ImportKeyContent(keyNode);
                        // Panes with no key content skip the duplicate check, so several keyless
                        // records of the same type can pile up.
                        if (keyContent.Length > 0)
                        {
                            foreach (XmlElement cp in closedPanes)
                            {
                                XmlElement keyNode2 = cp.SelectSingleNode("descendant::KeyContent") as XmlElement;
                                if (keyNode2 != null)
                                {
                                    string[] keyContent2 = KeyContentUtility.ImportKeyContent(keyNode2);
                                    if (KeyContentUtility.CompareKeys(keyContent2, keyContent))
                                    {
                                        closedPanes.Remove(cp);
                                        // The loop stops right after Remove, which keeps the
                                        // enumeration from continuing over a changed list.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                m_closedPanes.AddItem(paneContent, closedPane);
            }

            // Close pane
            m_openPanes.RemoveItem(paneContent, pane);
        }

        /// <summary>
        /// Responds when a pane has closed.
        /// </summary>
        /// <param name="sender">The pane that has closed.</param>
        /// <param name="e">Not used.</param>
        private void PaneClosed(object sender, RoutedEventArgs e)
        {
            // Remove pane from tab container
            ViewPane pane = sender as ViewPane;
            pane.Closing -= PaneClosing;
            pane.Closed -= PaneClosed;
            pane.Activated -= PaneActivated;
            pane.PreviewMouseDown -= PaneClicked;

            // Fix the pane order of the panes that are behind the one that was just removed.
            int removedPaneOrder = Panel.GetZIndex(pane);
            Panel layer;
            if (m_layers.TryGetValue(pane.Layer, out layer))
            {
                foreach (UIElement next in layer.Children)
                {
                    int nextOrder = Panel.GetZIndex(next);
                    if (nextOrder > removedPaneOrder)
                    {
                        Panel.SetZIndex(next, nextOrder - 1);
                    }
                }
            }

            // This runs after the Z-index fix so that an emptied layer is dropped from both
            // m_layers and the layer container, and ActivateTopPane below never picks an empty
            // layer.
            RemoveEmptyLayer(pane.Layer);

            // If the pane that was closed was the active pane, make the next available pane active.
            if (m_activePane == pane)
            {
                ActivateTopPane();
            }
        }

        /// <summary>
        /// Responds when a pane is activated.
        /// </summary>
        /// <param name="sender">The pane that has become activated.</param>
        /// <param name="e">Not used.</param>
        private void PaneActivated(object sender, RoutedEventArgs e)
        {
            // Keep a reference to the pane.
            ViewPane pane = sender as ViewPane;
            ActivatePane(pane);
        }

        /// <summary>
        /// Activates the specified pane.
        /// </summary>
        /// <param name="pane">The pane that is to be activated.</param>
        public void ActivatePane(ViewPane pane)
        {
            // If the new pane is already active ignore the requested activation.
            if (m_activePane == pane)
            {
                return;
            }

            // Call deactivation event on the old pane.
            if (m_activePane != null)
            {
                m_activePane.Active = false;
            }

            // Set the new pane as active.
            m_activePane = pane;

            // Rearange the panes so that the active pane comes first.
            Panel layer;
            if (m_activePane != null && m_layers.TryGetValue(m_activePane.Layer, out layer))
            {
                VisualUtility.BringChildToFront(layer, m_activePane);
            }
        }

        /// <summary>
        /// Responds when a pane has become clicked.
        /// </summary>
        /// <param name="sender">The pane that has been clicked.</param>
        /// <param name="e">Not used.</param>
        private void PaneClicked(object sender, RoutedEventArgs e)
        {
            // Set the active page to this one.
            if (m_parent.ActivePage != this)
            {
                RaiseEvent(new RoutedEventArgs(ActivatedEvent, this));
            }
        }

        /// <summary>
        /// Sets the specified pane as unavailable in the tree. This also results in the pane being closed.
        /// </summary>
        /// <param name="pane">The pane that is to be made unavailable.</param>
        public void MakeUnavailable(ViewPane pane)
        {
            Type paneType = pane.Content.GetType();
            if (m_openPanes.ContainsItem(paneType, pane))
            {
                pane.Closing -= PaneClosing;
                PaneManager.ClosePane(pane);
                m_openPanes.RemoveItem(paneType, pane);

                if (pane.Serialize)
                {
                    m_unavailablePanes.Add(pane.Export(DefaultLayoutBuilder.XmlDoc));
                }
            }
        }

        /// <summary>
        /// Removes the layer with the specifed number from this <see cref="PanePage"/> instance, preventing it
        /// from being reopened without new panes being added to it.
        /// </summary>
        /// <param name="layerNum">The number for the layer that is to be removed.</param>
        private void RemoveEmptyLayer(int layerNum)
        {
            Panel layer;
            if (m_layers.TryGetValue(layerNum, out layer))
            {
                // Check the total count for the layer in the tree.
                if (layer.Children.Count <= 0)
                {
                    m_layers.Remove(layerNum);
                    m_layerContainer.Children.Remove(layer);
                }
            }
        }

        /// <summary>
        /// Makes the top <see cref="ViewPane"/> in the page active.
        /// </summary>
        private void ActivateTopPane()
        {
            int topLayer = 0;
            Panel layerPanel = null;

            // Remove old focus.
            if (m_activePane != null)
            {
                m_activePane.Active = false;
            }

            // Define layer for panes with the biggest layer number
            foreach (KeyValuePair<int, Panel> layer in m_layers)
            {
                // The first entry is taken unconditionally so negative layer numbers can still
                // win; topLayer starting at zero would otherwise hide them.
                if (layerPanel == null || layer.Key > topLayer)
                {
                    layerPanel = layer.Value;
                    topLayer = layer.Key;
                }
            }

            // Activate new pane if one exists.
            if (layerPanel != null && layerPanel.Children.Count > 0)
            {
                ViewPane pane = GetTopPane(layerPanel);
                if (pane != null)
                {
                    ActivatePane(pane);
                    Keyboard.Focus(pane);
                }
                else
                {
                    // No ViewPane was found in the top layer, so there is no active pane even
                    // though lower layers may still hold panes.
                    m_activePane = null;
                }
            }
            else
            {
                m_activePane = null;
            }
        }

        /// <summary>
        /// Gets the top pane for the specified layer.
        /// </summary>
        /// <param name="layer">The layer from which the pane is to be retrieved.</param>
        /// <returns>The <see cref="ViewPane"/> that is on top of the specified layer.</returns>
        private ViewPane GetTopPane(int layer)
        {
            Panel layerPanel;
            if (m_layers.TryGetValue(layer, out layerPanel))
            {
                return GetTopPane(layerPanel);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the top <see cref="ViewPane"/> instance of the specified <see cref="Panel"/>.
        /// </summary>
        /// <param name="layer">The <see cref="Panel"/> that is to be searched.</param>
        /// <returns>The <see cref="ViewPane"/> that is on top of the specified layer.</returns>
        private static ViewPane GetTopPane(Panel layer)
        {
            ViewPane topPane = null;
            foreach (UIElement child in layer.Children)
            {
                ViewPane pane = child as ViewPane;
                // The first ViewPane is taken even if it is closing; after that, only panes that
                // are not closing and have a higher Z-index replace it. A layer holding only
                // closing panes can therefore still return a closing pane.
                if (pane != null && (topPane == null || (!pane.IsClosing && Panel.GetZIndex(pane) > Panel.GetZIndex(topPane))))
                {
                    topPane = pane;
                }
            }
            return topPane;
        }
        
        /// <summary>
        /// Sees if there is a <see cref="ViewPane"/> instance containing content specified by the parameters.
        /// </summary>
        /// <param name="contentType">The <see cref="Type"/> of the content hosted by the pane.</param>
        /// <param name="keyContent">The key content that detemines which instance of the <see cref="Type"/> should be found.</param>
        /// <param name="pane">The <see cref="ViewPane"/> containing the content that was found or created based on the
        ///  request. if <see langword="null"/> if this method returns <see cref="ActivePaneStatus.notFound"/>.</param>
        /// <returns>One of the <see cref="ActivePaneStatus"/> enumerations describing the outcome of the method.</returns>
        private ActivePaneStatus GetMatchingPane(Type contentType, string[] keyContent, out ViewPane pane)
        {
            pane = FindPaneFromKeys(contentType, keyContent);

            if (pane == null)
            {
                // See if a pane of the same type exists that is not open and, restore it.
                XmlElement record = FindRecord(contentType, keyContent);
                if (record != null)
                {
                    // Restoring a record opens the pane on the page as a side effect; the caller
                    // then activates it.
                    pane = RestorePaneImpl(contentType, record);
                    if (pane != null)
                    {
                        // Return the found record.
                        return ActivePaneStatus.foundButNotOpen;
                    }
                }

                // If we could not locate a pane for the content, we exit at this point.
                return ActivePaneStatus.notFound;
            }

            // Only find panes that are currently opened.
            return ActivePaneStatus.foundAndOpen;
        }

        /// <summary>
        /// Searches for a pane containing the specified content.
        /// </summary>
        /// <param name="content">The content of the pane.</param>
        /// <returns>The pane containing the specified content; otherwise <see langword="null"/>.</returns>
        public ViewPane FindPane(object content)
        {
            List<ViewPane> tabanePanes;
            Type contentType = content.GetType();
            if (m_openPanes.TryGetValue(contentType, out tabanePanes))
            {
                foreach (ViewPane vpane in tabanePanes)
                {
                    if (vpane.Content == content)
                    {
                        return vpane;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the open panes of the specified content type.
        /// </summary>
        /// <param name="contentType">The type of the content hosted by the pane.</param>
        /// <returns>A list of <see cref="ViewPane"/> instances of the specified type.</returns>
        public List<ViewPane> GetOpenContentPanes(Type contentType)
        {
            List<ViewPane> panes;
            m_openPanes.TryGetValue(contentType, out panes);
            return panes;
        }

        /// <summary>
        /// Searches for a pane containing the specified keyContent.
        /// </summary>
        /// <param name="contentType">The type of the content.</param>
        /// <param name="keyContent">The key content that identifies the content.</param>
        /// <returns>The <see cref="ViewPane"/> instance matching the requirements; otherwise, <see langword="null"/>.</returns>
        public ViewPane FindPaneFromKeys(Type contentType, string[] keyContent = null)
        {
            List<ViewPane> tabanePanes;
            if (m_openPanes.TryGetValue(contentType, out tabanePanes))
            {
                foreach (ViewPane vpane in tabanePanes)
                {
                    // A null key array matches the first open pane of the type, whatever its
                    // content.
                    if (keyContent == null)
                    {
                        return vpane;
                    }
                    else if (vpane.Content is IKeyContent && KeyContentUtility.CompareKeys((vpane.Content as IKeyContent).GetKeyContent(), keyContent))
                    {
                        return vpane;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches for a record containing the specified keyContent.
        /// </summary>
        /// <param name="type">The type of the content.</param>
        /// <param name="keys">The key content that identifies the record.</param>
        /// <returns>The record instance matching the requirements; otherwise, <see langword="null"/>.</returns>
        public XmlElement FindRecord(Type type, string[] keys)
        {
            List<XmlElement> records;
            if (m_closedPanes.TryGetValue(type, out records))
            {
                foreach (XmlElement record in records)
                {
                    // A null key array matches the first closed record of the type; records
                    // without a KeyContent node never match a non-null key.
                    if (keys == null)
                    {
                        return record;
                    }

                    XmlNode keyNode = record.SelectSingleNode("descendant::KeyContent");
                    if (keyNode != null && KeyContentUtility.CompareKeys(KeyContentUtility.ImportKeyContent(keyNode as XmlElement), keys))
                    {
                        return record;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Restores the specified pane.
        /// </summary>
        /// <param name="contentType">The type of the content that is to be restored.</param>
        /// <param name="paneElem">The element containing the information about the pane.</param>
        public void RestorePane(Type contentType, XmlElement paneElem)
        {
            RestorePaneImpl(contentType, paneElem);
        }

        /// <summary>
        /// Restores the specified pane.
        /// </summary>
        /// <param name="contentType">The type of the content that is to be restored.</param>
        /// <param name="paneElem">The element containing the information about the pane.</param>
        /// <returns>The view pane created from the record; otherwise, <see langword="null"/>.</returns>
        private ViewPane RestorePaneImpl(Type contentType, XmlElement paneElem)
        {
            ViewPane pane = new ViewPane();
            try
            {
                pane.Import(paneElem);
            }
            catch (XmlException xe)
            {
                Trace.WriteLine(xe.ToString());
                m_closedPanes.RemoveItem(contentType, paneElem);
                return null;
            }
            catch (TypeLoadException te)
            {
                Trace.WriteLine(te.ToString());
                m_closedPanes.RemoveItem(contentType, paneElem);
                return null;
            }

            ConfigToolContent content = pane.Content as ConfigToolContent;
            if (content != null)
            {
                // Check the state of the display...
                if (!content.GetDisplayState(m_parent.CurrentProject.ProjectType))
                {
                    return null;
                }

                content.SetScope(m_parent.CurrentProject.ProjectType);
            }

            if (pane.Content is IPaneContent)
            {
                (pane.Content as IPaneContent).Host = pane;
            }
            // The record is removed only after a successful restore, so each pane lives in exactly
            // one of the open or closed collections.
            m_closedPanes.RemoveItem(contentType, paneElem);
            AddPane(pane);
            return pane;
        }

        /// <summary>
        /// Calculates and sets the correct position for the specified pane.
        /// </summary>
        /// <param name="pane">The pane that is to be positioned.</param>
        private void PositionPane(ViewPane pane)
        {
            // Size of host window
            pane.Margin = new Thickness(0);
            double width;
            double height;
            // An unset Width or Height is NaN, so the pane is measured against the page size to
            // get its desired size instead.
            if (double.IsNaN(pane.Width) || double.IsNaN(pane.Height))
            {
                pane.Measure(new Size(ActualWidth, ActualHeight));
                width = pane.DesiredSize.Width;
                height = pane.DesiredSize.Height;
            }
            else
            {
                width = pane.Width;
                height = pane.Height;
            }

            // Calculate the outer offset of the child.
            double offsetX = ActualWidth - width;
            double offsetY = ActualHeight - height;

            // Calculate offset to fit
            if (m_newPaneOffset.X >= offsetX
              || m_newPaneOffset.Y >= offsetY)
            {
                m_newPaneOffset.X = m_originPaneOffset.X;
                m_newPaneOffset.Y = m_originPaneOffset.Y;
            }

            // Shift panes
            if (m_alignLeft)
            {
                pane.XOffset = m_newPaneOffset.X;
                pane.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                // Right or bottom alignment negates the offset so the cascade moves inward from
                // that edge.
                pane.XOffset = -m_newPaneOffset.X;
                pane.HorizontalAlignment = HorizontalAlignment.Right;
            }
            if (m_alignTop)
            {
                pane.YOffset = m_newPaneOffset.Y;
                pane.VerticalAlignment = VerticalAlignment.Top;
            }
            else
            {
                pane.YOffset = -m_newPaneOffset.Y;
                pane.VerticalAlignment = VerticalAlignment.Bottom;
            }

            // Move to next 
            m_newPaneOffset.X += X_OFFSET;
            m_newPaneOffset.Y += Y_OFFSET;
        }

        /// <summary>
        /// Calculates and sets the correct position for the specified pane.
        /// </summary>
        /// <param name="pane">The pane that is to be positioned.</param>
        private void PositionPaneFromRight(ViewPane pane)
        {
            // Size of host window
            pane.Margin = new Thickness(0);
            double width;
            double height;
            if (double.IsNaN(pane.Width) || double.IsNaN(pane.Height))
            {
                pane.Measure(new Size(ActualWidth, ActualHeight));
                width = pane.DesiredSize.Width;
                height = pane.DesiredSize.Height;
            }
            else
            {
                width = pane.Width;
                height = pane.Height;
            }

            // Calculate the outer offset of the child.
            double offsetX = ActualWidth - width;
            double offsetY = ActualHeight - height;

            // Calculate offset to fit
            if (m_newSchemaPaneOffset.X >= offsetX
              || m_newSchemaPaneOffset.Y >= offsetY)
            {
                m_newSchemaPaneOffset.X = m_originPaneOffset.X;
                m_newSchemaPaneOffset.Y = m_originPaneOffset.Y;
            }

            // Shift panes
            pane.XOffset = -m_newSchemaPaneOffset.X;
            pane.HorizontalAlignment = HorizontalAlignment.Right;

            pane.YOffset = m_newSchemaPaneOffset.Y;
            pane.VerticalAlignment = VerticalAlignment.Top;

            // Move to next 
            m_newSchemaPaneOffset.X += X_OFFSET;
            m_newSchemaPaneOffset.Y += Y_OFFSET;
        }

        /// <summary>
        /// Creates a new <see cref="Grid"/> to act as a new display layer.
        /// </summary>
        /// <returns>The new <see cref="Grid"/> instance.</returns>
        protected virtual Grid CreateNewLayer()
        {
            return new Grid()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                ClipToBounds = true,
                Background = null
            };
        }

        /// <summary>
        /// Returns the name of the specified <see cref="PanePage"/> record.
        /// </summary>
        /// <param name="pageElem">The record for which the name is to be extracted.</param>
        /// <returns>The name of the page record.</returns>
        internal static string ExtractName(XmlElement pageElem)
        {
            // Throws if the Label attribute is absent because GetNamedItem returns null.
            return pageElem.Attributes.GetNamedItem("Label").Value;
        }

        #endregion

        #region IXMLExportable Members

        /// <summary>
        /// Exports a snapshot of this instance of the <see cref="PanePage"/> class.
        /// </summary>
        /// <param name="doc">The <see cref="XmlDocument"/> to which the data is to be exported.</param>
        /// <returns>An <see cref="XmlElement"/> containing the exported data.</returns>
        public XmlElement Export(XmlDocument doc)
        {
            var format = System.Globalization.CultureInfo.InvariantCulture;

            XmlElement elem = doc.CreateElement("PanePage");

            elem.SetAttribute("Label", m_label);

            elem.SetAttribute("XPaneOrigin", m_originPaneOffset.X.ToString(format));
            elem.SetAttribute("YPaneOrigin", m_originPaneOffset.Y.ToString(format));

            // Booleans are written with ToString so that bool.Parse in Import reads them back.
            elem.SetAttribute("AlignLeft", m_alignLeft.ToString());
            elem.SetAttribute("AlignTop", m_alignTop.ToString());

            XmlElement active = doc.CreateElement("OpenPanes");
            List<ViewPane> orderedOpenPanes = new List<ViewPane>();
            foreach (ViewPane pane in m_openPanes.Items)
            {
                int newOrder = Panel.GetZIndex(pane);
                int insertPos;
                for (insertPos = 0; insertPos < orderedOpenPanes.Count; insertPos++)
                {
                    int currentOrder = Panel.GetZIndex(orderedOpenPanes[insertPos]);
                    if (newOrder < currentOrder)
                    {
                        break;
                    }
                }

                orderedOpenPanes.Insert(insertPos, pane);
            }

            foreach (ViewPane pane in orderedOpenPanes)
            {
                if (pane.Serialize)
                {
                    active.AppendChild(pane.Export(doc));
                }
            }
            elem.AppendChild(active);

            XmlElement closed = doc.CreateElement("ClosedPanes");
            foreach (XmlElement record in m_closedPanes.Items)
            {
                // Stored records may belong to another document, so they are imported as deep
                // copies into the target document before being appended.
                closed.AppendChild(doc.ImportNode(record, true));
            }
            elem.AppendChild(closed);

            // The UnavailablePanes element is written only when there are entries, and Import
            // treats it as optional.
            if (m_unavailablePanes.Count > 0)
            {
                // Export unavailable panes
                XmlElement unavailable = doc.CreateElement("UnavailablePanes");
                foreach (XmlElement node in m_unavailablePanes)
                {
                    unavailable.AppendChild(doc.ImportNode(node, true));
                }
                elem.AppendChild(unavailable);
            }

            return elem;
        }

        /// <summary>
        /// Imports a snapshot of this instance of the the <see cref="PanePage"/> class.
        /// </summary>
        /// <param name="elem">An <see cref="XmlElement"/> containing the exported data.</param>
        public void Import(XmlElement elem)
        {
            // Clear empties state first, so a failed import leaves the page partly filled rather
            // than in its prior state.
            Clear();

            try
            {
                var format = System.Globalization.CultureInfo.InvariantCulture;

                m_label = elem.GetAttribute("Label");

                Vector origin = default(Vector);
                // Invariant culture matches Export, so the decimal separator does not depend on
                // the user's locale.
                origin.X = double.Parse(elem.GetAttribute("XPaneOrigin"), format);
                origin.Y = double.Parse(elem.GetAttribute("YPaneOrigin"), format);
                PaneStartPosition = origin;

                StartPanesOnLeft = bool.Parse(elem.GetAttribute("AlignLeft"));
                StartPanesOnTop = bool.Parse(elem.GetAttribute("AlignTop"));

                // A missing OpenPanes or ClosedPanes element causes a NullReferenceException,
                // which the outer catch rethrows as an XmlException.
                var openPanes = elem.SelectSingleNode("OpenPanes").SelectNodes("ViewPane");
                foreach (XmlNode paneNode in openPanes)
                {
                    try
                    {
                        // A pane failing with any SystemException is skipped so the other panes
                        // still load; exceptions outside SystemException reach the outer catch.
                        RestorePane(ViewPane.GetContentType(paneNode), paneNode as XmlElement);
                    }
                    catch (SystemException)
                    {
                        // Panes that cannot be restored are skipped.
                    }
                }

                var closed = elem.SelectSingleNode("ClosedPanes").SelectNodes("ViewPane");
                foreach (XmlNode paneNode in closed)
                {
                    try
                    {
                        m_closedPanes.AddItem(ViewPane.GetContentType(paneNode), paneNode as XmlElement);
                    }
                    catch (SystemException)
                    {
                        // Records that cannot be read are skipped.
                    }
                }

                XmlNode unavailableNode = elem.SelectSingleNode("UnavailablePanes");
                if (unavailableNode != null)
                {
                    var unavailablePanes = unavailableNode.SelectNodes("ViewPane");
                    if (unavailablePanes != null)
                    {
                        foreach (XmlNode paneNode in unavailablePanes)
                        {
                            m_unavailablePanes.Add(paneNode as XmlElement);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including malformed numbers or booleans, surfaces as an
                // XmlException that keeps the original as its inner exception.
                throw new XmlException("An exception occured while attempting to parse a pane page from XML.", e);
            }
        }

        /// <summary>
        /// Clears out the properties and panes of this instance.
        /// </summary>
        private void Clear()
        {
            m_label = null;
            m_originPaneOffset = new Vector(0, 0);
            m_newPaneOffset = new Vector(0, 0);
            m_alignLeft = true;
            m_alignTop = true;
            m_openPanes.Clear();
            m_closedPanes.Clear();
            m_layers.Clear();
            m_activePane = null;
            // Clearing the container drops the layer grids visually, matching m_layers.Clear
            // above; the right-side cascade offset is not reset here.
            m_layerContainer.Children.Clear();
            m_overlay = false;
        }

        #endregion
    }
}
