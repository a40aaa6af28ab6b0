/*
 * Inserts schema entries as new elements into one map column, starting at a given row. InsertItems
 * validates the schema, sets it on the column through a SetSchemaAction if the column has none,
 * then checks each entry, skips invalid or duplicate ones and inserts the rest on consecutive
 * rows, collecting the error messages into one notification. Every inserted element and the item
 * changes its insertion caused are recorded, so undo and redo can remove or re-add the elements
 * and reverse or reapply the changes, together with the schema action.
 */
using System;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.Tools;
using System.Windows;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using System.Collections;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
	public class DropElementsAction : SimpleMapAction
	{
		#region Decended Members

		public const bool Update = true;

		private readonly UISchema m_schema;
		private readonly IEnumerable<SchemaEntry> m_entries;
		private readonly MapColumn m_column;
		private readonly int m_row;
		private readonly bool m_elementUpdate;
		private SetSchemaAction m_schemaAction;
		/// <summary>
		/// Elements created by the last Do; cleared at the start of each Do.
		/// </summary>
		private IList<MapElementViewModel> m_newElements = new List<MapElementViewModel>();
		/// <summary>
		/// One list of item changes per inserted element, pushed in insertion order.
		/// </summary>
		private Stack<IList<ItemChange>> m_changes = new Stack<IList<ItemChange>>();

		#endregion
		#region Public Fields

		public IEnumerable<MapElementViewModel> NewItems
		{
			// Read-only wrapper over the live list, so it reflects later changes made by Do.
			get { return new System.Collections.ObjectModel.ReadOnlyCollection<MapElementViewModel>(m_newElements); }
		}

		#endregion
		#region Init

		/// <summary>
		/// Inserts Column Elements
		/// </summary>
		/// <param name="map">The Map to insert the column into</param>
		/// <param name="schema">The new Schema of the column</param>
		/// <param name="entries">The Entries that should be inserted into the map</param>
		/// <param name="col">The column to insert the entries into</param>
		/// <param name="row">The row at which to start inserting elements</param>
        /// <param name="elementUpdate">Whether existing elements are updated; duplicate elements are then skipped without a message</param>
		public DropElementsAction(MapViewModel map, UISchema schema, IEnumerable<SchemaEntry> entries,MapColumn col, int row, bool elementUpdate = false) : 
			base(map)
		{
			m_schema = schema;
			m_entries = entries;
			m_column = col;
			m_row = row;
			m_elementUpdate = elementUpdate;
		}

		#endregion
	
        #region Insertion

        /// <summary>
        /// Reports the map's schema validation message and returns false when there is one.
        /// </summary>
        public bool ValidateSchema(MapColumn column, UISchema newSchema)
        {
            string message = Map.ValidateSchema(column, newSchema);

            if (!string.IsNullOrEmpty(message))
            {
                Map.NotifyBehavior.OnNotify(false, "Validation Failed", message);
                return false;
            }
            return true;
        }
        
		/// <summary>
		/// Returns how many elements were inserted; 0 when schema validation fails.
		/// </summary>
		int InsertItems(bool validate, UISchema newSchema, IEnumerable<SchemaEntry> entries, MapColumn column, int row)
		{
			if (validate && !ValidateSchema (column, newSchema))
            {
				return 0;
            }

            // A column without a schema gets newSchema first; entries named in that action's
            // NewEntries are then skipped by the loop below.
            if (Map.GetSchema(column) == null && newSchema != null)
			{
				m_schemaAction = new SetSchemaAction(Map, newSchema, column);
				m_schemaAction.Row = row;
				m_schemaAction.Do();
			}

            IList<string> messages = new List<string>();
			int count = 0;
			foreach (SchemaEntry entry in entries)
			{
				if(m_schemaAction == null || !m_schemaAction.NewEntries.Contains(entry.Name))
				{
                    string message;
                    // Invalid entries and entries whose direction the column rejects add a message
                    // and are skipped.
                    if (validate)
					{
						message = ValidateEntryMsg(column, newSchema, entry);
						if(!string.IsNullOrEmpty(message))
						{
							messages.Add(message);
							continue;
						}
						message = Map.ValidateDirectionMsg(column, entry.Direction);
						if(!string.IsNullOrEmpty(message))
						{
							messages.Add(message);
							continue;
						}
					}

					MapElement item;
					// Automatic entries become Item elements and all others SchemaEntry elements.
					if (entry.AutomaticEntry)
					{
						item = Map.CreateElement(column, entry, ItemValueType.Item);
					}
					else
					{
						item = Map.CreateElement(column, entry, ItemValueType.SchemaEntry);
					}

					//check uniqueness!
					if(!Map.IsDuplicateAllowed(column))
					{
						// A duplicate name is skipped silently when updating elements or when the
						// column is not an output column; only new elements on an output column
						// report it.
						message = Map.AssertUniqueMsg(column, item.Name);
						if (!string.IsNullOrEmpty (message))
						{
							if (m_elementUpdate || !Map.IsOutputColumn(column))
							{
								continue;
							}
							else
							{
								messages.Add (message);
								continue;
							}
						}
					}

					MapElementViewModel elementVm = new MapElementViewModel (item){ 
						Column = column,
						RightToLeftMap = Map.RightToLeftMap,
						Gen2UI = Map.Gen2UI};

					// Row advances only after a successful insert, so with row 2 and three valid
					// entries they land on rows 2, 3 and 4.
					IList<ItemChange> changes = MapperUtility.InsertItem (Map, column, row, elementVm);
					m_newElements.Add (elementVm);
					m_changes.Push (changes);
					row++;
					count++;				
				}
			}

			if(messages.Count > 0)
			{
				//create sample message
				System.Text.StringBuilder combinedString = new System.Text.StringBuilder ();
				combinedString.AppendLine("The following errors have occured:");
				combinedString.AppendLine();
				// At most MaxMapConnectionWarnings messages are listed, followed by one "..." line
				// if more remain.
				int i = 0;
				foreach (string message in messages)
				{
					if (i < SystemLimits.Instance.MaxMapConnectionWarnings)
					{
						combinedString.AppendLine (message);
					}
					else
					{
						combinedString.AppendLine ("...");
						break;
					}
					++i;
				}
				Map.NotifyBehavior.OnNotify (false, "Validation Failed", combinedString.ToString());
			}
			return count;
		}

		public bool ValidateEntry(MapColumn column, UISchema newSchema, SchemaEntry entry)
		{
			string message = ValidateEntryMsg (column, newSchema, entry);
			if (!string.IsNullOrEmpty(message))
			{
				Map.NotifyBehavior.OnNotify (false, "Validation Failed", message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns null when the entry can be mapped, otherwise the reason.
		/// </summary>
		public string ValidateEntryMsg(MapColumn column, UISchema newSchema, SchemaEntry entry)
		{
            MbrTag mbrTag = entry as MbrTag;

            if (mbrTag != null && mbrTag.Type.BaseType == Config.BaseType.STRUCT && mbrTag.TagInst != null && mbrTag.TagInst.Type.ElementSize == 0)
            {
                return string.Format("The tag: '{0}' of defined data type cannot be mapped as a whole entity. Individual members can be mapped.",
                    entry.Name);
            }

			// Side effect: entries dropped on an input column with a Generic schema get their
			// array dimensions set to a single dimension of 1.
			if (newSchema.SchemaType == SchemaType.Generic && Map.IsInputColumn(column))
			{
				entry.Type.ArrayDims = new int[1]{1};
			}

			if(entry.Type.BaseType == Config.BaseType.XML && string.IsNullOrEmpty(entry.Type.XmlSchemaPath))
			{
				return  string.Format ("There is no schema associated with the XML column {0}", entry.Name);
			}

			return null;
		}

		public override void Do()
		{
			VerifyNotComplete();
			m_newElements.Clear();
			m_changes.Clear();

			// Complete only when at least one element was inserted or a schema was set, so a drop
			// that changes nothing is not complete.
			Complete = InsertItems(true, m_schema, m_entries, m_column, m_row) > 0 || m_schemaAction != null;
		}


		protected override void OnUndo()
		{
			IList col = Map.GetCollection(m_column);
			foreach (var item in m_newElements)
			{
				col.Remove(item);
			}
			// Enumerating a Stack yields the newest change list first, so the latest insertion is
			// reversed first.
			foreach (var items in m_changes)
			{
				foreach (var change in items)
				{
					change.Undo();
				}
			}
			// The schema action is reversed last in undo and reapplied last in redo.
			if (m_schemaAction != null && m_schemaAction.Complete)
			{
				m_schemaAction.Undo ();
			}
		}

		protected override void OnRedo()
		{
			IList col = Map.GetCollection(m_column);
			foreach (var item in m_newElements)
			{
				col.Add (item);
			}
			foreach (var items in m_changes)
			{
				foreach (var change in items)
				{
					change.Apply();
				}
			}

			if (m_schemaAction != null && m_schemaAction.Complete)
			{
				m_schemaAction.Redo ();
			}
		}

		/// <summary>
		/// New elements are disposed only if the insertion was undone and they are out of the map.
		/// </summary>
		public override void Dispose ()
		{
			if(Undone)
			{
				m_newElements.ForEach (delegate(MapElementViewModel item) 
				{
					item.Dispose();
				});
			}
			base.Dispose ();
		}
        #endregion
	}

    
}
