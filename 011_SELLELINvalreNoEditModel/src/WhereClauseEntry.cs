/*
 * Holds one condition of a where clause: conjunction, column, operator and expression, along with
 * their data types and the map destination name. Conj, Column, Op, Expression and FirstClause
 * raise PropertyChanged with their own name on every set. MapDestName, ColumnType, ExpressionType
 * and ConstExpression raise nothing.
 */
using System.ComponentModel;

namespace SELLELIN.valreNo.EditModel;

public class WhereClauseEntry : INotifyPropertyChanged
{
  public event PropertyChangedEventHandler PropertyChanged;

  private string _mConj;

  public string Conj
  {
    get => _mConj;
    set
    {
      _mConj = value;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Conj"));
    }
  }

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

  public string MapDestName { get; set; }
  public DataType ColumnType { get; set; }

  private string _mOp;

  public string Op
  {
    get => _mOp;
    set
    {
      _mOp = value;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Op"));
    }
  }

  private string _mExpression;

  public string Expression
  {
    get => _mExpression;
    set
    {
      _mExpression = value;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Expression"));
    }
  }

  public DataType ExpressionType { get; set; }
  public bool ConstExpression { get; set; }
  private bool _mFirstClause;

  public bool FirstClause
  {
    get => _mFirstClause;
    set
    {
      _mFirstClause = value;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FirstClause"));
    }
  }

  /// <summary>
  /// Writes the fields directly, so no event fires during construction. ColumnType, ExpressionType,
  /// ConstExpression and FirstClause keep their default values.
  /// </summary>
  public WhereClauseEntry(string conj, string column, string op, string expression, string mapDestName)
  {
    _mConj = conj;
    _mColumn = column;
    _mOp = op;
    _mExpression = expression;
    this.MapDestName = mapDestName;
  }
}
