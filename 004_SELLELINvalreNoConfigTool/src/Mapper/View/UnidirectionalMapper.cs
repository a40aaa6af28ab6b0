/*
 * Lays out a one-directional map as input items, functoids, connections and output items, each
 * drawn by one lazily created column view that is pointed at the current UniDirMapVM's column on
 * every access. When a data context arrives while loaded, or on Loaded, it subscribes to the
 * model's four observable collections and forwards each change, typed, to the base collection
 * handlers. The overrides supply the base layout passes: measuring, computing the extent from row
 * indices and functoid positions, and realizing and arranging each column. Those passes do
 * nothing, return false or give an empty extent when HasViewModel is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.Specialized;
using System.Windows.Controls;

using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;




namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
    /// <summary>
    /// View components who need only a single instance
    /// Mapper view model requires a single instance of those, because the ViewModels
    /// depend on the respective views
    /// </summary>
    public class UnidirectionalMapper : Mapper
    {
        /// <summary>
        /// Cached column views, created on first access by the properties below and kept across
        /// model changes.
        /// </summary>
        private ItemColumnView m_inputView;
        private ItemColumnView m_outputView;
        private ConnectionColumnView m_conView;
        private FunctoidColumnView m_funcView;

        /// <summary>
        /// Lazily creates the input column view. Every get, not only the first, re-points its
        /// Column at the current model's InputItemsCol when HasViewModel holds, so a new data
        /// context is picked up without recreating the view. The other three properties follow the
        /// same pattern.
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
                    m_inputView.Column = ViewModel.InputItemsCol;

                return m_inputView;
            }
        }

        public ItemColumnView OutputColView
        {
            get
            {
                if (m_outputView == null)
                {
                    m_outputView = new ItemColumnView();
                }

                if (HasViewModel)
                    m_outputView.Column = ViewModel.OutputItemsCol;

                return m_outputView;
            }
        }

        public ConnectionColumnView ConnectionColView
        {
            get
            {
                if (m_conView == null)
                {
                    m_conView = new ConnectionColumnView();
                }

                if (HasViewModel)
                    m_conView.Column = ViewModel.ConnectionsCol;

                return m_conView;
            }
        }

        public FunctoidColumnView FunctoidColView
        {
            get
            {
                if (m_funcView == null)
                {
                    m_funcView = new FunctoidColumnView();
                }

                if (HasViewModel)
                    m_funcView.Column = ViewModel.FunctoidsCol;

                return m_funcView;
            }
        }


        public UnidirectionalMapper()
        {
            DataContextChanged += UnidirectionalMapper_DataContextChanged;

            Loaded += (sender, args) => Init();
        }

        private void UnidirectionalMapper_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach from the old model first, loaded or not, so a replaced model no longer drives
            // these column views. Before load, Init runs on Loaded instead.
            Unsubscribe(e.OldValue as UniDirMapVM);
            if (IsLoaded)
                Init();
        }

        /// <summary>
        /// Attaches the four collection handlers to the current model; a context that is not a
        /// UniDirMapVM leaves nothing attached after the detach.
        /// </summary>
        private void Init()
        {
            // A load after an unload finds the model still subscribed, so it is detached first.
            Unsubscribe(ViewModel);
            if (ViewModel is UniDirMapVM modelNew)
            {
                modelNew.InputElements.CollectionChanged += InputsChanged;
                modelNew.OutputElements.CollectionChanged += OutputsChanged;
                modelNew.ObsConnections.CollectionChanged += ConnectionsChanged;
                modelNew.ObsFunctoids.CollectionChanged += FunctoidsChanged;
            }
        }

        /// <summary>
        /// Null is ignored, and removing a handler that was never attached has no effect, so this
        /// may run on a model that was never subscribed.
        /// </summary>
        private void Unsubscribe(UniDirMapVM model)
        {
            if (model == null) return;
            model.InputElements.CollectionChanged -= InputsChanged;
            model.OutputElements.CollectionChanged -= OutputsChanged;
            model.ObsConnections.CollectionChanged -= ConnectionsChanged;
            model.ObsFunctoids.CollectionChanged -= FunctoidsChanged;
        }

        public UniDirMapVM ViewModel => DataContext as UniDirMapVM;


        /// <summary>
        /// On Reset both item lists are null, and one of them is null for an Add or Remove. The
        /// base handler then receives the reset flag with null lists. Cast is deferred, so items
        /// are cast only when that handler enumerates them. The other three handlers differ only in
        /// element type and target column view.
        /// </summary>
        private void InputsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool reset = args.Action == NotifyCollectionChangedAction.Reset;

            IEnumerable<MapElementViewModel> newItems = args.NewItems?.Cast<MapElementViewModel>();
            IEnumerable<MapElementViewModel> oldItems = args.OldItems?.Cast<MapElementViewModel>();

            ItemCollectionChanged(reset, InputColView, newItems, oldItems);
        }

        private void OutputsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool reset = args.Action == NotifyCollectionChangedAction.Reset;

            IEnumerable<MapElementViewModel> newItems = args.NewItems?.Cast<MapElementViewModel>();
            IEnumerable<MapElementViewModel> oldItems = args.OldItems?.Cast<MapElementViewModel>();

            ItemCollectionChanged(reset, OutputColView, newItems, oldItems);
        }

        private void ConnectionsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool reset = args.Action == NotifyCollectionChangedAction.Reset;

            IEnumerable<MapEntryViewModel> newItems = args.NewItems?.Cast<MapEntryViewModel>();
            IEnumerable<MapEntryViewModel> oldItems = args.OldItems?.Cast<MapEntryViewModel>();

            ConnectionCollectionChanged(reset, ConnectionColView, newItems, oldItems);
        }

        private void FunctoidsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool reset = args.Action == NotifyCollectionChangedAction.Reset;

            IEnumerable<FunctoidViewModel> newItems = args.NewItems?.Cast<FunctoidViewModel>();
            IEnumerable<FunctoidViewModel> oldItems = args.OldItems?.Cast<FunctoidViewModel>();

            FunctoidCollectionChanged(reset, FunctoidColView, newItems, oldItems);
        }



        /// <summary>
        /// Only the two item columns and the functoid column are measured here; the connection
        /// column is not.
        /// </summary>
        protected override void MeasureChildren()
        {
            if (HasViewModel)
            {
                MeasureItemColumn(InputColView);
                MeasureItemColumn(OutputColView);
                MeasureFunctoidColumn(FunctoidColView);
            }
        }

        /// <summary>
        /// Width is the sum of the three column widths. Height counts rows up to the largest row
        /// index among inputs, outputs and functoids, plus two extra rows.
        /// </summary>
        protected override void CalculateExtent()
        {
            if (HasViewModel)
            {
                Size extent = new Size(0, 0);

                UniDirMapVM model = ViewModel;


                // First determine the number of rows
                int inputRow = 0;

                // The largest index is used rather than a count, so gaps in indices still reserve
                // rows; an empty list keeps row 0.
                if (model.InputElements.Any())
                    inputRow = model.InputElements.Max(elem => elem.Index);

                int outputRow = 0;

                if (model.OutputElements.Any())
                    outputRow = model.OutputElements.Max(elem => elem.Index);


                // Connections need no space anymore (Define Width 0)

                // Calculate the minimum width of the functoid column
                double functoidWidth;

                int functoidRow = 0;

                if (model.Functoids.Any())
                {
                    // Width reaches the right edge of the farthest functoid plus 12, but never
                    // falls below ConnectionSpace. For example, X 80 with ViewWidth 120 gives 212,
                    // which is kept when ConnectionSpace is 150.
                    functoidWidth = model.Functoids.Max(functoid => functoid.X + functoid.ViewWidth);

                    functoidWidth += 12;

                    functoidWidth = Math.Max(functoidWidth, ConnectionSpace);

                    // Functoids add their largest LastIndex to the row comparison, next to the
                    // item indices.
                    functoidRow = model.Functoids.Max(functoid => functoid.LastIndex);
                }
                else
                {
                    functoidWidth = ConnectionSpace;
                }


                // The functoid column also fills viewport space the item columns leave. With a
                // viewport of 800 and item columns of 250 each, a required 212 grows to 300, so
                // the total width equals the viewport.
                model.FunctoidsCol.Width = Math.Max(functoidWidth, ViewportWidth - (model.InputItemsCol.Width + model.OutputItemsCol.Width));




                // Calculate the new extent of this component
                extent.Width = model.InputItemsCol.Width + model.FunctoidsCol.Width + model.OutputItemsCol.Width;


                // The +1 turns the largest index into a row count. Largest index 5 gives 6 rows,
                // which is 120 with a RowHeight of 20; the two extra rows then make 160. With no
                // elements at all the height is still three rows.
                double height = (MathUtility.Max(inputRow, outputRow, functoidRow) + 1) * RowHeight;

                // Add RowHeight two times, one for the Goto function, one for the RulePath function
                height += RowHeight * 2;

                extent.Height = height;


                UpdateExtent(extent);
            }
            else
            {
                UpdateExtent(new Size(0, 0));
            }
        }


        /// <summary>
        /// Realizes only the input and output item columns; functoids and connections are realized
        /// by the separate overrides below, each reporting whether a model was present.
        /// </summary>
        protected override bool RealizeElements()
        {
            if (HasViewModel)
            {
                UniDirMapVM model = ViewModel;

                RealizeItemColumn(InputColView, model.InputElements);

                RealizeItemColumn(OutputColView, model.OutputElements);

                return true;
            }
            return false;
        }

        protected override bool RealizeFunctoids()
        {
            if (HasViewModel)
            {
                UniDirMapVM model = ViewModel;

                RealizeFunctoidColumn(FunctoidColView, model.Functoids);

                return true;
            }
            return false;
        }

        protected override bool RealizeConnections()
        {
            if (HasViewModel)
            {
                UniDirMapVM model = ViewModel;

                RealizeConnectionColumn(ConnectionColView, model.Connections);

                return true;
            }
            return false;
        }


        protected override void ArrangeElements()
        {
            if (HasViewModel)
            {
                ArrangeItemColumn(InputColView);

                ArrangeItemColumn(OutputColView);
            }
        }

        protected override void ArrangeFunctoids()
        {
            if (HasViewModel)
            {
                ArrangeFunctoidColumn(FunctoidColView);
            }
        }

        protected override void ArrangeConnections()
        {
            if (HasViewModel)
            {
                ArrangeConnectionColumn(ConnectionColView);
            }
        }



        /// <summary>
        /// Finds the on-screen view for a connect item from its column. Input and output items are
        /// looked up in their column view by the item's View key, and anything else is treated as a
        /// functoid parameter. Returns null for a null item, a missing View, or a view that is not
        /// realized.
        /// </summary>
        protected override IConnectItemView GetView(IConnectItem iConnectItem)
        {
            if (iConnectItem?.MapItem.View == null)
            {
                return null;
            }

            switch ((iConnectItem.MapItem.Column as UniDirMapColumn).Column)
            {
                case UniDirMapColumn.ItemColumn.INPUT:
                {
                    if (InputColView.RealizedItems.TryGetValue(iConnectItem.MapItem.View, out MapElementView view))
                    {
                        return view;
                    }
                    break;
                }
                case UniDirMapColumn.ItemColumn.OUTPUT:
                {
                    if (OutputColView.RealizedItems.TryGetValue(iConnectItem.MapItem.View, out MapElementView view))
                    {
                        return view;
                    }
                    break;
                }
                default:
                {
                    // For a functoid, the realized FunctoidView is found by the MapItem's View,
                    // and it supplies the view for this parameter.
                    if (FunctoidColView.RealizedItems.TryGetValue(iConnectItem.MapItem.View, out FunctoidView view))
                    {
                        return view.GetParamView(iConnectItem as FunctoidParamVM);
                    }
                    break;
                }
            }
            return null;
        }


        /// <summary>
        /// Picks the item column for a drop at x by splitting at the middle of the functoid column.
        /// A point exactly on the middle goes to the left side: with Middle 400, x 400 is left.
        /// </summary>
        public override MapColumn GetColumn(double x)
        {
            UniDirMapVM model = ViewModel;

            if (model == null)
            {
                return null;
            }

            // Decide to which column to drop
            if (x <= model.FunctoidsCol.Middle)
            {
                // RightToLeftMap swaps which item column each half maps to.
                if (model.RightToLeftMap)
                    return model.OutputItemsCol;
                else
                    return model.InputItemsCol;
            }
            else
            {
                if (model.RightToLeftMap)
                    return model.InputItemsCol;
                else
                    return model.OutputItemsCol;
            }
        }

        /// <summary>
        /// Returns the functoid column with x converted to a position inside it: offset 6 from its
        /// Left and clamped at 0. With Left 250, x 300 gives 44, and x 252 gives -4, clamped to 0.
        /// With no model it returns null and 0.
        /// </summary>
        public override MapColumn GetFunctoidColumn(double x, out double relativeX)
        {
            UniDirMapVM model = ViewModel;

            if (model == null)
            {
                relativeX = 0;

                return null;
            }

            relativeX = x - (model.FunctoidsCol.Left + 6);

            relativeX = Math.Max(relativeX, 0);

            return model.FunctoidsCol;
        }
    }


}
