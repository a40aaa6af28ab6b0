/*
 * Static helpers shared by the update tool's windows. Imported XML is accepted only if it parses
 * and its signature checks out against a key file beside the executable. Host list CSV files are
 * screened line by line before use. The rest wraps WPF message boxes and the Microsoft.Win32
 * open/save dialogs (owned by the main window), copies a stream to a file, and gives the per-user
 * folders where files and logs live.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Security.Cryptography;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Comm;

namespace MassUpdateTool
{
    public static class MassUpdateUtils
    {
        /// <summary>
        /// Settings copied onto an open or save dialog; the defaults target .atm configuration
        /// files with existence and name checks on.
        /// </summary>
        public class FileDlgProperties
        {
            public bool AddExtension = true;
            public bool CheckFileExists = true;
            public bool CheckPathExists = true;
            public string DefaultExt = ".atm";
            public string FileName = "";
            public int FilterIndex = 0;
            public string InitialDirectory = null;
            public string Filter = "ATM Config Files(*.atm)|*.ATM|All files (*.*)|*.*";
            public string Title = "Open Configuration";
            public bool ValidateNames = true;
        };



        /// <summary>
        /// Any load failure, whether a missing file or malformed XML, becomes the same generic
        /// message, and the exception text is dropped. A document that loads goes on to
        /// VerifyXMLDoc, which sets error on every path.
        /// </summary>
        public static bool VerifyXMLFile(string filepath, out string error)
        {
            XmlDocument xml = new XmlDocument();
            try
            {
                // load file
                xml.Load(filepath);
            }
            catch (Exception ex)
            {
                error = "Error parsing the XML.";
                return false;
            }

            // check for signature
            return VerifyXMLDoc(xml, out error);
        }
        /// <summary>
        /// The key is read from checksum.dat in the application base directory on each call; a null
        /// key means the file could not be loaded, and the signature is then never checked.
        /// </summary>
        public static bool VerifyXMLDoc(XmlDocument doc, out string error)
        {
            // load key from file
            RSACryptoServiceProvider key = Util.LoadKey(AppDomain.CurrentDomain.BaseDirectory + "checksum.dat");
            if (null == key)
            {
                error = "The SELLELIN encryption key file is missing.";
                return false;
            }

            // verify signature
            if (!Util.VerifySignature(doc, key))
            {
                error = "The XML file has been edited outside of the tManager. The import of edited XML files is not supported.";
                return false;
            }

            // An empty error means success, matching the pattern the callers test.
            error = "";
            return true;
        }

        public static bool ValidateCSVFile(string filepath, out string error)
        {
            error = string.Empty;

            try
            {
                // Starting at -1 makes the first line read count 0, which is the header skip
                // below.
                int count = -1;
                using (StreamReader sr = new StreamReader(filepath))
                {
                    while (!sr.EndOfStream)
                    {
                        string[] lines = sr.ReadLine().Split(new Char[] { ',' });

                        count++;

                        if (count == 0) continue;// skip the header line

                        if (lines.Length != 4)
                        {
                            // The message quotes only the first field, which on a line with no
                            // commas is the whole line.
                            error = "Invalid CSV entry: " + lines[0] + ". The first element of each line must contain an IPv4 address; other three may be empty but separated by comma.";
                            return false;
                        }

                        if (!Util.ValidateIP(lines[0]))
                        {
                            error = "Invalid IPv4 address: " + lines[0];
                            return false;
                        }
                    }//eof
                }
            }
            catch (Exception ex)
            {
                // Read or open errors are turned into a message rather than thrown, so callers
                // only need to test the return value.
                error = "Exception occurred while verifying CSV file: " + filepath + ". " + ex.Message;
                return false;
            }

            error = "";
            return true;

        }

        /// <summary>
        /// The overloads pair up: those taking an owner tie the box to that window, the others pass
        /// no owner.
        /// </summary>
        public static System.Windows.MessageBoxResult ShowMessageBox(string message)
        {
            return MessageBox.Show(message);
        }

        public static System.Windows.MessageBoxResult ShowMessageBox(System.Windows.Window owner, string message)
        {
            return MessageBox.Show(owner, message);
        }

        public static System.Windows.MessageBoxResult ShowMessageBox(string message, string caption)
        {
            return MessageBox.Show(message, caption);
        }

        public static System.Windows.MessageBoxResult ShowMessageBox(System.Windows.Window owner, string message, string caption)
        {
            return MessageBox.Show(owner, message, caption);
        }

        public static System.Windows.MessageBoxResult ShowMessageBox(string message, string caption, System.Windows.MessageBoxButton button)
        {
            return MessageBox.Show(message, caption, button);
        }

        public static System.Windows.MessageBoxResult ShowMessageBox(System.Windows.Window owner, string message, string caption, System.Windows.MessageBoxButton button)
        {
            return MessageBox.Show(owner, message, caption, button);
        }

        public static System.Windows.MessageBoxResult ShowMessageBox(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon)
        {
            return MessageBox.Show(message, caption, button, icon);
        }

        public static System.Windows.MessageBoxResult ShowMessageBox(System.Windows.Window owner, string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon)
        {
            return MessageBox.Show(owner, message, caption, button, icon);
        }

        public static System.Windows.MessageBoxResult ShowMessageBox(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon, System.Windows.MessageBoxResult def)
        {
            return MessageBox.Show(message, caption, button, icon, def);
        }

        public static System.Windows.MessageBoxResult ShowMessageBox(System.Windows.Window owner, string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon, System.Windows.MessageBoxResult def)
        {
            return MessageBox.Show(owner, message, caption, button, icon, def);
        }

        public static System.Windows.MessageBoxResult ShowMessageBox(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon, System.Windows.MessageBoxResult def, System.Windows.MessageBoxOptions options)
        {
            return MessageBox.Show(message, caption, button, icon, def, options);
        }

        public static System.Windows.MessageBoxResult ShowMessageBox(System.Windows.Window owner, string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon, System.Windows.MessageBoxResult def, System.Windows.MessageBoxOptions options)
        {
            return MessageBox.Show(owner, message, caption, button, icon, def, options);
        }

        /// <summary>
        /// Returns the chosen full path, or null when the dialog is cancelled or closed; the
        /// nullable result is compared to true so both false and null mean no choice.
        /// </summary>
        public static string ShowOpenFileDialog(FileDlgProperties properties)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.AddExtension = properties.AddExtension;
            dlg.CheckFileExists = properties.CheckFileExists;
            dlg.CheckPathExists = properties.CheckPathExists;
            dlg.DefaultExt = properties.DefaultExt;
            dlg.DereferenceLinks = true;            // ignore shortcuts
            dlg.FileName = properties.FileName;
            dlg.Filter = properties.Filter;
            dlg.FilterIndex = properties.FilterIndex;
            dlg.InitialDirectory = properties.InitialDirectory;
            dlg.Multiselect = false;
            dlg.ReadOnlyChecked = false;
            dlg.RestoreDirectory = false;
            dlg.ShowReadOnly = false;
            dlg.Title = properties.Title;
            dlg.ValidateNames = properties.ValidateNames;

            bool? result = dlg.ShowDialog(System.Windows.Application.Current.MainWindow);

            // Process open file dialog box results 
            if (result == true)
            {
                return dlg.FileName;
            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// The same FileDlgProperties drive the save dialog, so its defaults apply here too;
        /// OverwritePrompt makes the dialog ask before an existing file is chosen.
        /// </summary>
        public static string ShowSaveFileDialog(FileDlgProperties properties)
        {
            SaveFileDialog dlg = new SaveFileDialog();

            dlg.AddExtension = properties.AddExtension;
            dlg.CheckFileExists = properties.CheckFileExists;
            dlg.CheckPathExists = properties.CheckPathExists;
            dlg.DefaultExt = properties.DefaultExt;
            dlg.DereferenceLinks = true;          // ignore links
            dlg.FileName = properties.FileName;
            dlg.Filter = properties.Filter;
            dlg.FilterIndex = properties.FilterIndex;
            dlg.InitialDirectory = properties.InitialDirectory;
            dlg.RestoreDirectory = false;
            dlg.Title = properties.Title;
            dlg.ValidateNames = properties.ValidateNames;

            dlg.OverwritePrompt = true;

            bool? result = dlg.ShowDialog(System.Windows.Application.Current.MainWindow);

            // Process save file dialog box results
            if (result == true)
            {
                return dlg.FileName;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Copies the stream from its current position to the file in 100 KB chunks until Read
        /// returns zero or less. FileMode.Create replaces any existing file. A null or empty name
        /// does nothing and leaves the stream unread. Only the writer is closed; the source stream
        /// stays open for the caller.
        /// </summary>
        public static void SaveFileToDisk(string filename, Stream stream)
        {
            // 100K
            const int BUFLEN = 100 * 1024;

            if (!String.IsNullOrEmpty(filename))
            {
                BinaryWriter writer = new BinaryWriter(new FileStream(filename, FileMode.Create));

                byte[] buffer = new byte[BUFLEN];
                Boolean blLastRead = false;
                while (!blLastRead)
                {
                    int nbr = stream.Read(buffer, 0, BUFLEN);

                    if (nbr <= 0)
                    {
                        blLastRead = true;
                    }

                    // On the final read nbr is zero, so this writes nothing; Math.Max keeps a
                    // negative count from reaching Write.
                    writer.Write(buffer, 0, Math.Max(nbr, 0));
                }

                // close
                writer.Close();
            }

        }

        public static string GetBaseUserFolder()
        {
            // The returned path ends with a backslash, so callers append a file or subfolder name.
            return (Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\My eATM tManager Files\\");
        }

        private static string appliancewName;
        public static string AppliancewName
        {
            set { appliancewName = value; }
        }
        /// <summary>
        /// Relative folder names under the base user folder; static initializers run in text order,
        /// so this must stay above the logs folder, which resolves to "MassUpdate\Logs\".
        /// </summary>
        public static string sMassUpdateFolder = "MassUpdate\\";
        public static string sMassUpdateLogsFolder = sMassUpdateFolder + @"Logs\";
    }
}
