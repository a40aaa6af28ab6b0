using System;
using System.Linq;
using MvvmPearls.Utilities;

namespace MvvmPearls.Controls
{
  public partial class ObjectSelector
  {
    /// <summary>
    /// Rebuilds the entries from ItemsSource: the none entry first (CanSelectNone), one entry per
    /// object, the create entry last (CanCreateObjects). Then SelectedItem is followed again, which
    /// OnItemsSourceChanged held back while the rebuild was queued.
    /// </summary>
    private void InitInternalItems()
    {
      var internalList = InternalItemsList;
      internalList.Clear();

      if (CanSelectNone)
        internalList.Add(new ObjectSelectorWrapper<Object> { Object = null, Create = false });

      if (ItemsSource != null)
      {
        foreach (var item in ItemsSource)
          internalList.Add(new ObjectSelectorWrapper<Object> { Object = item, Create = false });
      }

      if (CanCreateObjects)
        internalList.Add(new ObjectSelectorWrapper<Object> { Object = null, Create = true });

      m_internalUpdate = false;
      InternalSelectedItem = SelectedItem != null
        ? internalList.FirstOrDefault(wrapper => wrapper.Object == SelectedItem)
        : null;
    }
  }
}
