/*
 * Overlay content that asks for a name. OK checks the text through an optional delegate and, if it
 * passes, reports the text with the context object and closes the overlay. Cancel reports the
 * current text with OK false and closes.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.Controls
{
   public partial class NameDialog : UserControl, IOverlayContent
   {
      /// <summary>
      /// Returns false with an error message to reject a name; thisObject is passed through from
      /// the constructor.
      /// </summary>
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

      public IOverlay Overlay { get; set; }

      private void OKButton_Click(object sender, RoutedEventArgs e)
      {
         string strErrMsg;
         // A rejected name shows the message and keeps the dialog open. With no validator, every
         // name is accepted.
         if (m_validate != null && !m_validate(name.Text, m_thisObject, out strErrMsg))
         {
            ServicesContainer.MessageBox.Show(strErrMsg, "Error");
            return;
         }

         if (m_dlgFinished != null)
            m_dlgFinished(true, name.Text, m_contextObj);

         if (Overlay != null)
            Overlay.Close(false);
      }

      private void CancelButton_Click(object sender, RoutedEventArgs e)
      {
         if (m_dlgFinished != null)
            m_dlgFinished(false, name.Text, m_contextObj);

         if (Overlay != null)
            Overlay.Close(false);
      }

      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
         // Focusing and selecting all the text lets typing replace the default name at once.
         name.Focus();
         name.SelectAll();
      }
   }
}
