/*
 * Edits one application-specific JMS message property (name, type and value) in a small pane and
 * reports through ChangesAccepted whether the user confirmed it. Pressing OK first checks the name
 * against Java-identifier rules and reserved words, then checks that the value parses as the
 * chosen type. The first failing check shows a message box, puts focus on the offending field and
 * keeps the pane open. Only a fully valid entry sets the result to true and closes the host pane;
 * Cancel sets it to false and closes. The opener is expected to read ChangesAccepted from the
 * pane's Closed event.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for JMSAppPropControl.xaml
    /// </summary>
    public partial class JMSAppPropControl : UserControl, SELLELIN.Controls.ViewPaneLibrary.IPaneContent
    {
        /// <summary>
        /// Stays null until OK succeeds or Cancel is pressed, so a pane closed by other means
        /// reports neither accepted nor rejected.
        /// </summary>
        private bool? m_result = null;

        public JMSAppPropControl()
        {
            InitializeComponent();
        }

        public bool? ChangesAccepted
        {
            get
            {
                return m_result;
            }
        }

        public ViewPane Host { get; set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            OK.Focus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            string id = nameControl.Text;
            string type = typeControl.Text;
            string value = valueControl.Text;
            string msg;
            // The name is checked before the value, so a bad name is reported even when the value
            // is also wrong.
            if (!ValidID(nameControl.Text, out msg))
            {
                // A null message means the check has already talked to the user, as the STRING
                // branch of ValidTypeValue does, so no second box is shown.
                if (msg != null)
                    AppContainer.ShowMessageBox(msg + "\n\nValid names ...\n\n1. are case sensitive\n2. must not be reserved identifiers (e.g., NULL, TRUE, NOT)\n3. must not be reserved JMS identifiers (e.g., JMSPriority, JMSType)\n4. may be up to 128 characters in length\n5. must begin with a letter, '$', or '_' and may be followed by letters, digits, '$', or '_'.", "Invalid property name", MessageBoxButton.OK, MessageBoxImage.Hand);
                nameControl.Focus();
                nameControl.SelectAll();
                return;
            }
            if (!ValidTypeValue(typeControl.Text, valueControl.Text, out msg))
            {
                if (msg != null)
                    AppContainer.ShowMessageBox(msg, "Type/Value mismatch", MessageBoxButton.OK, MessageBoxImage.Hand);
                valueControl.Focus();
                valueControl.SelectAll();
                return;
            }
            // The result is set before Close so that a Closed handler on the host already sees
            // true.
            m_result = true;
            if (Host != null)
                Host.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_result = false;
            if (Host != null)
                Host.Close();
        }

        #region Validation
        /// <summary>
        /// A valid first character is a letter, '$' or '_'; digits are allowed only from the second
        /// character on.
        /// </summary>
        private bool isJavaIdentifierStart(char c, out string errmsg)
        {
            errmsg = null;
            if (char.IsLetter(c) || c.Equals('$') || c.Equals('_'))
                return true;
            errmsg = "Invalid start character '" + c + "'.";
            return false;
        }

        private bool isJavaIdentifierPart(char c, out string errmsg)
        {
            errmsg = null;
            if (char.IsLetter(c) || char.IsDigit(c) || c.Equals('$') || c.Equals('_'))
                return true;
            errmsg = "Invalid part character '" + c + "'.";
            return false;
        }

        /// <summary>
        /// The comparison runs on an upper-cased copy, so "not", "Not" and "NOT" are all rejected.
        /// The message quotes the name as typed.
        /// </summary>
        private bool isReserved(string id, out string errmsg)
        {
            errmsg = null;
            string s = id.ToUpper();
            if (s.Equals("NULL") || s.Equals("TRUE") || s.Equals("FALSE") || s.Equals("NOT") ||
                s.Equals("AND") || s.Equals("OR") || s.Equals("BETWEEN") || s.Equals("LIKE") || s.Equals("IN") ||
                s.Equals("IS") || s.Equals("ESCAPE"))
            {
                errmsg = "Invalid use of reserved identifier '" + id + "'.";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matching ignores case, so "jmsType" is caught the same way as "JMSType".
        /// </summary>
        private bool isReservedJMS(string id, out string errmsg)
        {
            errmsg = null;
            string upperID = id.ToUpper();
            if (upperID.Equals("JMSDELIVERYMODE") || upperID.Equals("JMSPRIORITY") || upperID.Equals("JMSMESSAGEID") ||
                upperID.Equals("JMSTIMESTAMP") || upperID.Equals("JMSCORRELATIONID") || upperID.Equals("JMSTYPE"))
            {
                errmsg = "Invalid use of reserved JMS identifier '" + id + "'. Use appropriate field in the Message Selector Settings dialog.";
                return true;
            }
            return false;
        }

        // checks if a string is a valid java identifier
        private bool ValidID(string id, out string errmsg)
        {
            errmsg = null;

            if (id == null || id.Length <= 0 || id.Length > 128)
            {
                errmsg = "The Name field cannot be empty and may be up to 128 characters in length.";
                return false;
            }

            if (!isJavaIdentifierStart(id[0], out errmsg))
                return false;

            for (int i = 1; i < id.Length; i++)
                if (!isJavaIdentifierPart(id[i], out errmsg))
                    return false;

            if (isReserved(id, out errmsg))
                return false;

            if (isReservedJMS(id, out errmsg))
                return false;

            return true;
        }

        private bool ValidTypeValue(string type, string value, out string errmsg)
        {
            errmsg = null;
            // A null type also gets the empty-value message.
            if (type == null || value == null || value.Length <= 0 || value.Length > 128)
            {
                errmsg = "The Value field cannot be empty and may be up to 128 characters in length.";
                return false;
            }
            // The legal range is appended before parsing, so the catch block can add it to the
            // error text.
            StringBuilder sb = new StringBuilder("Legal values: ");
            try
            {
                // Type names are matched exactly and with case, so "int" falls through to the
                // unrecognized-type branch.
                switch (type)
                {
                    case "BOOL":
                        sb.Append("True and False");
                        // Each Parse call is used only for its exception; the parsed value is
                        // discarded. For example, type BYTE with value "200" overflows SByte, and
                        // the message ends with "Legal values: -128 to 127".
                        Boolean.Parse(value);
                        break;
                    case "BYTE":
                        sb.Append("-128 to 127");
                        SByte.Parse(value);
                        break;
                    case "DOUBLE":
                        sb.Append("±5.0e−324 to ±1.7e308 (values smaller than ±5.0e−324 become 0.0)");
                        Double.Parse(value);
                        break;
                    case "FLOAT":
                        sb.Append("±1.5e−45 to ±3.4e38 (values smaller than ±1.5e−45 become 0.0)");
                        Single.Parse(value);
                        break;
                    case "INT":
                        sb.Append("-2147483648 to 2147483647");
                        int.Parse(value);
                        break;
                    case "LONG":
                        sb.Append("–9223372036854775808 to 9223372036854775807");
                        Int64.Parse(value);
                        break;
                    case "SHORT":
                        sb.Append("-32768 to 32767");
                        Int16.Parse(value);
                        break;
                    case "STRING":
                        // Only the space character is checked; tabs and other whitespace pass.
                        if (value.Contains(" "))
                        {
                            if (AppContainer.ShowMessageBox("Value string contains illegal whitespace character(s).  Would you like to remove them automatically?", "Invalid property value", MessageBoxButton.OKCancel, MessageBoxImage.Hand) == MessageBoxResult.OK)
                                valueControl.Text = value.Replace(" ", "");
                            valueControl.Focus();
                            valueControl.SelectAll();
                            // The check fails whether or not the user lets the spaces be removed,
                            // so the cleaned value needs a second OK press to be accepted.
                            return false; // no errmsg here, the user has already been notified
                        }
                        break;
                    default:
                        errmsg = "'" + type + "' is an unrecognized application specific property type.";
                        return false;
                }
            }
            catch (Exception e)
            {
                // Any parse exception (bad format, overflow) becomes a single message that
                // combines the exception text, the entered value, the type and the legal range.
                errmsg = "Exception: " + e.Message + "  '" + value + "' is not a legal " + type + ".  " + sb;
                return false;
            }
            return true;
        }
        #endregion Validation
    }
}
