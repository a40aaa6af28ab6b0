/*
 * Assigns a UISchema to a map column as an undoable action. Do reads the column's current schema
 * and returns when it is the same, sets the map's JSON options from the new schema, then asks the
 * map whether the schema is allowed and, if not, notifies and restores the options. Once the
 * schema is set, column items that fail validation are removed through DeleteItemAction objects,
 * and after an OK/Cancel query the schema's own items can be dropped into the column through a
 * DropElementsAction. OnUndo and OnRedo replay these sub-actions together with closures that
 * restore or reapply the JSON options.
 */
using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.Tools.Collection;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
    public class SetSchemaAction : SimpleMapAction
    {
        public UISchema Schema { get; private set; }
        public MapColumn Column { get; private set; }
        public int Row { get; set; }

        /// <summary>
        /// Names of the items added by the drop action, in a new set on each read; the set is empty
        /// when no drop action was created.
        /// </summary>
        public HashSet<string> NewEntries
        {
            get 
            {
                if (m_addElements == null)
                {
                    return new HashSet<string>();
                }
                else
                {
                    return new HashSet<string>(m_addElements.NewItems.Select(item => item.Element.Name));
                }
            }
        }
        
        public SetSchemaAction(MapViewModel map, UISchema schema, MapColumn col)
            : base(map)
        {
            Schema = schema;
            Column = col;
            // Row defaults to 0 and can be changed before Do; it is the row at which the schema's
            // items are dropped.
            Row = 0;
        }

        private UISchema m_old;
        private IList<DeleteItemAction> m_deletes;
        private DropElementsAction m_addElements;
        private System.Action m_restoreJsonOptions;
        private System.Action m_applyJsonOptions;

        public override void Do()
        {
            m_old = Map.GetSchema(Column);
            // When the column already holds this schema, Do returns without setting Complete or
            // creating any sub-action.
            if (m_old == Schema)
            {
                // nothing is being done, so nothing needs to change.
                return;
            }
            // The map's JSON options come from the new schema and are reset to 0 for any non-JSON
            // schema; the previous options are put back when the check below rejects the schema.
            var oldJsonOptions = Map.Map.jsonOptions;
            // The closures capture the old and new option values, so undo and redo restore them
            // without consulting the schema again.
            m_restoreJsonOptions = () => Map.Map.jsonOptions = oldJsonOptions;
            if (Schema is UIJSONSchema)
            {
                Map.Map.jsonOptions = (Schema as UIJSONSchema).JSONOptions;
            }
            else
            {
                Map.Map.jsonOptions = 0;
            }
            var newJsonOptions = Map.Map.jsonOptions;
            m_applyJsonOptions = () => Map.Map.jsonOptions = newJsonOptions;

            if (!Map.SchemaAllowed(Column, Schema))
            {
                const string msg = "The schema is not compatible with this column.";
                Map.NotifyBehavior.OnNotify(false, "Validation Failed", msg);
                m_restoreJsonOptions();
                // On rejection the column's schema is not changed, Complete stays unset and the
                // previous JSON options are put back.
                return;
            }

            Map.SetSchema(Column, Schema);

            m_deletes = new List<DeleteItemAction>();
            // now check any existing items which may not be valid with the schema.
            foreach (var item in Map.GetElementCollection(Column))
            {
                try
                {
                    // An item that throws ValidationException is marked for deletion, while one
                    // that throws InvalidObjectException is left in place.
                    Map.ValidateElement(item, false);
                }
                catch (SELLELIN.valreNo.EditModel.ValidationException)
                {
                    m_deletes.Add(new DeleteItemAction(Map, item));
                }
                catch (SELLELIN.valreNo.EditModel.Exceptions.InvalidObjectException)
                { 
                }
            }
            // Deletions are run only after the loop has finished enumerating the column's
            // collection.
            m_deletes.ForEach(action => action.Do());

            var items = Schema.GetItemsForMap();
            if (items != null)
            {
                // Only entries whose names pass AssertUniqueMsg, which returns an empty or null
                // message, are cloned; the query is lazy, so it runs again whenever toAdd is
                // enumerated.
                var toAdd = items.Where(item => string.IsNullOrEmpty(Map.AssertUniqueMsg(Column, ((ConfigObject)item.Data).Name)))
                                 .Select(item => ((ConfigObject)item.Data).Clone() as SchemaEntry);
                // The user is asked only when there are entries and a QueryBehavior exists;
                // otherwise, or on Cancel, m_addElements stays null and NewEntries is empty.
                if (toAdd.Any() && Map.QueryBehavior != null &&
                    ((ICanQuery)Map.QueryBehavior).QueryService.Query(QueryType.OKCancel, 
                    "Auto Enter Items", "Would you like to copy the complete schema?"))
                {
                    m_addElements = new DropElementsAction(Map, Schema, toAdd, Column, Row, false);
                    m_addElements.Do();
                }
            }
            Complete = true;
        }

        protected override void OnUndo()
        {
            // The old schema and JSON options come back first, then the deleted items are
            // restored, and last the dropped items are taken out.
            Map.SetSchema(Column, m_old);
            m_restoreJsonOptions();
            m_deletes.ForEach(action => action.Undo());
            if (m_addElements != null)
            {
                m_addElements.Undo();
            }
        }

        protected override void OnRedo()
        {
            // Redo repeats Do's effects in the same order, reusing the recorded sub-actions
            // instead of validating or querying again.
            Map.SetSchema(Column, Schema);
            m_applyJsonOptions();
            m_deletes.ForEach(action => action.Redo());
            if (m_addElements != null)
            {
                m_addElements.Redo();
            }            
        }

        public override void Dispose()
        {
            // After undo only the drop action is disposed; otherwise the delete actions are
            // disposed.
            if (Undone)
            {
                if (m_addElements != null)
                {
                    m_addElements.Dispose();
                }
            }
            else
            {
                m_deletes.ForEach(action => action.Dispose());
            }
            base.Dispose();
        }
    }
}
