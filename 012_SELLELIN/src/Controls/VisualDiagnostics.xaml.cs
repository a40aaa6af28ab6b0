/*
 * Window listing the visual tree below a given object: the constructor keeps the root, and
 * Window_Loaded binds the Children of a VisualTreeItem wrapping it to the tree view, so the root
 * itself is not a node.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Samples.IxsaTec.WPFSamples.VisualTreeViewer;

namespace SELLELIN.Controls;

/// <summary>
/// Interaction logic for VisualDiagnostics.xaml
/// </summary>
public partial class VisualDiagnostics : Window
{
    private DependencyObject m_visual;

    public VisualDiagnostics(DependencyObject visual)
    {
        m_visual = visual;
        InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        VisualTreeItem rootItem = new VisualTreeItem(m_visual);
        treeView.ItemsSource = rootItem.Children;
    }
}
