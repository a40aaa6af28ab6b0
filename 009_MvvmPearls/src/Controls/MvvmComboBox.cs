namespace MvvmPearls.Controls {
  using System.Windows;
  using System.Windows.Data;
  using System.Windows.Controls;

  public class MvvmComboBox : ComboBox {

    #region Overrides

    protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
      base.OnSelectionChanged(e);

      // This is used to circumvent a weird bug where the ComboBox wouldn't update its binding in MultiSelect
      BindingExpression exp = GetBindingExpression(SelectedItemProperty);
      if (exp != null) {
        exp.UpdateTarget();
      }
    }

    #endregion

  }

}
