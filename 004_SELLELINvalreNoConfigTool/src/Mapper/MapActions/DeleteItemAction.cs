/*
 * Deletes one map item along with every dependent item, keeping enough to reverse it. Do removes
 * the dependents first, recording each with the collection it came from, then removes and detaches
 * the item itself. OnUndo restores the item before its dependents and OnRedo repeats the removal
 * in the same order.
 */
using System;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System.Collections.Generic;
using SELLELIN.Tools;
using System.Collections;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
	public class DeleteItemAction : SimpleMapAction
	{
		#region Controlled Accessors

		private MapItemViewModel m_item;
		/// <summary>
		/// Each removed dependent paired with its container, so undo can put it back in the right
		/// collection.
		/// </summary>
		private List<ItemAndContainer> m_dependents = new List<ItemAndContainer>();

		#endregion
		#region Init

		public DeleteItemAction(MapViewModel map, MapItemViewModel item) : base(map)
		{
			m_item = item;
		}

		#endregion
		#region Map Action

		public override void Do()
		{
			VerifyNotComplete();
			IList container = Map.GetCollection(m_item.Column);

			// DependentItems is copied first so the deleting loop walks a fixed list even if
			// removing a dependent changes it.
			List<MapItemViewModel> dependents = new List<MapItemViewModel>();
			foreach (MapItemViewModel dependent in m_item.DependentItems)
			{
				dependents.Add(dependent);
			}
			foreach (MapItemViewModel dependent in dependents)
			{
				DeleteItem(dependent);
			}

			container.Remove(m_item);
			m_item.Detach(); //clean up the connections of the element
			Complete = true;
		}

		void DeleteItem(MapItemViewModel item)
		{
			// A dependent whose collection cannot be found is left alone and not recorded.
			IList container = Map.GetCollection(item);
			if (container != null)
			{
				container.Remove(item);
				item.Detach();
				m_dependents.Add(new ItemAndContainer(item, container));
			}
		}

		protected override void OnUndo()
		{
			Map.GetCollection(m_item.Column).Add(m_item);
			m_item.Attach();
			foreach (ItemAndContainer dependent in m_dependents)
			{
				dependent.Container.Add(dependent.Item);
				dependent.Item.Attach();
			}
		}

		protected override void OnRedo()
		{
			Map.GetCollection(m_item.Column).Remove(m_item);
			m_item.Detach();
			foreach (ItemAndContainer dependent in m_dependents)
			{
				dependent.Container.Remove(dependent.Item);
				dependent.Item.Detach();
			}
		}

		/// <summary>
		/// Only items that stay deleted are disposed; an undone deletion leaves them live in the
		/// map.
		/// </summary>
		public override void Dispose()
		{
			if (!Undone)
			{
				m_item.Dispose();
				m_dependents.ForEach(delegate(ItemAndContainer dependent)
				{
					dependent.Item.Dispose();
				});
			}
		}

		#endregion

	}

	/// <summary>
	/// A removed item plus the list it was taken from.
	/// </summary>
	public struct ItemAndContainer
	{
		public MapItemViewModel Item;
		public IList Container;

		public ItemAndContainer(MapItemViewModel item, IList container)
		{
			Item = item;
			Container = container;
		}
	}
}
