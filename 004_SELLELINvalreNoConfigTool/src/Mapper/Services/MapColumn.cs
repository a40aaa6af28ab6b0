using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using static SELLELIN.valreNo.ConfigTool.Mapper.Services.FunctionMapColumn;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    /// <summary>
    /// This class holds information related to each column in a map.
    /// 
    /// All MapElements, MapFunctions and MapConnection exist store there
    /// size and position inside a column object.  
    /// 
    /// To help partition the XChange map, the column concept was created, and 3
    /// concrete implementations exist:
    ///     SeparatorMapColumn - Holds MapElements
    ///     FunctionMapColumn - Holds MapFunctions
    ///     MapConnectionColumn - Holds MapConnections
    ///     
    /// All columns are linked allowing for navigation between one and the other.  In
    /// doing so, each has a reference to its left and right sibling.  Since each element
    /// object can only be one concrete type, a link is also made between types.
    /// </summary>
    public abstract class MapColumn
    {
        private bool rightToLeftMap;
        private bool biDirectional;

        /// <summary>
        /// A name for this map column
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Of types IConnectItem and IFunctionAttribute, these are the
        /// concrete implementations that are in use.
        /// </summary>
        public enum ColumnType { ITEM, FUNCTOID, CONNECTION }

        /// <summary>
        /// Returns true if the connection between this column and the other is allowed.
        /// Each column type has its own rules for allowing connections between the concrete
        /// adapters that fall into its category.
        /// </summary>
        /// <param name="other"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public abstract bool CanConnect(MapColumn other, out string msg);

        /// <summary>
        /// The type of this column
        /// </summary>
        public ColumnType Type { get; private set; }

        /// <summary>
        /// This column's order as it appears in the corner list
        /// </summary>
        public int Order { get; private set; }

        /// <summary>
        /// If set to true, this map is using a right to left layout
        /// </summary>
        public bool RightToLeftMap
        {
            get
            {
                return rightToLeftMap;
            }
            set
            {
                rightToLeftMap = value;
            }
        }

        /// <summary>
        /// If set to true, this map allows connections going right to left, as well as left to right
        /// </summary>
        public bool BiDirectional
        {
            get
            {
                return biDirectional;
            }
            set
            {

                biDirectional = value;
            }
        }

        /// <summary>
        /// Basic Constructor
        /// </summary>
        /// <param name="type"></param>
        /// <param name="order"></param>
        public MapColumn(ColumnType type, int order)
        {
            Type = type;
            Order = order;
        }

        /// <summary>
        /// Set to true when this column has been measured
        /// </summary>
        public bool HasMetrics { get; set; }

        /// <summary>
        /// Call to verify that this column has been measured
        /// </summary>
        private void VerifyMetrics()
        {
            // Geometry properties throw until HasMetrics is set, so a column must be measured
            // before Left, Width, Middle or Right are read.
            if (!HasMetrics)
            {
                throw new InvalidOperationException("This column does not have any metrics.");
            }
        }

        /// <summary>
        /// The position of the left edge in the parent canvas
        /// </summary>
        public double Left
        {
            get
            {
                VerifyMetrics();
                // Left is the sum of all earlier widths, which reads every previous column's
                // Width, so each of them must also have metrics.
                return AllPrevious.Sum(col => col.Width);
            }
        }

        private double m_width;
        /// <summary>
        /// The width of the column
        /// </summary>
        public double Width
        {
            get
            {
                VerifyMetrics();
                return m_width;
            }
            set
            {
                // The setter does not set HasMetrics; the caller must set it separately.
                m_width = value;
            }
        }

        /// <summary>
        /// The left edge + half the width is the middle point
        /// </summary>
        public double Middle
        {
            get
            {
                VerifyMetrics();
                // Uses the field, not Width, since metrics were already checked above; with Left
                // 100 and width 40, Middle is 120.
                return Left + (m_width / 2);
            }
        }

        /// <summary>
        /// The left edge + full width is the right point
        /// </summary>
        public double Right
        {
            get
            {
                VerifyMetrics();
                return Left + m_width;
            }
        }

        /// <summary>
        /// The previous column to this one
        /// </summary>
        public MapColumn Previous { get; set; }

        /// <summary>
        /// The next column after this one
        /// </summary>
        public MapColumn Next { get; set; }

        /// <summary>
        /// Represents all preceding columns in reverse order, starting with Previous
        /// </summary>
        public IEnumerable<MapColumn> AllPrevious
        {
            // Traversal starts at Previous, so this column itself is never included.
            get { return Previous.RecursiveTraverse(col => col.Previous); }
        }

        /// <summary>
        /// Represents all following columns in order, starting with Next
        /// </summary>
        public IEnumerable<MapColumn> AllNext
        {
            get { return Next.RecursiveTraverse(col => col.Next); }
        }

        /// <summary>
        /// connectionColumn that handles IConnectItems facing the input curve
        /// </summary>
        public MapColumn InputConnectionColumn { get; set; }

        /// <summary>
        /// connectionColumn that handles IConnectItems facing the output curve
        /// </summary>
        public MapColumn OutputConnectionColumn { get; set; }

        /// <summary>
        /// Represents all input column connection columns in reverse order, starting with InCC
        /// </summary>
        public IEnumerable<MapColumn> AllInputConnectColumns
        {
            // Reverse puts the farthest input column first and the nearest last, unlike
            // AllOutputConnectColumns.
            get { return InputConnectionColumn.RecursiveTraverse(col => col.InputConnectionColumn).Reverse(); }
        }

        /// <summary>
        /// Represents all output column connection columns in order, starting with OutCC
        /// </summary>
        public IEnumerable<MapColumn> AllOutputConnectColumns
        {
            get { return OutputConnectionColumn.RecursiveTraverse(col => col.OutputConnectionColumn); }
        }

        /// <summary>
        /// ItemColumn that handles IConnectItems facing the input curve
        /// </summary>
        public MapColumn InputItemColumn { get; set; }

        /// <summary>
        /// ItemColumn that handles IConnectItems facing the output curve
        /// </summary>
        public MapColumn OutputItemColumn { get; set; }

        /// <summary>
        /// Represents all input column item columns in reverse order, starting with InIC
        /// </summary>
        public IEnumerable<MapColumn> AllInputItemColumns
        {
            get { return InputItemColumn.RecursiveTraverse(col => col.InputItemColumn).Reverse(); }
        }

        /// <summary>
        /// Represents all output column item columns in order, starting with OutIC
        /// </summary>
        public IEnumerable<MapColumn> AllOutputItemColumns
        {
            get { return OutputItemColumn.RecursiveTraverse(col => col.OutputItemColumn); }
        }

        /// <summary>
        /// FunctionColumn that handles IConnectItems facing the input curve
        /// </summary>
        public MapColumn InputFunctoidColumn { get; set; }

        /// <summary>
        /// FunctionColumn that handles IConnectItems facing the output curve
        /// </summary>
        public MapColumn OutputFunctoidColumn { get; set; }

        /// <summary>
        /// Represents all input column function columns in reverse order, starting with InFC
        /// </summary>
        public IEnumerable<MapColumn> AllInputFunctoidColumns
        {
            get { return InputFunctoidColumn.RecursiveTraverse(col => col.InputFunctoidColumn).Reverse(); }
        }

        /// <summary>
        /// Represents all output column function columns in order, starting with OutFC
        /// </summary>
        public IEnumerable<MapColumn> AllOutputFunctoidColumns
        {
            get { return OutputFunctoidColumn.RecursiveTraverse(col => col.OutputFunctoidColumn); }
        }

        /// <summary>
        /// A helper method returns in-facing child columns from ChildItemA and B as they relate to the DockDirection parameter
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public MapColumn GetFacingItems(Facing direction)
        {
            switch (direction)
            {
                case Facing.INPUT:
                    return InputItemColumn;
                case Facing.OUTPUT:
                    return OutputItemColumn;
                // Any Facing other than INPUT or OUTPUT gives null, so callers must check the
                // result.
                default:
                    return null;
            }
        }

        /// <summary>
        /// A helper method returns in-facing child columns from ChildConnectionsA and B as they relate to the DockDirection parameter
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public MapColumn GetFacingConnections(Facing direction)
        {
            switch (direction)
            {
                case Facing.INPUT:
                    return InputConnectionColumn;
                case Facing.OUTPUT:
                    return OutputConnectionColumn;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A helper method returns in-facing child columns from ChildFunctoidsA and B as they relate to the DockDirection parameter
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public MapColumn GetFacingFunctoids(Facing direction)
        {
            switch (direction)
            {
                case Facing.INPUT:
                    return InputFunctoidColumn;
                case Facing.OUTPUT:
                    return OutputFunctoidColumn;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Simple convenience method which returns true if this column occurs before other
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool ThisIsBefore(MapColumn other)
        {
            // Compares Order only; Previous and Next links are not consulted.
            return this.Order < other.Order;
        }

        /// <summary>
        /// Simple convenience method which returns true if this column occurs after other
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool ThisIsAfter(MapColumn other)
        {
            return this.Order > other.Order;
        }
    }
}
