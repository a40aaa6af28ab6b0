/*
 * Deletes everything selected, plus any unselected items that depend on a selected item. Each
 * removal is recorded with its collection in order, so undo can restore items in reverse order and
 * redo can remove them again in the original order.
 */
using Newtonsoft.Json;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel;
using System.Windows;
using SELLELIN.Tools;
using System.Collections;
using System.Linq;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
	public class DeleteSelectionAction : SimpleMapAction
	{
		#region Decended Members

		private IList<ItemAndContainer> m_removedItems;

		#endregion
		#region Init

		public DeleteSelectionAction(MapViewModel map) : 
            base(map)
		{
		}
		#endregion

		public override void Do()
		{
			VerifyNotComplete();

            m_removedItems = new List<ItemAndContainer>();

            // Selected connections go first, so the reversed undo brings back every item before
            // the connections that depend on it.
            foreach (var selectedItem in Map.SelectedItems.OrderBy(item => item is MapEntryViewModel ? 0 : 1).ToList())
            {
                // A copy of DependentItems is walked; selected dependents are skipped here because
                // they get their own turn in the outer loop.
                foreach (var dependent in new List<MapItemViewModel>(selectedItem.DependentItems))
                {
                    if (!dependent.SelectableBehavior.IsSelected)
                    {
                        DeleteItem(dependent);
                    }
                }

                DeleteItem(selectedItem);
            }

            Map.DeselectAll();

            Complete = true;
		}

		void DeleteItem(MapItemViewModel item)
		{
			IList container = Map.GetCollection(item);
			if (container != null)
			{
				container.Remove(item);
				item.Detach();
                m_removedItems.Add(new ItemAndContainer(item, container));
			}
		}

  		protected override void OnUndo()
		{
            // Walks the record backwards so every item is back before the connections removed
            // ahead of it.
            for (int i = m_removedItems.Count - 1; i >= 0; i--)
            {
                var removedItem = m_removedItems[i];
                removedItem.Container.Add(removedItem.Item);
                removedItem.Item.Attach();
            }
		}

		protected override void OnRedo()
		{
            foreach (var removedItem in m_removedItems)
            {
                removedItem.Container.Remove(removedItem.Item);
                removedItem.Item.Detach();
            }
		}

		/// <summary>
		/// Items stay disposed only while the deletion is in effect.
		/// </summary>
		public override void Dispose()
		{
			if (!Undone)
			{
                m_removedItems.ForEach((removedItem) => removedItem.Item.Dispose());
			}
		}
    }
}
