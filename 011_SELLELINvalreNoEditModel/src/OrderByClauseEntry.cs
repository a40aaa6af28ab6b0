/*
 * Holds one column and sort-order pair and raises PropertyChanged with the property's name
 * whenever either value is set, even to the same value. The constructor writes the fields
 * directly, so construction raises no event.
 */
using System.ComponentModel;

namespace SELLELIN.valreNo.EditModel;

public class OrderByClauseEntry : INotifyPropertyChanged
{
  public event PropertyChangedEventHandler PropertyChanged;

  private string _mColumn;

  public string Column
  {
    get => _mColumn;
    set
    {
      _mColumn = value;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Column"));
    }
  }

  private string _mSortOrder;

  public string SortOrder
  {
    get => _mSortOrder;
    set
    {
      _mSortOrder = value;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SortOrder"));
    }
  }

  public OrderByClauseEntry(string column, string sortOrder)
  {
    _mColumn = column;
    _mSortOrder = sortOrder;
  }
}
