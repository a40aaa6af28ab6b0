using System;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services {
    /// <summary>
    /// A special <see cref="MapColumn"/> that represents a <see cref="ColumnType.ITEM"/> and stores the direction of the column.
    /// </summary>
    public sealed class UniDirMapColumn : MapColumn {
        /// <summary>
        /// Describes the item direction of the column: <see cref="ItemColumn.INPUT"/> or <see cref="ItemColumn.OUTPUT"/>.
        /// </summary>
        public enum ItemColumn { OTHER = -1, INPUT, OUTPUT }
        /// <summary>
        /// <see cref="ItemColumn.INPUT"/> or <see cref="ItemColumn.OUTPUT"/>?
        /// </summary>
        public ItemColumn Column { get; private set; }
        /// <summary>
        /// The code name of this kind of column. Used in save files.
        /// </summary>
        public override String Name => Type.ToString() + ":" + Column.ToString();

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="type">What kind of column: in/out/func</param>
        /// <param name="col">The direction of this column</param>
        /// <param name="order">The "order" of this column.</param>
        public UniDirMapColumn(ColumnType type, ItemColumn col, int order) : base(type, order) {
            // Type and order go to the base; only the direction is kept here, and it feeds both
            // Name and CanConnect.
            Column = col;
        }
        /// <summary>
        /// Is is possible to connect another column to this one?
        /// </summary>
        /// <param name="other">The other column to verify a connection on.</param>
        /// <param name="msg">An out parameter that provides a message on the connection.</param>
        /// <returns>True if this connection works, false if not.</returns>
        // NOTE: remember, a connection cannot be made like so: this.CanConnect(other). Rather, other.CanConnect(this), where "this" is the first column passed into a new connection.
        //       This is because we want to construct a directed graph, so the connections should always go counter to the direction of the flow.
        public override Boolean CanConnect(MapColumn other, out String msg) {
            // if the other is a connection column...
            if (other.Type == ColumnType.CONNECTION) {
                // Checked before switching on this column's type, so a connection column is
                // refused regardless of what this column is.
                msg = "Connections can't be connected to other connections.";
                return false;
            }
            
            // Called as other.CanConnect(this) in practice, so "this" is the downstream end of the
            // new link.
            switch (Type) {
                // if this is a connection column, then we can't connect A and B, because that evaluates the directedness of the graph, but stops evalutions of A and B seperately
                case ColumnType.CONNECTION:
                    msg = "Connections can't be connected to other connections.";
                    return false;
                // if this column is a functoid column, no restrictions apply
                case ColumnType.FUNCTOID:
                    msg = "Connection is allowed.";
                    return true;
                case ColumnType.ITEM:
                    // if the other column is an in/out column that's NOT the same as this one...
                    if (other is UniDirMapColumn otherCol &&
                        Column != otherCol.Column) {
                            // then we can connect them
                            msg = "Connection is allowed.";
                            // Only an item column of the opposite direction passes; for example
                            // INPUT with OUTPUT is allowed, INPUT with INPUT is not.
                            return true;
                    }
                    // we can't connect something to an input or output column or a function column
                    if (other is UniDirMapColumn)
                        msg = "Can only connect to items in the opposite column.";
                    else // other is function
                        msg = "Can't connect unidirectional column to function column.";
                    // Falls through to the shared false return after choosing which refusal
                    // message applies.
                    break;
                default:
                    msg = "Should never get here! Undefined column.";
                    break;
            }
            return false;
        }
    }
}
