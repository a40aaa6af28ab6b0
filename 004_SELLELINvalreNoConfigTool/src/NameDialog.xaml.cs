using System.Windows;
using System.Windows.Controls;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool
{
   /// <summary>
   /// Asks for a name in a dialog pane: the name is checked by the validator (if any), then handed
   /// with the context object to the finished callback. The same dialog as the plug-in library's,
   /// hosted in a ViewPane.
   /// </summary>
   public partial class NameDialog : UserControl, IPaneContent
   {
      public delegate bool ValidateNameDelegate(string strName, object thisObject, out string errorMessage);

      public delegate void DialogFinishedDelegate(bool OK, string strName, object contextObj);

      private DialogFinishedDelegate m_dlgFinished;
      private ValidateNameDelegate m_validate;
      private object m_thisObject;
      private object m_contextObj;

      public NameDialog(
         string defaultName,
         DialogFinishedDelegate dlgFinishedDelegate,
         ValidateNameDelegate validateDelegate,
         object thisObject,
         object contextObj)
      {
         m_dlgFinished = dlgFinishedDelegate;
         m_validate = validateDelegate;
         m_thisObject = thisObject;
         m_contextObj = contextObj;

         InitializeComponent();

         name.Text = defaultName;
      }

      public ViewPane Host { get; set; }

      /// <summary>
      /// When validation fails, an error is shown and the dialog stays open; with no validator any
      /// text is accepted.
      /// </summary>
      private void OKButton_Click(object sender, RoutedEventArgs e)
      {
         string strErrMsg;
         if (m_validate != null && !m_validate(name.Text, m_thisObject, out strErrMsg))
         {
            AppContainer.ShowMessageBox(strErrMsg, "Error");
            return;
         }

         if (m_dlgFinished != null)
            m_dlgFinished(true, name.Text, m_contextObj);

         if (Host != null)
            Host.Close();
      }

      private void CancelButton_Click(object sender, RoutedEventArgs e)
      {
         if (m_dlgFinished != null)
            m_dlgFinished(false, name.Text, m_contextObj);

         if (Host != null)
            Host.Close();
      }

      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
         name.Focus();
         name.SelectAll();
      }
   }
}
