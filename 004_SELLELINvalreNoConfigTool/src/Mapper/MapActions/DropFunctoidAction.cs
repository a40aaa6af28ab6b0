/*
 * Places a dropped functoid onto the map as an undoable action. Do links the functoid to the map
 * model and the view model, gives it a name unique within the target column, and sets its column,
 * X position and row index. It then adds the functoid to that column's collection. Undo and redo
 * remove and re-add that same instance. Dispose frees the functoid only when the action ends in
 * the undone state.
 */
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
    public class DropFunctoidAction : SimpleMapAction
    {
        #region Fields
        private FunctoidViewModel m_functoid;
        private Services.MapColumn m_column;
        private double m_x;
        private int m_row;
        private double m_rowHeight;
        #endregion
        
        #region Constructors
        public DropFunctoidAction(MapViewModel map, FunctoidViewModel functoid, Services.MapColumn col, double x, int row, double mapRowHeight)
            : base(map)
        {
            m_functoid = functoid;
            m_column = col;
            m_x = x;
            m_row = row;
            m_rowHeight = mapRowHeight;
        }
        #endregion

        #region Methods
        public override void Do()
        {
            VerifyNotComplete();

            // The functoid's parent and Map are set before GetUniqueFunctoidName runs, and that
            // call receives the functoid itself.
            m_functoid.Functoid.Parent = Map.Map;
            m_functoid.Map = Map;
            m_functoid.Name = Map.GetUniqueFunctoidName(m_column, m_functoid);
            m_functoid.Column = m_column;
            m_functoid.X = m_x;
            m_functoid.Index = m_row;

            var collection = Map.GetCollection(m_column);
            // When the column has no collection, the functoid keeps the settings above but is
            // never added, and Complete is not set here.
            if (collection != null)
            {
                // RightToLeftMap is copied from the map only on the path where the functoid is
                // actually added.
                m_functoid.RightToLeftMap = Map.RightToLeftMap;
                collection.Add(m_functoid);
                Complete = true;
            }
        }

        protected override void OnUndo()
        {
            Map.GetCollection(m_column).Remove(m_functoid);
        }

        protected override void OnRedo()
        {
            Map.GetCollection(m_column).Add(m_functoid);
        }

        public override void Dispose()
        {
            // After an undo the functoid has been removed from its collection, so this action is
            // the last holder that disposes it.
            if (Undone)
            {
                m_functoid.Dispose();
            }

            base.Dispose();
        }
        #endregion
    }
}
