/*
 * Final page of the flow wizard, shown after the new path's edits are applied. Its Finish button
 * calls Finished on the stored parent, so SetWizard must run first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
  /// <summary>
  /// Interaction logic for CreateFlow_ApplyChanges.xaml - final page
  /// </summary>
  public partial class CreateFlow_ApplyChanges : System.Windows.Controls.Page, IWizardPage
  {
    public const string TITLE = "Task Complete";

    TaskWizard m_parent;

    public CreateFlow_ApplyChanges()
    {
      InitializeComponent();
      Title = TITLE;
    }

    public void SetWizard( TaskWizard parent )
    {
      m_parent = parent;
    }

    public string GetTitle()
    {
      return TITLE;
    }

    private void Finsh_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      // On a CreateFlowWizard, Finished also clears the Complete flags of the source, map and
      // destination wizards.
      m_parent.Finished();
    }
  }
}
