/*
 * A WPF control that shows a three-stage mapping: input elements, function parameter elements and
 * output elements, with two connection columns and two functoid columns between them. It reads its
 * FunctionMapVM from DataContext. It subscribes to seven of that view model's collections and
 * sends each change, with the matching cached column view, to the base class's typed change
 * handlers. The overridden measure, extent, realize and arrange members each apply the same base
 * helper to every column view of the relevant kind. GetView, GetColumn and GetFunctoidColumn turn
 * a connect item or an x position back into a view or column. Subscription happens on Loaded and
 * on DataContext changes after load, and a view model is always detached before it is attached.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
    /// <summary>
    /// Fills in the column-specific overrides of Mapper for the input, function parameter and
    /// output layout, with two functoid and two connection columns.
    /// </summary>
    public class FunctionMapper : Mapper
    {
        /// <summary>
        /// Creates the view once and keeps it. Each read rebinds Column to the current view model's
        /// InputItemsCol, so after a DataContext change the same instance follows the new column.
        /// Without a view model it keeps whatever column it had.
        /// </summary>
        public ItemColumnView InputColView
        {
            get
            {
                if (m_inputView == null)
                {
                    m_inputView = new ItemColumnView();
                }

                if (HasViewModel)
                {
                    m_inputView.Column = ViewModel.InputItemsCol;
                }

                return m_inputView;
            }
        }

        /// <summary>
        /// Same lazy-create-and-rebind pattern, bound to the column that holds
        /// FunctionParamElements.
        /// </summary>
        public ItemColumnView FunctionParamColView
        {
            get
            {
                if (m_paramView == null)
                {
                    m_paramView = new ItemColumnView();
                }

                if (HasViewModel)
                {
                    m_paramView.Column = ViewModel.FunctionItemsCol;
                }

                return m_paramView;
            }
        }

        /// <summary>
        /// Same pattern, bound to OutputItemsCol.
        /// </summary>
        public ItemColumnView OutputColView
        {
            get
            {
                if (m_outputView == null)
                {
                    m_outputView = new ItemColumnView();
                }

                if (HasViewModel)
                {
                    m_outputView.Column = ViewModel.OutputItemsCol;
                }

                return m_outputView;
            }
        }

        /// <summary>
        /// Same pattern for the first connection column, which the Connections1 collection feeds.
        /// </summary>
        public ConnectionColumnView ConnectionCol1View
        {
            get
            {
                if (m_con1View == null)
                {
                    m_con1View = new ConnectionColumnView();
                }

                if (HasViewModel)
                {
                    m_con1View.Column = ViewModel.Connections1Col;
                }

                return m_con1View;
            }
        }

        /// <summary>
        /// Same pattern for the second connection column, fed by Connections2.
        /// </summary>
        public ConnectionColumnView ConnectionCol2View
        {
            get
            {
                if (m_con2View == null)
                {
                    m_con2View = new ConnectionColumnView();
                }

                if (HasViewModel)
                {
                    m_con2View.Column = ViewModel.Connections2Col;
                }

                return m_con2View;
            }
        }

        /// <summary>
        /// Same pattern for the first functoid column, fed by Functoids1.
        /// </summary>
        public FunctoidColumnView FunctoidCol1View
        {
            get
            {
                if (m_func1View == null)
                {
                    m_func1View = new FunctoidColumnView();
                }

                if (HasViewModel)
                {
                    m_func1View.Column = ViewModel.Functoids1Col;
                }

                return m_func1View;
            }
        }

        /// <summary>
        /// Same pattern for the second functoid column, fed by Functoids2.
        /// </summary>
        public FunctoidColumnView FunctoidCol2View
        {
            get
            {
                if (m_func2View == null)
                {
                    m_func2View = new FunctoidColumnView();
                }

                if (HasViewModel)
                {
                    m_func2View.Column = ViewModel.Functoids2Col;
                }

                return m_func2View;
            }
        }


        /// <summary>
        /// Subscribing waits for Loaded, since Init reads DataContext and attaches collection
        /// handlers. Loaded can fire more than once, and Init copes with that.
        /// </summary>
        public FunctionMapper()
        {
            DataContextChanged += FunctionMapper_DataContextChanged;
            Loaded += (sender, args) => Init();
        }

        /// <summary>
        /// If the old DataContext is not a FunctionMapVM, the cast gives null and Unsubscribe
        /// returns at once.
        /// </summary>
        private void FunctionMapper_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model is unsubscribed, loaded or not. Before the control is loaded,
            // the Loaded handler does the subscribing, so only changes after load subscribe the
            // new one.
            Unsubscribe(e.OldValue as FunctionMapVM);
            if (IsLoaded)
                Init();
        }

        /// <summary>
        /// Removing a handler that was never added does nothing on a .NET event. So detaching first
        /// is harmless on the first load and prevents double handlers on later loads or context
        /// changes.
        /// </summary>
        private void Init()
        {
            FunctionMapVM vm = ViewModel;
            // A load after an unload finds the view model still subscribed, so it is detached first.
            Unsubscribe(vm);
            if (vm != null)
            {
                vm.InputElements.CollectionChanged += InputsChanged;
                vm.Connections1.CollectionChanged += Connections1Changed;
                vm.Functoids1.CollectionChanged += Functoids1Changed;
                vm.FunctionParamElements.CollectionChanged += PrototypesChanged;
                vm.Connections2.CollectionChanged += Connections2Changed;
                vm.Functoids2.CollectionChanged += Functoids2Changed;
                vm.OutputElements.CollectionChanged += OutputsChanged;
            }
        }

        /// <summary>
        /// Must name exactly the seven collections and handlers that Init attaches. A collection
        /// left out here would keep calling this control after its view model is replaced.
        /// </summary>
        private void Unsubscribe(FunctionMapVM vm)
        {
            if (vm == null) return;
            vm.InputElements.CollectionChanged -= InputsChanged;
            vm.Connections1.CollectionChanged -= Connections1Changed;
            vm.Functoids1.CollectionChanged -= Functoids1Changed;
            vm.FunctionParamElements.CollectionChanged -= PrototypesChanged;
            vm.Connections2.CollectionChanged -= Connections2Changed;
            vm.Functoids2.CollectionChanged -= Functoids2Changed;
            vm.OutputElements.CollectionChanged -= OutputsChanged;
        }

        /// <summary>
        /// Null whenever DataContext is missing or is any other type. Members below check for that
        /// through HasViewModel or an explicit null test.
        /// </summary>
        public FunctionMapVM ViewModel
        {
            get { return DataContext as FunctionMapVM; }
        }

        /// <summary>
        /// On Reset, NewItems and OldItems are null, so both sequences are null and only the reset
        /// flag carries the change. The typed range variable casts each element lazily, when
        /// ItemCollectionChanged enumerates the sequence, not here.
        /// </summary>
        private void InputsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool reset = args.Action == NotifyCollectionChangedAction.Reset;
            var newItems = args.NewItems == null ? null :  (from MapElementViewModel item in args.NewItems select item);
            var oldItems = args.OldItems == null ? null : (from MapElementViewModel item in args.OldItems select item);
            ItemCollectionChanged(reset, InputColView, newItems, oldItems);
        }

        /// <summary>
        /// Same conversion as InputsChanged, aimed at the function parameter column view.
        /// </summary>
        private void PrototypesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool reset = args.Action == NotifyCollectionChangedAction.Reset;
            var newItems = args.NewItems == null ? null : (from MapElementViewModel item in args.NewItems select item);
            var oldItems = args.OldItems == null ? null : (from MapElementViewModel item in args.OldItems select item);
            ItemCollectionChanged(reset, FunctionParamColView, newItems, oldItems);
        }

        /// <summary>
        /// Same conversion, aimed at the output column view.
        /// </summary>
        private void OutputsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool reset = args.Action == NotifyCollectionChangedAction.Reset;
            var newItems = args.NewItems == null ? null : (from MapElementViewModel item in args.NewItems select item);
            var oldItems = args.OldItems == null ? null : (from MapElementViewModel item in args.OldItems select item);
            ItemCollectionChanged(reset, OutputColView, newItems, oldItems);
        }
        /// <summary>
        /// Connection collections hold MapEntryViewModel items and go to the connection-specific
        /// base handler.
        /// </summary>
        private void Connections1Changed(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool reset = args.Action == NotifyCollectionChangedAction.Reset;
            var newItems = args.NewItems == null ? null : (from MapEntryViewModel item in args.NewItems select item);
            var oldItems = args.OldItems == null ? null : (from MapEntryViewModel item in args.OldItems select item);
            ConnectionCollectionChanged(reset, ConnectionCol1View, newItems, oldItems);
        }

        /// <summary>
        /// Same as Connections1Changed, for the second connection column.
        /// </summary>
        private void Connections2Changed(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool reset = args.Action == NotifyCollectionChangedAction.Reset;
            var newItems = args.NewItems == null ? null : (from MapEntryViewModel item in args.NewItems select item);
            var oldItems = args.OldItems == null ? null : (from MapEntryViewModel item in args.OldItems select item);
            ConnectionCollectionChanged(reset, ConnectionCol2View, newItems, oldItems);
        }

        /// <summary>
        /// Functoid collections hold FunctoidViewModel items and go to the functoid-specific base
        /// handler.
        /// </summary>
        private void Functoids1Changed(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool reset = args.Action == NotifyCollectionChangedAction.Reset;
            var newItems = args.NewItems == null ? null : (from FunctoidViewModel item in args.NewItems select item);
            var oldItems = args.OldItems == null ? null : (from FunctoidViewModel item in args.OldItems select item);
            FunctoidCollectionChanged(reset, FunctoidCol1View, newItems, oldItems);
        }

        /// <summary>
        /// Same as Functoids1Changed, for the second functoid column.
        /// </summary>
        private void Functoids2Changed(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool reset = args.Action == NotifyCollectionChangedAction.Reset;
            var newItems = args.NewItems == null ? null : (from FunctoidViewModel item in args.NewItems select item);
            var oldItems = args.OldItems == null ? null : (from FunctoidViewModel item in args.OldItems select item);
            FunctoidCollectionChanged(reset, FunctoidCol2View, newItems, oldItems);
        }

        /// <summary>
        /// Measures the three item columns and both functoid columns. The connection column views
        /// are not measured here.
        /// </summary>
        protected override void MeasureChildren()
        {
            if (HasViewModel)
            {
                FunctionMapVM vm = ViewModel;

                MeasureItemColumn(InputColView);
                MeasureItemColumn(FunctionParamColView);
                MeasureItemColumn(OutputColView);
                MeasureFunctoidColumn(FunctoidCol1View);
                MeasureFunctoidColumn(FunctoidCol2View);
            }
        }

        /// <summary>
        /// Computes the scrollable content size and passes it to UpdateExtent, or a zero size when
        /// there is no view model. Width: each functoid column gets its content width, and the two
        /// are stretched to fill whatever the item columns leave of the viewport. Height comes from
        /// the highest row index in any column.
        /// </summary>
        protected override void CalculateExtent()
        {
            if (HasViewModel)
            {
                Size extent = new Size(0.0, 0.0);

                FunctionMapVM vm = ViewModel;

                // Get number of rows per items column.
                int inputRows = 0;
                int funcRows = 0;
                int outputRows = 0;

                // Row counts are the largest Index in each collection, not the element count. An
                // empty collection leaves 0.
                if (vm.InputElements.Any())
                {
                    inputRows = vm.InputElements.Max(elem => elem.Index);
                }

                if (vm.FunctionParamElements.Any())
                {
                    funcRows = vm.FunctionParamElements.Max(elem => elem.Index);
                }

                if (vm.OutputElements.Any())
                {
                    outputRows = vm.OutputElements.Max(elem => elem.Index);
                }

                // Get the functoid widths.
                double width1;
                // The rightmost functoid edge plus a fixed 12.0 gives the needed width, with
                // ConnectionSpace as a floor. Example: functoids ending at 180 and 240 give 252,
                // or ConnectionSpace if that is larger.
                if (vm.Functoids1.Any())
                {
                    width1 = vm.Functoids1.Max(functoid => functoid.X + functoid.ViewWidth);
                    width1 += 12.0;
                    width1 = Math.Max(width1, ConnectionSpace);
                }
                else
                {
                    width1 = ConnectionSpace;
                }

                double width2;
                if (vm.Functoids2.Any())
                {
                    width2 = vm.Functoids2.Max(functoid => functoid.X + functoid.ViewWidth);
                    width2 += 12.0;
                    width2 = Math.Max(width2, ConnectionSpace);
                }
                else
                {
                    width2 = ConnectionSpace;
                }

                // These are written to the view model columns first, so the split below compares
                // and overwrites the stored widths.
                vm.Functoids1Col.Width = width1;
                vm.Functoids2Col.Width = width2;

                // May be negative when the item columns alone exceed the viewport. Then the first
                // branch below always applies.
                double restWidth = ViewportWidth - (vm.InputItemsCol.Width + vm.FunctionItemsCol.Width + vm.OutputItemsCol.Width);

                // Get the additional width caused by the functoid columns.
                double functoidColsWidth;
                double funcWidth = vm.Functoids1Col.Width + vm.Functoids2Col.Width;

                // If the functoids need more than the space left, they keep their widths and the
                // extent grows past the viewport. When the two equal restWidth exactly, the else
                // branch runs and gives the same total.
                if (funcWidth > restWidth)
                {
                    functoidColsWidth = funcWidth;
                }
                else
                {
                    // The columns share the spare space. Example: restWidth 600, so half is 300.
                    // If width1 is 350, width2 becomes 250. If both are under 300, each becomes
                    // 300. The total always equals restWidth, so extent.Width equals ViewportWidth
                    // here.
                    double halfRestWidth = restWidth / 2.0;
                    functoidColsWidth = restWidth;

                    if (vm.Functoids1Col.Width > halfRestWidth)
                    {
                        vm.Functoids2Col.Width = restWidth - vm.Functoids1Col.Width;
                    }
                    else if (vm.Functoids2Col.Width > halfRestWidth)
                    {
                        vm.Functoids1Col.Width = restWidth - vm.Functoids2Col.Width;
                    }
                    else
                    {
                        vm.Functoids1Col.Width = halfRestWidth;
                        vm.Functoids2Col.Width = halfRestWidth;
                    }
                }

                extent.Width = vm.InputItemsCol.Width + vm.FunctionItemsCol.Width + vm.OutputItemsCol.Width + functoidColsWidth;

                // Determine maximum height of the mapper content.
                int maxFunctoidRows = 0;

                // Functoids can extend below the item rows, so their LastIndex values count toward
                // the height.
                if (vm.Functoids.Any())
                {
                    maxFunctoidRows = vm.Functoids.Max(functoid => functoid.LastIndex);
                }

                // Indexes start at 0, hence the +1. Example: the highest index is 4 and RowHeight
                // is 20. That gives (4 + 1) * 20 = 100, and with the two title rows below, 140.
                double colHeight = (MathUtility.Max(inputRows, funcRows, outputRows, maxFunctoidRows) + 1) * RowHeight;

                // Add some space for the titles
                colHeight += RowHeight * 2.0;

                extent.Height = colHeight;

                UpdateExtent(extent);
            }
            else
            {
                UpdateExtent(new Size(0.0, 0.0));
            }
        }

        /// <summary>
        /// Realizes the three item columns from their element collections. Returns true only when a
        /// view model is present.
        /// </summary>
        protected override bool RealizeElements()
        {
            if (HasViewModel)
            {
                FunctionMapVM vm = ViewModel;

                RealizeItemColumn(InputColView, vm.InputElements);
                RealizeItemColumn(FunctionParamColView, vm.FunctionParamElements);
                RealizeItemColumn(OutputColView, vm.OutputElements);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Realizes both functoid columns from Functoids1 and Functoids2. Returns false without a
        /// view model.
        /// </summary>
        protected override bool RealizeFunctoids()
        {
            if (HasViewModel)
            {
                FunctionMapVM vm = ViewModel;

                RealizeFunctoidColumn(FunctoidCol1View, vm.Functoids1);
                RealizeFunctoidColumn(FunctoidCol2View, vm.Functoids2);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Realizes both connection columns from Connections1 and Connections2. Returns false
        /// without a view model.
        /// </summary>
        protected override bool RealizeConnections()
        {
            if (HasViewModel)
            {
                FunctionMapVM vm = ViewModel;

                RealizeConnectionColumn(ConnectionCol1View, vm.Connections1);
                RealizeConnectionColumn(ConnectionCol2View, vm.Connections2);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Arranges the three item columns only. Functoids and connections have their own arrange
        /// overrides below.
        /// </summary>
        protected override void ArrangeElements()
        {
            if (HasViewModel)
            {
                ArrangeItemColumn(InputColView);
                ArrangeItemColumn(FunctionParamColView);
                ArrangeItemColumn(OutputColView);
            }
        }

        /// <summary>
        /// Arranges both functoid column views.
        /// </summary>
        protected override void ArrangeFunctoids()
        {
            if (HasViewModel)
            {
                ArrangeFunctoidColumn(FunctoidCol1View);
                ArrangeFunctoidColumn(FunctoidCol2View);
            }
        }

        /// <summary>
        /// Arranges both connection column views.
        /// </summary>
        protected override void ArrangeConnections()
        {
            if (HasViewModel)
            {
                ArrangeConnectionColumn(ConnectionCol1View);
                ArrangeConnectionColumn(ConnectionCol2View);
            }
        }

        /// <summary>
        /// Finds the on-screen view for a connect item. The Detail of its map item's column chooses
        /// which column view to search, and MapItem.View is the key into that view's RealizedItems.
        /// Item columns return the element view directly. Functoid columns find the functoid view
        /// and then ask it for the view of this parameter, cast to FunctoidParamVM. Null comes back
        /// for a null item or view, an unrealized view, or an unmatched Detail.
        /// </summary>
        protected override IConnectItemView GetView(IConnectItem iConnectItem)
        {
            if (iConnectItem == null || iConnectItem.MapItem.View == null)
            {
                return null;
            }

            switch ((iConnectItem.MapItem.Column as FunctionMapColumn).Detail)
            {
                case FunctionMapColumn.ColumnDetail.INPUT:
                    if (InputColView.RealizedItems.TryGetValue(iConnectItem.MapItem.View, out MapElementView inputView))
                    {
                        return inputView;
                    }
                    break;
                case FunctionMapColumn.ColumnDetail.FUNCTION:
                    if (FunctionParamColView.RealizedItems.TryGetValue(iConnectItem.MapItem.View, out MapElementView funcView))
                    {
                        return funcView;
                    }
                    break;
                case FunctionMapColumn.ColumnDetail.OUTPUT:
                    if (OutputColView.RealizedItems.TryGetValue(iConnectItem.MapItem.View, out MapElementView outputView))
                    {
                        return outputView;
                    }
                    break;
                case FunctionMapColumn.ColumnDetail.FUNCTOIDS_1:
                    if (FunctoidCol1View.RealizedItems.TryGetValue(iConnectItem.MapItem.View, out FunctoidView functoidView1))
                    {
                        return functoidView1.GetParamView(iConnectItem as FunctoidParamVM);
                    }
                    break;
                case FunctionMapColumn.ColumnDetail.FUNCTOIDS_2:
                    if (FunctoidCol2View.RealizedItems.TryGetValue(iConnectItem.MapItem.View, out FunctoidView functoidView2))
                    {
                        return functoidView2.GetParamView(iConnectItem as FunctoidParamVM);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// The middles of the two functoid columns are the boundaries. An x at or left of
        /// Functoids1Col.Middle picks the input column, an x up to Functoids2Col.Middle picks the
        /// function parameter column, and anything further right picks the output column. Returns
        /// null without a view model.
        /// </summary>
        public override MapColumn GetColumn(double x)
        {
            FunctionMapVM vm = ViewModel;
            if (vm == null) return null;

            if (x <= vm.Functoids1Col.Middle)
            {
                return vm.InputItemsCol;
            }
            else if (x <= vm.Functoids2Col.Middle)
            {
                return vm.FunctionItemsCol;
            }
            else
            {
                return vm.OutputItemsCol;
            }
        }
        
        /// <summary>
        /// Splits at the middle of the function parameter column, strictly: an x exactly on that
        /// middle picks the second functoid column. relativeX is measured from the chosen column's
        /// Left and clamped to 0. Example: Left 400 and x 380 give 0.
        /// </summary>
        public override MapColumn GetFunctoidColumn(double x, out double relativeX)
        {
            FunctionMapVM vm = ViewModel;
            if (vm == null)
            {
                relativeX = 0.0;
                return null;
            }

            if (x < vm.FunctionItemsCol.Middle)
            {
                relativeX = x - vm.Functoids1Col.Left;
                relativeX = Math.Max(relativeX, 0.0);
                return vm.Functoids1Col;
            }
            else
            {
                relativeX = x - vm.Functoids2Col.Left;
                relativeX = Math.Max(relativeX, 0.0);
                return vm.Functoids2Col;
            }
        }

        /// <summary>
        /// Cached column views, created on first property read and kept for the control's lifetime.
        /// Read them through the properties so that Column is rebound to the current view model.
        /// </summary>
        private ItemColumnView m_inputView;
        private ItemColumnView m_paramView;
        private ItemColumnView m_outputView;
        private ConnectionColumnView m_con1View;
        private ConnectionColumnView m_con2View;
        private FunctoidColumnView m_func1View;
        private FunctoidColumnView m_func2View;
    }
}
