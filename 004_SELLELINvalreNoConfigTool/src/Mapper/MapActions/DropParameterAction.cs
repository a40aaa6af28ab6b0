/*
 * Drops a parameter element into a map column at a given row as an undoable action. Validation
 * depends on whether the column allows duplicates. If it does not, any message from
 * AssertUniqueMsg is shown and blocks the drop. If it does, a same-named element blocks the drop
 * only when compareDataTypes reports a type mismatch. A successful drop goes through
 * MapperUtility.InsertItem, and the ItemChange list it returns is replayed with Apply on redo and
 * reversed with Undo on undo.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
	public class DropParameterAction : SimpleMapAction
	{
        #region Properties
        public MapColumn Column { get; private set; }
        public int Row { get; private set; }
        public MapElementViewModel Parameter { get; private set; }
        #endregion

        #region Fields
        /// <summary>
        /// Starts as an empty list, so it is never null before Do runs.
        /// </summary>
        private IList<ItemChange> m_changes = new List<ItemChange>();
        #endregion

        #region Constructors
        public DropParameterAction(MapViewModel map, MapElementViewModel param, MapColumn col, int row)
            : base(map)
        {
            Parameter = param;
            Column = col;
            Row = row;
        }
        #endregion

        #region Methods
        public override void Do()
        {
            VerifyNotComplete();

			if (!Map.IsDuplicateAllowed(Column))
			{
				// An empty or null message means the name is unique in this column.
				string msg = Map.AssertUniqueMsg(Column, Parameter.Name);
				if (!string.IsNullOrEmpty(msg))
				{
					Map.NotifyBehavior.OnNotify(false, "Validation Failed", msg);
					Complete = false;
					return;
				}
			}
            else if (Map.GetElementCollection(Column).Any(elem => elem.Name == Parameter.Name && !DataType.compareDataTypes(elem.Type, Parameter.Type)))
            {
                Map.NotifyBehavior.OnNotify(false, "Validation Failed", "An input already exists that has this name but has a different type.");
                Complete = false;
                return;
            }

            m_changes.Clear();
            // The list from InsertItem replaces the cleared one and records the index shifts made
            // to fit the parameter in at Row.
            m_changes = MapperUtility.InsertItem(Map, Column, Row, Parameter);

			Complete = true;
        }

        protected override void OnUndo()
        {
            Map.GetElementCollection(Column).Remove(Parameter);
            // The parameter is removed first, then each recorded shift is reversed.
            m_changes.ForEach(change => change.Undo());
        }

        protected override void OnRedo()
        {
            Map.GetElementCollection(Column).Add(Parameter);
            m_changes.ForEach(change => change.Apply());
        }

        public override void Dispose()
        {
            if (Undone)
            {
                // After an undo the parameter is out of its collection, so the action disposes it.
                Parameter.Dispose();
            }

            base.Dispose();
        }
        #endregion
    }
}
