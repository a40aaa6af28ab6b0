/*
 * List whose template pairs a panel of items with a slider. The rounded slider value drives
 * SelectedIndex, and selection changes move the slider back, so both track the same index; when
 * several items get selected, only the last one is kept. Layout properties (orientation, which
 * side the items sit on, tick marks, item origin, page step) are pushed onto the template parts by
 * Update methods. These do nothing until OnApplyTemplate has found the parts, and most are then
 * run from there. RefreshedValue records a committed choice after a key or mouse release and
 * raises the Refreshed event; Refresh and ClearRefresh set it directly.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Windows.Input;
using System.Windows.Media;

namespace SELLELIN.Controls
{
	public partial class ItemSelector : ListBox
	{
		#region Dependency Properties
			public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ItemSelector),
				new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure, OnOrientationChanged));
			public Orientation Orientation
			{
				get { return (Orientation)GetValue(OrientationProperty); }
				set { SetValue(OrientationProperty, value); }
			}
			public static readonly DependencyProperty ItemPlacementProperty = DependencyProperty.Register("ItemPlacement", typeof(ItemPlacement), typeof(ItemSelector),
				new FrameworkPropertyMetadata(ItemPlacement.Bottom_Right, FrameworkPropertyMetadataOptions.AffectsMeasure, OnItemPlacementChanged));
			public ItemPlacement ItemPlacement
			{
				get { return (ItemPlacement)GetValue(ItemPlacementProperty); }
				set { SetValue(ItemPlacementProperty, value); }
			}
			public static readonly DependencyProperty ShowTicksProperty = DependencyProperty.Register("ShowTicks", typeof(bool), typeof(ItemSelector),
				new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnShowTicksChanged));
			public bool ShowTicks
			{
				get { return (bool)GetValue(ShowTicksProperty); }
				set { SetValue(ShowTicksProperty, value); }
			}
			public static readonly DependencyProperty ItemOriginProperty = DependencyProperty.Register("ItemOrigin", typeof(ItemPlacement), typeof(ItemSelector),
				new FrameworkPropertyMetadata(ItemPlacement.Top_Left, FrameworkPropertyMetadataOptions.AffectsArrange, OnItemOriginChanged));
			public ItemPlacement ItemOrigin
			{
				get { return (ItemPlacement)GetValue(ItemOriginProperty); }
				set { SetValue(ItemOriginProperty, value); }
			}
			/// <summary>
			/// PageIncrement is copied to the slider's LargeChange whenever it changes.
			/// </summary>
			public static readonly DependencyProperty PageIncrementProperty = DependencyProperty.Register("PageIncrement", typeof(int), typeof(ItemSelector),
				new FrameworkPropertyMetadata(2, FrameworkPropertyMetadataOptions.None, OnPageIncrementChanged));
			public int PageIncrement
			{
				get { return (int)GetValue(PageIncrementProperty); }
				set { SetValue(PageIncrementProperty, value); }
			}
			/// <summary>
			/// -1 means no committed value; negative values raise no event.
			/// </summary>
			public static readonly DependencyProperty RefreshedValueProperty = DependencyProperty.Register("RefreshedValue", typeof(int), typeof(ItemSelector),
				new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsRender, OnRefreshValueChanged));
			public int RefreshedValue
			{
				get { return (int)GetValue(RefreshedValueProperty); }
				set { SetValue(RefreshedValueProperty, value); }
			}
		#endregion

		#region Dependency Propety Callbacks
			private static void OnOrientationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				(sender as ItemSelector)?.UpdateOrientation();
			}
			private static void OnItemPlacementChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				(sender as ItemSelector)?.UpdateItemPlacement();
			}
			private static void OnShowTicksChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				(sender as ItemSelector)?.UpdateShowTicks();
			}
			private static void OnItemOriginChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				(sender as ItemSelector)?.UpdateItemOrigin();
			}
			private static void OnPageIncrementChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				(sender as ItemSelector)?.UpdatePageIncrement();
			}
			/// <summary>
			/// Fires Refreshed only for values of 0 or more, and only when the value actually
			/// changes, because a dependency property callback does not run when the same value is
			/// set again. A repeated release on the same item therefore raises nothing. Once the
			/// control is loaded, the slider is moved only if its rounded value differs.
			/// </summary>
			private static void OnRefreshValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				if (!(sender is ItemSelector selector))
				{
					return;
				}
				int newValue = (int)e.NewValue;
				if (newValue >= 0)
				{
					selector.RaiseEvent(new RoutedEventArgs(RefreshedEvent, selector));
					if (selector.IsLoaded)
					{
						if (newValue != System.Convert.ToInt32(System.Math.Round(selector.m_selector.Value)))
						{
							selector.m_selector.Value = newValue;
						}
					}
				}
			}
		#endregion

		#region Events

			public event RoutedEventHandler Refreshed
			{
				add { AddHandler(RefreshedEvent, value); }
				remove { RemoveHandler(RefreshedEvent, value); }
			}

		/// <summary>
		/// Raised when selector has been refreshed
		/// </summary>
		public static readonly RoutedEvent RefreshedEvent = EventManager.RegisterRoutedEvent("Refreshed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ItemSelector));

		#endregion

		public ItemSelector()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Expects the template to contain a Slider named selector, a UniformGrid named itemPanel
		/// and a StackPanel named stack. Releasing a key or mouse button on the slider or panel
		/// commits the slider value to RefreshedValue. Applying RefreshedValue last restores a
		/// committed selection, or none for -1.
		/// </summary>
		public override void OnApplyTemplate()
		{
			m_selector = this.Template.FindName("selector", this) as Slider;
			m_itemPanel = this.Template.FindName("itemPanel", this) as UniformGrid;
			m_stack = this.Template.FindName("stack", this) as StackPanel;
			m_selector.PreviewKeyUp += OnKeyUp;
			m_itemPanel.PreviewKeyUp += OnKeyUp;
			m_selector.PreviewMouseUp += OnMouseUp;
			m_itemPanel.PreviewMouseUp += OnMouseUp;
			m_selector.ValueChanged += m_selector_ValueChanged;
			UpdateOrientation();
			UpdateItemPlacement();
			UpdateShowTicks();
			UpdateItemOrigin();
			UpdateSelectorRange();
			UpdateSelectorSize();
			SelectedIndex = RefreshedValue;
			base.OnApplyTemplate();
		}
		#region Event Handling
			/// <summary>
			/// Refresh commits the current selection. ClearRefresh resets to -1, which raises no
			/// Refreshed event.
			/// </summary>
			public void Refresh()
			{
				RefreshedValue = SelectedIndex;
			}
			public void ClearRefresh()
			{
				RefreshedValue = -1;
			}
			/// <summary>
			/// The preview handlers run for releases anywhere inside the slider or the item panel
			/// and commit the rounded slider position.
			/// </summary>
			private void OnKeyUp(object sender, KeyEventArgs e)
			{
				RefreshedValue = System.Convert.ToInt32(System.Math.Round(m_selector.Value));
			}
			private void OnMouseUp(object sender, MouseButtonEventArgs e)
			{
				RefreshedValue = System.Convert.ToInt32(System.Math.Round(m_selector.Value));
			}

			/// <summary>
			/// Math.Round rounds halves to even, so a value of 2.5 selects index 2 and 3.5 selects
			/// index 4.
			/// </summary>
			private void m_selector_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
			{
				SelectedIndex = System.Convert.ToInt32(System.Math.Round(m_selector.Value));
			}

			/// <summary>
			/// The base implementation is called first; then the slider range and size are refreshed.
			/// </summary>
			protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
			{
				base.OnItemsChanged(e);
				UpdateSelectorRange();
				UpdateSelectorSize();
			}
			/// <summary>
			/// Slider length is derived from RenderSize, so it is recomputed on each resize.
			/// </summary>
			protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
			{
				UpdateSelectorSize();
				base.OnRenderSizeChanged(sizeInfo);
			}
		#endregion

		#region Update Facilities
			/// <summary>
			/// Horizontal: one row whose column count follows the item count (Columns 0), with the
			/// stack placing items and slider one above the other. Vertical: one column, with the
			/// stack placing them side by side. The slider is centred across the control, which
			/// keeps the shortened length from UpdateSelectorSize lined up with the items.
			/// </summary>
			private void UpdateOrientation()
			{
				if (m_selector == null || m_itemPanel == null || m_stack == null)
				{
					return;
				}

				m_selector.Orientation = Orientation;
				if (Orientation == Orientation.Horizontal)
				{
					m_itemPanel.Columns = 0;
					m_itemPanel.Rows = 1;

					m_selector.HorizontalAlignment = HorizontalAlignment.Center;
					m_selector.VerticalAlignment = VerticalAlignment.Stretch;

					m_stack.Orientation = System.Windows.Controls.Orientation.Vertical;
				}
				else
				{
					m_itemPanel.Columns = 1;
					m_itemPanel.Rows = 0;

					m_selector.HorizontalAlignment = HorizontalAlignment.Stretch;
					m_selector.VerticalAlignment = VerticalAlignment.Center;
					m_stack.Orientation = System.Windows.Controls.Orientation.Horizontal;
				}
			}
			/// <summary>
			/// Bottom_Right puts the item panel first in the stack and the slider after it, with
			/// ticks on the TopLeft side facing the items; the other placement reverses both. Ticks
			/// are only set here when ShowTicks is on; otherwise they stay as UpdateShowTicks left
			/// them.
			/// </summary>
			private void UpdateItemPlacement()
			{
				if(m_selector == null || m_stack == null)
				{
					return;
				}

				if(ItemPlacement == ItemPlacement.Bottom_Right)
				{
					if (ShowTicks)
					{
						m_selector.TickPlacement = TickPlacement.TopLeft;
					}
					m_stack.Children.Clear();
					m_stack.Children.Add(m_itemPanel);
					m_stack.Children.Add(m_selector);
				}
				else
				{
					if (ShowTicks)
					{
						m_selector.TickPlacement = TickPlacement.BottomRight;
					}
					m_stack.Children.Clear();
					m_stack.Children.Add(m_selector);
					m_stack.Children.Add(m_itemPanel);
				}
			}
			/// <summary>
			/// Picks the same tick side as UpdateItemPlacement, so the two stay consistent
			/// whichever property changes.
			/// </summary>
			private void UpdateShowTicks()
			{
				if(m_selector == null)
				{
					return;
				}

				if(ShowTicks)
				{
					m_selector.TickPlacement = ItemPlacement == ItemPlacement.Bottom_Right ? TickPlacement.TopLeft : TickPlacement.BottomRight;
				}
				else
				{
					m_selector.TickPlacement = TickPlacement.None;
				}
			}
			/// <summary>
			/// A vertical slider runs bottom to top by default, so Top_Left reverses it only when
			/// vertical, making the top item index 0. The other origin flows items right to left
			/// and reverses a horizontal slider instead.
			/// </summary>
			private void UpdateItemOrigin()
			{
				if (m_selector == null || m_itemPanel == null)
				{
					return;
				}

				if(ItemOrigin == ItemPlacement.Top_Left)
				{
					m_itemPanel.FlowDirection = FlowDirection.LeftToRight;
					m_selector.IsDirectionReversed = Orientation == Orientation.Vertical;
				}
				else
				{
					m_itemPanel.FlowDirection = FlowDirection.RightToLeft;
					m_selector.IsDirectionReversed = !(Orientation == Orientation.Vertical);
				}
			}
			private void UpdatePageIncrement()
			{
				if (m_selector != null)
				{
					m_selector.LargeChange = PageIncrement;
				}
			}
			/// <summary>
			/// Disables the slider when there are no items and clamps its value before shrinking
			/// Maximum. For example, five items give Maximum 4, and a value of 6 becomes 4.
			/// </summary>
			private void UpdateSelectorRange()
			{
				if(m_selector == null)
				{
					return;
				}

				int itemCount = Items.Count;
				m_selector.IsEnabled = itemCount > 0;
				if(m_selector.Value >= itemCount)
				{
					m_selector.Value = itemCount - 1;
				}
				m_selector.Maximum = System.Math.Max(itemCount - 1, 0);
			}
			/// <summary>
			/// The slider spans the control minus one item slot, plus 10, so its ends sit near the
			/// centres of the first and last items. Width 400 with 4 items gives slots of 100 and a
			/// slider of 310, running from x 45 to 355 when centred, against item centres at 50 and
			/// 350.
			/// </summary>
			private void UpdateSelectorSize()
			{
				if (m_selector == null)
				{
					return;
				}
				if (Orientation == Orientation.Horizontal)
				{
					if (Items.Count > 0)
					{
						var width = this.RenderSize.Width / Items.Count;
						m_selector.Width = this.RenderSize.Width - width + 10;
					}
					else
					{
						m_selector.Width = 10;
					}
				}
				else
				{
					if (Items.Count > 0)
					{
						var height = this.RenderSize.Height / Items.Count;
						m_selector.Height = this.RenderSize.Height - height + 10;
					}
					else
					{
						m_selector.Height = 10;
					}
				}
			}
		#endregion

		#region Event Handling

			/// <summary>
			/// Keeps only the last entry when several items are selected. Setting SelectedItem
			/// re-enters this method with a single item, which then moves the slider. Moving the
			/// slider raises ValueChanged, which writes the same SelectedIndex back and stops
			/// there.
			/// </summary>
			protected override void OnSelectionChanged(SelectionChangedEventArgs e)
			{
				if(SelectedItems.Count > 1)
				{
					SelectedItem = SelectedItems[SelectedItems.Count - 1];
				}
				else if(m_selector != null)
				{
					m_selector.Value = SelectedIndex;
				}
				base.OnSelectionChanged(e);
			}

		#endregion


		/// <summary>
		/// Template parts found in OnApplyTemplate; null before that.
		/// </summary>
		private Slider m_selector;
		private UniformGrid m_itemPanel;
		private StackPanel m_stack;

	}
}
