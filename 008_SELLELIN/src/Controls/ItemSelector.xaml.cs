/*
 * A ListBox whose template pairs a Slider with a UniformGrid of items inside a StackPanel, so
 * moving the slider selects the item at its rounded value and selecting an item moves the slider.
 * OnApplyTemplate finds the three template parts by name, hooks their key, mouse and value events,
 * then applies orientation, placement, ticks, origin, slider range and slider size. The Update
 * methods skip their work while the parts they need are still null, so property changes made
 * before the template exists take effect through that first call. Releasing a key or mouse button
 * over the slider or panel commits the rounded slider position to RefreshedValue, which raises the
 * Refreshed event; Refresh and ClearRefresh set that value from code. Item changes and size
 * changes recompute the slider's range and length.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

namespace SELLELIN.Controls
{
    /// <summary>
    /// Interaction logic for ItemSelector.xaml
    /// </summary>
    public partial class ItemSelector : ListBox
    {
        /// <summary>
        /// Template parts looked up by name in OnApplyTemplate; they stay null until the template
        /// has been applied.
        /// </summary>
        private Slider      m_selector;
        private UniformGrid m_itemPanel;
        private StackPanel  m_stack;
        #region Orientation

        /// <summary>
        /// A change re-measures the control, and the callback turns the item grid into a single row
        /// or column and lays the stack out the other way.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
            typeof(Orientation), typeof(ItemSelector), new FrameworkPropertyMetadata(Orientation.Horizontal,
                FrameworkPropertyMetadataOptions.AffectsMeasure,
                OnOrientationChanged));

        /// <summary>
        /// Gets or sets the panel's orientation
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnOrientationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ItemSelector selector = sender as ItemSelector;
            selector.UpdateOrientation();
        }
        #endregion
        #region ItemPlacement

        /// <summary>
        /// Top_Left puts the items before the slider in the stack with ticks on the top/left; every
        /// other value is handled as the bottom/right layout.
        /// </summary>
        public static readonly DependencyProperty ItemPlacementProperty = DependencyProperty.Register("ItemPlacement",
            typeof(ItemPlacement), typeof(ItemSelector), new FrameworkPropertyMetadata(ItemPlacement.Bottom_Right,
                FrameworkPropertyMetadataOptions.AffectsMeasure,
                OnItemPlacementChanged));

        /// <summary>
        /// Gets or sets the panel's placement
        /// </summary>
        public ItemPlacement ItemPlacement
        {
            get { return (ItemPlacement)GetValue(ItemPlacementProperty); }
            set { SetValue(ItemPlacementProperty, value); }
        }

        private static void OnItemPlacementChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ItemSelector selector = sender as ItemSelector;
            selector.UpdateItemPlacement();
        }
        #endregion
        #region ShowTicks

        /// <summary>
        /// When false, TickPlacement is None; when true, the tick side follows ItemPlacement.
        /// UpdateItemPlacement only sets ticks while this is true, so it never brings hidden ticks
        /// back.
        /// </summary>
        public static readonly DependencyProperty ShowTicksProperty = DependencyProperty.Register("ShowTicks",
            typeof(bool), typeof(ItemSelector), new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnShowTicksChanged));

        /// <summary>
        /// Gets or sets the visiblity of the ticks. If Visible is true, the ticks are positioned in the prefernce of the ItemPlacement. This property can override the ItemPlacement
        /// </summary>
        public bool ShowTicks
        {
            get { return (bool)GetValue(ShowTicksProperty); }
            set { SetValue(ShowTicksProperty, value); }
        }

        private static void OnShowTicksChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ItemSelector selector = sender as ItemSelector;
            selector.UpdateShowTicks();
        }
        #endregion
        #region ItemOrigin

        /// <summary>
        /// Top_Left keeps the grid left-to-right; any other value mirrors it right-to-left, and
        /// UpdateItemOrigin reverses the slider to match.
        /// </summary>
        public static readonly DependencyProperty ItemOriginProperty = DependencyProperty.Register("ItemOrigin",
            typeof(ItemPlacement), typeof(ItemSelector), new FrameworkPropertyMetadata(ItemPlacement.Top_Left,
                FrameworkPropertyMetadataOptions.AffectsArrange,
                OnItemOriginChanged));

        /// <summary>
        /// Gets or sets the origin of the items
        /// </summary>
        public ItemPlacement ItemOrigin
        {
            get { return (ItemPlacement)GetValue(ItemOriginProperty); }
            set { SetValue(ItemOriginProperty, value); }
        }

        private static void OnItemOriginChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ItemSelector selector = sender as ItemSelector;
            selector.UpdateItemOrigin();
        }
        #endregion
        #region PageIncrement

        /// <summary>
        /// Applied as the slider's LargeChange, so by default Page-Up or Page-Down moves two items.
        /// </summary>
        public static readonly DependencyProperty PageIncrementProperty = DependencyProperty.Register("PageIncrement",
            typeof(int), typeof(ItemSelector), new FrameworkPropertyMetadata(2,
                FrameworkPropertyMetadataOptions.None,
                OnPageIncrementChanged));

        /// <summary>
        /// Gets or sets the increment when pressing Page-Up or Page-Down
        /// </summary>
        public int PageIncrement
        {
            get { return (int)GetValue(PageIncrementProperty); }
            set { SetValue(PageIncrementProperty, value); }
        }

        private static void OnPageIncrementChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ItemSelector selector = sender as ItemSelector;
            selector.UpdatePageIncrement();
        }
        #endregion
        #region RefreshValue

        /// <summary>
        /// Last committed index, with -1 meaning none. The callback only runs on an actual change,
        /// so setting the same index twice raises Refreshed once; ClearRefresh resets to -1 so the
        /// same index can fire again.
        /// </summary>
        public static readonly DependencyProperty RefreshedValueProperty = DependencyProperty.Register("RefreshedValue",
            typeof(int), typeof(ItemSelector), new FrameworkPropertyMetadata(-1,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnRefreshValueChanged));

        /// <summary>
        /// Gets or sets the action for the selection changed event. If the value is less than 0 the event is not raised
        /// </summary>
        public int RefreshedValue
        {
            get { return (int)GetValue(RefreshedValueProperty); }
            set { SetValue(RefreshedValueProperty, value); }
        }

        private static void OnRefreshValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ItemSelector control = sender as ItemSelector;
            // Example: RefreshedValue set to 3 while the slider sits at 2.6 rounds to 3, so the
            // slider is left alone; at 2.4 it rounds to 2, and the slider is moved to 3.
            int val = (int)e.NewValue;
            if (val >= 0)
            {
                control.RaiseEvent(new RoutedEventArgs(RefreshedEvent, control));
                // Before the control is loaded the slider is not touched; OnApplyTemplate copies a
                // non-negative RefreshedValue into SelectedIndex instead.
                if (control.IsLoaded)
                {
                    if (val != Convert.ToInt32(Math.Round(control.m_selector.Value)))
                        control.m_selector.Value = val;
                }
            }
        }
        #endregion
        #region Refreshed Event

        /// <summary>
        /// Bubbling event raised from the RefreshedValue callback with this control as its source.
        /// </summary>
        public static readonly RoutedEvent RefreshedEvent = EventManager.RegisterRoutedEvent("Refreshed",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ItemSelector));

        #region Event Routing

        // Provide CLR accessors for the event
        public event RoutedEventHandler Refreshed
        {
            add { AddHandler(RefreshedEvent, value); }
            remove { RemoveHandler(RefreshedEvent, value); }
        }
        #endregion
        #endregion
        #region Construction

        public ItemSelector()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            m_selector  = Template.FindName("selector", this)  as Slider;
            m_itemPanel = Template.FindName("itemPanel", this) as UniformGrid;
            m_stack     = Template.FindName("stack", this)     as StackPanel;
            // Preview handlers on both parts, so a key or mouse release over either one commits
            // the slider position; they do not mark the event handled, so the slider still
            // processes it.
            m_selector.PreviewKeyUp += OnKeyUp;
            m_itemPanel.PreviewKeyUp += OnKeyUp;
            m_selector.PreviewMouseUp += OnMouseUp;
            m_itemPanel.PreviewMouseUp += OnMouseUp;
            // Keeps SelectedIndex following the slider while it is dragged, before anything is
            // committed.
            m_selector.ValueChanged += m_selector_ValueChanged;
            UpdateOrientation();
            UpdateItemPlacement();
            UpdateShowTicks();
            UpdateItemOrigin();
            // Range is set before size; the size uses the current RenderSize, which
            // OnRenderSizeChanged recomputes once layout has run.
            UpdateSelectorRange();
            UpdateSelectorSize();
            // Restores a selection that was committed before the template existed.
            if (RefreshedValue >= 0)
                SelectedIndex = RefreshedValue;

            base.OnApplyTemplate();
        }
        #region Public Methods

        /// <summary>
        /// Trigger the Refreshed event
        /// </summary>
        public void Refresh()
        {
            // If SelectedIndex already equals RefreshedValue, or is -1 with nothing selected, no
            // Refreshed event is raised.
            RefreshedValue = SelectedIndex;
        }

        /// <summary>
        /// Clear the Refreshed event trigger value
        /// </summary>
        public void ClearRefresh()
        {
            // Returning to -1 means the next commit of any index counts as a change.
            RefreshedValue = -1;
        }
        #endregion
        #endregion
        #region Event Handling

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // The slider value is a double, so it is rounded to the nearest index; Math.Round
            // rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            RefreshedValue = Convert.ToInt32(Math.Round(m_selector.Value));
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            RefreshedValue = Convert.ToInt32(Math.Round(m_selector.Value));
        }

        private void m_selector_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // When the rounded index changes, OnSelectionChanged writes the integer index back to
            // the slider, snapping it: dragging from 1 to 1.7 selects index 2 and moves the slider
            // to 2.
            SelectedIndex = Convert.ToInt32(Math.Round(m_selector.Value));
        }

        /// <summary>
        /// The range and size are recalculated on every collection change. base.OnItemsChanged is
        /// called first.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // The base call runs first so Items.Count already reflects the change when range and
            // size are recomputed.
            base.OnItemsChanged(e);
            UpdateSelectorRange();
            UpdateSelectorSize();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Uses the new RenderSize, which is already set when this override runs.
            UpdateSelectorSize();
            base.OnRenderSizeChanged(sizeInfo);
        }

        private void UpdateOrientation()
        {
            if (m_selector != null && m_itemPanel != null && m_stack != null)
            {
                m_selector.Orientation = Orientation;
                // One row whose column count UniformGrid derives from the item count; the vertical
                // stack places slider and row one above the other, and the slider is centred
                // because UpdateSelectorSize makes it narrower than the control.
                if (Orientation == Orientation.Horizontal)
                {
                    m_itemPanel.Columns             = 0;
                    m_itemPanel.Rows                = 1;
                    m_selector.HorizontalAlignment  = HorizontalAlignment.Center;
                    m_selector.VerticalAlignment    = VerticalAlignment.Stretch;
                    m_stack.Orientation             = System.Windows.Controls.Orientation.Vertical;
                }
                else
                {
                    // Mirror of the horizontal case: one column of items and a horizontal stack,
                    // with the slider centred vertically.
                    m_itemPanel.Columns             = 1;
                    m_itemPanel.Rows                = 0;
                    m_selector.HorizontalAlignment  = HorizontalAlignment.Stretch;
                    m_selector.VerticalAlignment    = VerticalAlignment.Center;
                    m_stack.Orientation             = System.Windows.Controls.Orientation.Horizontal;
                }
            }
        }

        private void UpdateItemPlacement()
        {
            if (m_selector != null && m_stack != null)
            {
                if (ItemPlacement == ItemPlacement.Top_Left)
                {
                    if (ShowTicks)
                        m_selector.TickPlacement    = TickPlacement.TopLeft;
                    // Children are cleared and re-added so their order matches the placement;
                    // adding the item panel first puts the items above or left of the slider.
                    m_stack.Children.Clear();
                    m_stack.Children.Add(m_itemPanel);
                    m_stack.Children.Add(m_selector);
                }
                else
                {
                    if (ShowTicks)
                        m_selector.TickPlacement    = TickPlacement.BottomRight;
                    m_stack.Children.Clear();
                    m_stack.Children.Add(m_selector);
                    m_stack.Children.Add(m_itemPanel);
                }
            }
        }

        private void UpdateShowTicks()
        {
            if (m_selector != null)
            {
                if (ShowTicks)
                {
                    if (ItemPlacement == ItemPlacement.Top_Left)
                        m_selector.TickPlacement = TickPlacement.TopLeft;
                    else
                        m_selector.TickPlacement = TickPlacement.BottomRight;
                }
                else
                    m_selector.TickPlacement = TickPlacement.None;
            }
        }

        private void UpdateItemOrigin()
        {
            if (m_selector != null && m_itemPanel != null)
            {
                if (ItemOrigin == ItemPlacement.Top_Left)
                {
                    m_itemPanel.FlowDirection = FlowDirection.LeftToRight;
                    // A vertical slider has its minimum at the bottom, so reversing it puts index
                    // 0 at the top, beside the first grid row; a horizontal slider already starts
                    // at the left.
                    m_selector.IsDirectionReversed = Orientation == Orientation.Vertical;
                }
                else
                {
                    m_itemPanel.FlowDirection   = FlowDirection.RightToLeft;
                    // For a horizontal slider, reversing puts index 0 on the right to match the
                    // mirrored grid; a vertical slider is left unreversed.
                    m_selector.IsDirectionReversed = Orientation != Orientation.Vertical;
                }
            }
        }

        private void UpdatePageIncrement()
        {
            if (m_selector != null)
                m_selector.LargeChange = PageIncrement;
        }

        private void UpdateSelectorRange()
        {
            if (m_selector != null)
            {
                // Example: five items with the slider at 4, one removed: count is 4, so the value
                // becomes 3 and Maximum 3. With no items the slider is disabled and Maximum stays
                // at 0 rather than -1.
                int count = Items.Count;
                m_selector.IsEnabled = count > 0;
                if (m_selector.Value >= count)
                    m_selector.Value = count - 1;
                m_selector.Maximum = Math.Max(count - 1, 0);
            }
        }

        private void UpdateSelectorSize()
        {
            if (m_selector != null)
            {
                // The slider runs from the centre of the first item cell to the centre of the
                // last, which is the total length minus one cell, plus 10 pixels. Example: width
                // 500 with 5 items gives cells of 100 and a slider 410 wide.
                double size;
                if (Orientation == Orientation.Horizontal)
                {
                    if (Items.Count > 0)
                    {
                        size = (this.RenderSize.Width / Items.Count);
                        m_selector.Width = this.RenderSize.Width - size + 10;
                    }
                    else
                        m_selector.Width = 10;
                }
                else
                {
                    if (Items.Count > 0)
                    {
                        size = (this.RenderSize.Height / Items.Count);
                        m_selector.Height = this.RenderSize.Height - size + 10;
                    }
                    else
                        m_selector.Height = 10;
                }
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Keeps only the last selected item when a multi-select leaves several selected;
            // setting SelectedItem raises another selection change, which then moves the slider.
            if (SelectedItems.Count > 1)
            {
                SelectedItem = SelectedItems[SelectedItems.Count - 1];
            }
            else if (m_selector != null)
                m_selector.Value = SelectedIndex;
            base.OnSelectionChanged(e);
        }
        #endregion
    }
}
