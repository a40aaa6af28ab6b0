/*
 * Hosts a pane dialog that asks for a schema type and returns the answer through a callback. The
 * caller supplies the callback and a context object, which is passed back unchanged. After either
 * button reports its result, the dialog closes the pane that was set through Host.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for SchemaTypeDialog.xaml
    /// </summary>
    public partial class SchemaTypeDialog : UserControl, IPaneContent
    {
        public delegate void DialogFinishedDelegate(bool OK, SchemaType type, object contextObj);

        private DialogFinishedDelegate m_dlgFinished;
        private object m_contextObj;
        private ViewPane m_host;

        public SchemaTypeDialog(
          DialogFinishedDelegate dlgFinishedDelegate,
          object contextObj)
        {
            this.m_dlgFinished = dlgFinishedDelegate;
            this.m_contextObj = contextObj;
            this.InitializeComponent();
        }

        public ViewPane Host
        {
            get
            {
                return this.m_host;
            }
            set
            {
                this.m_host = value;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order XML, JSON, ASCII; if none of these is checked, the result is
            // Binary.
            SchemaType schemaType = this.XMLSelected.IsChecked == true ? SchemaType.XML : this.JSONSelected.IsChecked == true ? SchemaType.JSON : this.AsciiSelected.IsChecked == true ? SchemaType.ASCII : SchemaType.Binary;

            this.m_dlgFinished?.Invoke(true, schemaType, this.m_contextObj);
            this.m_host?.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel passes false with ASCII as the type, so receivers must test the OK flag
            // before using the type.
            this.m_dlgFinished?.Invoke(false, SchemaType.ASCII, this.m_contextObj);
            this.m_host?.Close();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.XMLSelected.Focus();
            // XML is preselected each time the control loads, so pressing OK without a choice
            // yields XML.
            this.XMLSelected.IsChecked = true;
        }
    }
}
