using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    /// <summary>
    /// This type of map column is used to hold items that represent the
    /// transformation of data from input curve to output curve.
    /// 
    /// The contain a single column made up of functoid views.
    /// </summary>
    public sealed class FunctionMapColumn : MapColumn
    {
        /// <summary>
        /// The Detail for this column
        /// </summary>
        public ColumnDetail Detail { get; private set; }

        public override string Name
        {
            get { return Detail.ToString(); }
        }

        /// <summary>
        /// Used to indicate the detail for a given FunctionMapColumn.
        /// </summary>
        public enum ColumnDetail { INPUT, CONNECTIONS_1, FUNCTOIDS_1, FUNCTION, CONNECTIONS_2, FUNCTOIDS_2, OUTPUT }

        /// <summary>
        /// Standard Constructor
        /// </summary>
        /// <param name="type"></param>
        /// <param name="detail"></param>
        /// <param name="order"></param>
        public FunctionMapColumn(ColumnType type, ColumnDetail detail, int order) : base(type, order)
        {
            Detail = detail;
        }

        /// <summary>
        /// Determines if this column can connect with another.  It uses the
        /// following rules:
        ///     - We can't make connections between connections. [returns false]
        ///     - Function can only connect with Functoids. [true if other is a functoid]
        ///     - Input can only connect to Functoids_1 and Function. [true if other is Functoid_1 or Function]
        ///     - Functoids_1 and Functoids_2 can only connect to adjacent columns. [true if other is adjacent]
        ///     - Output can only connect to Functoids_2 and Function. [true if other os a Functoids_2 or Function]
        /// </summary>
        /// <param name="other"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override bool CanConnect(MapColumn other, out string msg)
        {
            // Checked before the type cast so a connection column on either side is refused with
            // its own message.
            if (Type == ColumnType.CONNECTION || other.Type == ColumnType.CONNECTION)
            {
                msg = $"Connections can't be connected to other connections.";
                return false;
            }

            FunctionMapColumn otherFunc = other as FunctionMapColumn;
            if (otherFunc == null)
            {
                msg = "Can't connect function column to other column type.";
                return false;
            }

            // Each case tests only the other column's Detail or Order, so the result can differ
            // depending on which side CanConnect is called from.
            switch (Detail)
            {
                case ColumnDetail.INPUT:
                    if (otherFunc.Detail == ColumnDetail.FUNCTOIDS_1 || otherFunc.Detail == ColumnDetail.FUNCTION)
                    {
                        msg = "Connection is allowed.";
                        return true;
                    }
                    else if (otherFunc.Detail == ColumnDetail.INPUT)
                    {
                        msg = "Can't connect items that are in the same column.";
                    }
                    else
                    {
                        msg = "Only adjacent items can be connected.";
                    }
                    break;

                case ColumnDetail.FUNCTOIDS_1:
                case ColumnDetail.FUNCTOIDS_2:
                    // Order is compared as a whole number, so columns one step apart, and the same
                    // column, both pass.
                    if (Math.Abs((Order - other.Order)) <= 1)
                    {
                        msg = "Connection is allowed.";
                        return true;
                    }
                    else
                    {
                        msg = "Only items in adjacent columns can be connected.";
                    }
                    break;

                case ColumnDetail.FUNCTION:
                    // A function column accepts any other function column detail, including input
                    // and output, as long as it is not another function column.
                    if (otherFunc.Detail == ColumnDetail.FUNCTION)
                    {
                        msg = "Can't connect items that are in the same column.";
                        return false;
                    }
                    else
                    {
                        msg = "Connection is allowed.";
                        return true;
                    }

                case ColumnDetail.OUTPUT:
                    if (otherFunc.Detail == ColumnDetail.FUNCTOIDS_2 || otherFunc.Detail == ColumnDetail.FUNCTION)
                    {
                        msg = "Connection is allowed.";
                        return true;
                    }
                    else if (otherFunc.Detail == ColumnDetail.OUTPUT)
                    {
                        msg = "Can't connect items that are in the same column.";
                    }
                    else
                    {
                        msg = "Only items in adjacent columns can be connected.";
                    }
                    break;

                // Covers CONNECTIONS_1 and CONNECTIONS_2 details that do not carry the CONNECTION
                // column type.
                default:
                    msg = "Should never get here.";
                    break;
            }
            return false;
        }
    }
}
