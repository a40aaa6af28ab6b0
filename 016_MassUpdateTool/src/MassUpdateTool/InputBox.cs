/*
 * Builds a small prompt dialog in code at run time: a label, one text box and OK/Cancel buttons on
 * a fixed-size form, shown modally. An optional validation callback runs when the user tries to
 * close with OK, and a non-empty result keeps the form open with the error shown. The text in the
 * box is copied back through the ref parameter, and the dialog result tells the caller whether the
 * user accepted it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MassUpdateTool
{
    /// <summary>
    /// Checks the typed value: "" accepts it, any other text is the error shown.
    /// </summary>
    public delegate string InputBoxValidation(string value);

    public class InputBox
    {
        public static  DialogResult Show(string title, string promptText, ref string value)
        {
            // Passing null skips the FormClosing hook below, so any text is accepted on OK.
            return Show(title, promptText, ref value, null);
        }

        public static DialogResult Show(string title, string promptText, ref string value, InputBoxValidation validation)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;
            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            // Fixed pixel layout for a 396x107 client area; the two buttons sit side by side at
            // the bottom right.
            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 36, 372, 20);
            buttonOk.SetBounds(228, 72, 75, 23);
            buttonCancel.SetBounds(309, 72, 75, 23);

            label.AutoSize = true;
            textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.ClientSize = new System.Drawing.Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            // AutoSize makes label.Right follow the prompt text, so the form widens to fit it but
            // never goes below 300: a label ending at 250 gives 300, one ending at 500 gives 510.
            form.ClientSize = new System.Drawing.Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            if (validation != null)
            {
                // FormClosing fires for OK, Cancel, Escape and the close box alike, so the
                // DialogResult check limits validation to OK.
                form.FormClosing += (sender, e) =>
                {
                    if (form.DialogResult == DialogResult.OK)
                    {
                        string error = validation(textBox.Text);
                        // The assignment inside the condition sets e.Cancel; any return other than
                        // "", null included, cancels the close and keeps the dialog open.
                        if (e.Cancel = error != "")
                        {
                            MessageBox.Show(form, error, "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                            textBox.Focus();
                        }
                    }
                };
            }


            DialogResult dialogResult = form.ShowDialog();
            // Runs on Cancel too, so the caller's value is overwritten with whatever was typed;
            // check the returned result before using it.
            value = textBox.Text;
            return dialogResult;
        }
    }
}
