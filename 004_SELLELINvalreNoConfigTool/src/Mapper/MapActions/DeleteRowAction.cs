/*
 * Removes one row from the map: elements and functoids on that row are deleted through one
 * DeleteItemAction each, and every element or functoid below it moves up by one index. The shifted
 * items are remembered so undo and redo can move them back and forth, and the child delete actions
 * are undone and redone alongside. Each pass ends by asking the map to update.
 */
using System;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System.Collections.Generic;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
	public class DeleteRowAction : SimpleMapAction
	{
		#region Decended Members

		private List<DeleteItemAction> m_deletedItems;
		private List<MapElementViewModel> m_movedItems;
		private List<FunctoidViewModel> m_movedFunctoids;

		#endregion
		#region Public Fields

		public int Row { get; private set; }

		#endregion
		#region Init

		public DeleteRowAction(MapViewModel map, int row) : base(map)
		{
			Row = row;
		}

		#endregion
		#region Controlled Access

		private List<DeleteItemAction> DeletedItems
		{
			get
			{
				// Created lazily on first use.
				if(m_deletedItems == null)
				{
					m_deletedItems = new List<DeleteItemAction>();
				}
				return m_deletedItems;
			}
		}

		private List<MapElementViewModel> MovedItems
		{
			get
			{
				if(m_movedItems == null)
				{
					m_movedItems = new List<MapElementViewModel>();
				}
				return m_movedItems;
			}
		}

		private List<FunctoidViewModel> MovedFunctoids
		{
			get
			{
				if(m_movedFunctoids == null)
				{
					m_movedFunctoids = new List<FunctoidViewModel>();
				}
				return m_movedFunctoids;
			}
		}

		#endregion
		#region Map Action

		public override void Do()
		{
			VerifyNotComplete();

			foreach(var element in Map.Elements)
			{
				// Example with Row 3: index 3 is deleted, index 5 becomes 4 and index 1 is
				// untouched.
				if(element.Index == Row)
				{
					DeletedItems.Add(new DeleteItemAction(Map, element));
				}
				else if (element.Index > Row)
				{
					MovedItems.Add(element);
					element.Index -= 1;
				}
			}
			foreach(var func in Map.Functoids)
			{
				if(func.Index == Row)
				{
					DeletedItems.Add(new DeleteItemAction(Map, func));
				}
				else if (func.Index > Row)
				{
					MovedFunctoids.Add(func);
					func.Index -= 1;
				}
			}
			// The deletions run after both loops, so nothing is removed while the element and
			// functoid collections are still being walked.
			DeletedItems.ForEach(delegate(DeleteItemAction action)
			{
				action.Do();
			});

			Map.OnRequestUpdate();

			Complete = true;
		}

		/// <summary>
		/// Shifted items move back down by one (4 returns to 5) before the deleted items are
		/// restored.
		/// </summary>
		protected override void OnUndo ()
		{
			MovedItems.ForEach (delegate(MapElementViewModel item) {
				item.Index++;
			});
			MovedFunctoids.ForEach (delegate(FunctoidViewModel func) {
				func.Index++;
			});
			DeletedItems.ForEach (delegate(DeleteItemAction action) {
				action.Undo();
			});

			Map.OnRequestUpdate();
		}

		protected override void OnRedo ()
		{
			MovedItems.ForEach (delegate(MapElementViewModel item) {
				item.Index--;
			});
			MovedFunctoids.ForEach (delegate(FunctoidViewModel func) {
				func.Index--;
			});
			DeletedItems.ForEach (delegate(DeleteItemAction action) {
				action.Redo();
			});

			Map.OnRequestUpdate();
		}

		/// <summary>
		/// Child actions are disposed only if the row stays deleted.
		/// </summary>
		public override void Dispose()
		{
			if (!Undone)
			{
				DeletedItems.ForEach (delegate(DeleteItemAction action) {
					action.Dispose();
				});
			}
			base.Dispose();
		}

		#endregion
	}
}
