#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.AppliancePluginLibrary.Toolbox;
using SELLELIN.Tools;

namespace SELLELIN.ApplianceManager.Main.Toolbox {
    
    
    /// <summary>
    /// ToolboxControl
    /// </summary>
    public partial class ToolboxControl : System.Windows.Controls.UserControl, SELLELIN.AppliancePluginLibrary.IToolbox {
        
        private System.Collections.Generic.IEnumerable<SELLELIN.AppliancePluginLibrary.IToolCategory> m_categories;
        
        private System.Collections.Generic.IEnumerable<SELLELIN.AppliancePluginLibrary.Navigation.IActionItem> m_recent;

        public static readonly System.TimeSpan TOOL_PHASEOUT_DURATION = System.TimeSpan.FromDays(180);
        
        private ToolboxData m_data = new ToolboxData();
        
        private bool m_enabled;
        
        private string m_provider;
        
        private ToolboxProviderData m_providerData;
        
        private static string DISABLED_STATE = "Disabled";
        
        private static string CLOSED_STATE = "Closed";

        private static string OPENED_STATE = "Opened";

        private static string TOOLS_DISABLED_STATE = "ToolsDisabled";
        
        private static string TOOLS_ENABLED_STATE = "ToolsEnabled";

        public ToolboxControl() {
            this.InitializeComponent();
            this.Loaded += this.ToolboxControl_Loaded;
        }

        /// <summary>
        /// Event handler for Loaded event.  Used to make sure we're showing the correct state (doesnt seem to
        /// work on load directly)
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The event parameters</param>
        private void ToolboxControl_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            if (HasTools) {
                if (m_providerData != null && m_providerData.Opened)
                    VisualStateManager.GoToElementState(LayoutRoot, OPENED_STATE, false);
                else
                    VisualStateManager.GoToElementState(LayoutRoot, CLOSED_STATE, false);
            } else
                VisualStateManager.GoToElementState(LayoutRoot, DISABLED_STATE, false);
            if (m_enabled)
                VisualStateManager.GoToElementState(LayoutRoot, TOOLS_ENABLED_STATE, false);
            else
                VisualStateManager.GoToElementState(LayoutRoot, TOOLS_DISABLED_STATE, false);
        }

        /// <summary>
        /// Initialization of the toolbox
        /// </summary>
        public void Init() {
            if (!ServicesContainer.Serializer.TryLoad(MainWindow.SerializationCategory, out m_data))
                m_data = new ToolboxData();
        }

        /// <summary>
        /// Populate the toolbox with tools
        /// </summary>
        /// <param name="categories">The list of tools and their associated categotries</param>
        public void ProvideTools(string toolboxName, IEnumerable<IToolCategory> categories) {
            if (m_provider != null)
                this.SaveTools();
            m_provider = toolboxName;

            m_categories = categories;
            this.toolCategories.ItemsSource = m_categories;
            this.HasTools = categories != null && categories.Any(cat => cat.Tools.Any());
            this.LoadTools();

            if (HasTools) {
                if (m_data.ToolboxProviders.TryGetValue(m_provider, out m_providerData)) {
                    if (m_providerData.Opened)
                        VisualStateManager.GoToElementState(this.LayoutRoot, OPENED_STATE, true);
                    else
                        VisualStateManager.GoToElementState(this.LayoutRoot, CLOSED_STATE, true);
                } else {
                    m_providerData = new ToolboxProviderData() { Name = m_provider, Opened = false };
                    m_data.ToolboxProviders[m_provider] = m_providerData;
                    VisualStateManager.GoToElementState(LayoutRoot, CLOSED_STATE, true);
                }
                WireTools();
                UpdateRecentTools(false);
            } else {
                VisualStateManager.GoToElementState(LayoutRoot, DISABLED_STATE, false);
            }
        }

        private IEnumerable<IDisplayItem> Categories {
            get { return m_categories; }
        }

        private IEnumerable<IActionItem> RecentTools {
            get { return m_recent; }
            set { 
                if (m_recent != value) {
                    if (m_recent == null || value == null || !m_recent.SameItems(value))
                        recentToolCtrl.ItemsSource = value;
                    m_recent = value;
                }
            }
        }

        /// <summary>
        /// Clears any tools that the toolbox was given (toolbox will revert to a blank state)
        /// </summary>
        public void ClearTools() {
            SaveTools();
            UnwireTools();
            m_provider = null;
            m_providerData = null;
            this.m_categories = null;
            this.toolCategories.ItemsSource = null;
            this.RecentTools = null;
            this.HasTools = false;
            VisualStateManager.GoToElementState(LayoutRoot, DISABLED_STATE, false);
        }

        public string ToolboxName { get { return m_provider; } }

        /// <summary>
        /// True if the toolbox has tools to show, false otherwise
        /// </summary>
        public bool HasTools { get; private set; }

        private void toolBox_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            VisualStateManager.GoToElementState(this.LayoutRoot, OPENED_STATE, true);
            if (m_providerData != null) {
                m_providerData.Opened = true;
                SaveTools();
            }
        }

        private void collapseTools_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            VisualStateManager.GoToElementState(this.LayoutRoot, CLOSED_STATE, true);
            if (m_providerData != null)
            {
                m_providerData.Opened = false;
                SaveTools();
            }
        }

        public void UpdateRecentTools(bool save = true) {
            if (save)
                SaveTools();
            if (m_providerData == null)
                RecentTools = Enumerable.Empty<IActionItem>();
            else {
                switch (HandyMode) {
                    case HandyToolsMode.Favorites: {
                            this.RecentTools = (from t in m_providerData.ToolData
                                                where t.Favorite && t.ToolItem != null
                                                orderby t.ToolName
                                                select t.ToolItem).Take(HandyTools).ToArray();
                            break;
                        }
                    case HandyToolsMode.Recent: {
                            this.RecentTools = (from t in m_providerData.ToolData
                                                where t.LastUsed > DateTime.MinValue && t.ToolItem != null
                                                orderby t.LastUsed descending
                                                select t.ToolItem).Take(HandyTools).ToArray();
                            break;
                        }
                    case HandyToolsMode.HighestUses:
                    default:
                        RecentTools = (from t in m_providerData.ToolData
                                       where t.Uses > 0 && t.ToolItem != null
                                       orderby t.Uses descending, t.LastUsed descending
                                       select t.ToolItem).Take(HandyTools).ToArray();
                        break;
                }
            }
        }

        private void CreateToolData() {
            var providerData = new ToolboxProviderData() { Name = m_provider, Opened = false};
            var toolData = new List<ToolRecord>(m_categories
                .SelectMany((category) => { return category.Tools; },
                    (category, tool) => new ToolRecord(tool) { ToolName = tool.Name, Favorite = false, LastUsed = DateTime.MinValue, Uses = 0 }));
            providerData.ToolData.AddAll(toolData);
            m_data.ToolboxProviders.Add(m_provider, providerData);
        }

        private void SaveTools() {
            ServicesContainer.Serializer.Save(MainWindow.SerializationCategory, m_data);
        }

        private void WireTools() {
            if (m_categories != null)
                (from category in this.m_categories
                 from tool in category.Tools
                 where tool != null
                 select tool).ForEach(
                               (tool) => { tool.CommandExecuted += this.ToolUsed; });
        }

        private void UnwireTools() {
            if (m_categories != null)
                (from category in this.m_categories
                 from tool in category.Tools
                 where tool != null
                 select tool).ForEach(
                               (tool) => { tool.CommandExecuted -= this.ToolUsed; });
        }

        public int HandyTools {
            get { return Properties.Settings.Default.HandyTools; }
            set { Properties.Settings.Default.HandyTools = value; }
        }

        public HandyToolsMode HandyMode {
            get { return Properties.Settings.Default.ToolMode; }
            set {
                if (Properties.Settings.Default.ToolMode != value) {
                    Properties.Settings.Default.ToolMode = value;
                    UpdateRecentTools();
                }
            }
        }

        public IEnumerable<IToolRecord> Tools {
            get { return (m_providerData == null)? Enumerable.Empty<IToolRecord>() : m_providerData.ToolData; }
        }

        private void ToolUsed(object sender, EventArgs args) {
            IReportingActionItem tool = sender as IReportingActionItem;
            if (m_providerData != null) {
                var toolData = m_providerData.ToolData.FirstOrDefault(
                       (toolRecord) => { return toolRecord.ToolName == tool.Name; });
                toolData.LastUsed = DateTime.Now;
                ++toolData.Uses;
                UpdateRecentTools();
            }
        }

        private void OnToolboxSettings(object sender, RoutedEventArgs e) {
            var viewModel = new ToolboxSettingsViewModel() { Model = this };
            var view = new ToolboxSettings() { DataContext = viewModel };

            var overlay_details = new OverlayDetails(view, Overlay.AbsoluteCenter as IFlexibleLayoutTranslator) { ViewModel = viewModel };
            var overlay = ServicesContainer.ModalOverlays.CreateFlexible(overlay_details);
            overlay.AllowResize = true;
            ServicesContainer.ModalOverlays.Show(overlay);
        }

        public bool Enabled {
            get { return m_enabled; }
            set {
                if (m_enabled != value) {
                    m_enabled = value;
                    if (m_enabled)
                        VisualStateManager.GoToElementState(LayoutRoot, TOOLS_ENABLED_STATE, true);
                    else
                        VisualStateManager.GoToElementState(LayoutRoot, TOOLS_DISABLED_STATE, true);
                }
            }
        }
    }
}

#pragma warning restore 1591
