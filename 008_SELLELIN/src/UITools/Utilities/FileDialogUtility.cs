using System.IO;
using System.Windows;

using Microsoft.Win32;

namespace UITools.Utilities
{
    public static class FileDialogUtility
    {
        /// <summary>
        /// The trailing backslash means the folder path built from this name already ends with a
        /// separator.
        /// </summary>
        private const string SELLELIN_BASE_USER_FOLDER_NAME = "SELLELIN Appliance Files\\";

        /// <summary>
        /// Shows the open file dialog.
        /// </summary>
        /// <returns>null or the filename</returns>
        public static string ShowOpenFileDialog(FileDialogProperties properties)
        {
            // These overloads use the application's main window as the dialog owner, so
            // Application.Current must exist when they are called.
            return ShowOpenFileDialog(properties, Application.Current.MainWindow);
        }

        /// <summary>
        /// Shows the open file dialog.
        /// </summary>
        /// <returns>null or the filename</returns>
        public static string ShowOpenFileDialog(FileDialogProperties properties, Window owner)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.AddExtension = properties.AddExtension;
            dlg.CheckFileExists = properties.CheckFileExists;
            dlg.CheckPathExists = properties.CheckPathExists;
            dlg.DefaultExt = properties.DefaultExt;
            dlg.DereferenceLinks = true;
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

            bool? result = dlg.ShowDialog(owner);
            // ShowDialog can return null or false. Both are treated as a cancel, which returns
            // null here.
            if ((result.HasValue) && (result.Value == true))
            {
                return dlg.FileName;
            }

            return null;
        }

        /// <summary>
        /// Shows the open file dialog.
        /// </summary>
        /// <returns>An empty collection or the filename</returns>
        public static string[] ShowOpenFilesDialog(FileDialogProperties properties)
        {

            return ShowOpenFilesDialog(properties, Application.Current.MainWindow);
        }

        /// <summary>
        /// Shows the open file dialog.
        /// </summary>
        /// <returns>An empty collection or the filename</returns>
        public static string[] ShowOpenFilesDialog(FileDialogProperties properties, Window owner)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.AddExtension = properties.AddExtension;
            dlg.CheckFileExists = properties.CheckFileExists;
            dlg.CheckPathExists = properties.CheckPathExists;
            dlg.DefaultExt = properties.DefaultExt;
            dlg.DereferenceLinks = true;
            dlg.FileName = properties.FileName;
            dlg.Filter = properties.Filter;
            dlg.FilterIndex = properties.FilterIndex;
            dlg.InitialDirectory = properties.InitialDirectory;
            dlg.Multiselect = true;
            dlg.ReadOnlyChecked = false;
            dlg.RestoreDirectory = false;
            dlg.ShowReadOnly = false;
            dlg.Title = properties.Title;
            dlg.ValidateNames = properties.ValidateNames;

            bool? result = dlg.ShowDialog(owner);
            if ((result.HasValue) && (result.Value == true))
            {
                return dlg.FileNames;
            }

            // A cancelled multi-select returns an empty array rather than null, so callers can
            // iterate the result without a null check.
            return new string[0];
        }

        /// <summary>
        /// Shows the save file dialog.
        /// </summary>
        /// <returns>null or the filename</returns>
        public static string ShowSaveFileDialog(FileDialogProperties properties)
        {
            return ShowSaveFileDialog(properties, Application.Current.MainWindow);
        }

        /// <summary>
        /// Shows the save file dialog.
        /// </summary>
        /// <returns>null or the filename</returns>
        public static string ShowSaveFileDialog(FileDialogProperties properties, Window owner)
        {

            //set up default for file name seected
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.AddExtension = properties.AddExtension;
            // The settings come from the same defaults as the open dialogs, where CheckFileExists
            // is true. With that setting the save dialog accepts only existing files unless the
            // caller clears it.
            dlg.CheckFileExists = properties.CheckFileExists;
            dlg.CheckPathExists = properties.CheckPathExists;
            dlg.DefaultExt = properties.DefaultExt;
            dlg.DereferenceLinks = true;
            dlg.FileName = properties.FileName;
            dlg.Filter = properties.Filter;
            dlg.FilterIndex = properties.FilterIndex;
            dlg.InitialDirectory = properties.InitialDirectory;
            dlg.RestoreDirectory = false;
            dlg.Title = properties.Title;
            dlg.ValidateNames = properties.ValidateNames;
            // The user is always asked before an existing file is replaced.
            dlg.OverwritePrompt = true;

            bool? result = dlg.ShowDialog(owner);
            if ((result.HasValue) && (result.Value == true))
            {
                return dlg.FileName;
            }

            return null;
        }

        /// <summary> Saves a file to the disk from the stream. </summary>
        /// <param name="filename"> The filename to save as. </param>
        /// <param name="stream"> The stream to save. </param>
        public static void SaveFileToDisk(string filename, Stream stream)
        {
            // A null or empty filename writes nothing and raises no error.
            if (!string.IsNullOrEmpty(filename))
            {
                // Create a file to write to.
                FileStream fs = new FileStream(filename, FileMode.Create);
                // Create the writer for data.
                BinaryWriter writer = new BinaryWriter(fs);
                int bufferSize = 1048576; // Read the file in 1 megabyte chuncks
                byte[] pBuffer = new byte[bufferSize];
                bool finished = false;
                while (!finished)
                {
                    // Reads until the stream returns zero bytes, so the stream is copied from its
                    // current position to the end. A partial read is written using its actual
                    // count.
                    int count = stream.Read(pBuffer, 0, bufferSize);
                    if (count <= 0)
                    {
                        finished = true; // We have ready all the data from the file.
                    }
                    else
                    {
                        writer.Write(pBuffer, 0, count);
                    }
                }
                // Closing the writer also closes the file stream. If a read or write throws first,
                // the file is left open, because there is no using or finally block.
                writer.Close();
            }
        }

        /// <summary>
        /// Uses the logged in user's documents folder to return a base folder for all SELLELIN appliance files.
        /// </summary>
        /// <returns> The base folder for all SELLELIN appliance files.</returns>
        public static string GetBaseUserFolder()
        {
            // Use the logged in user's documents folder and build the base folder path.
            string basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Produces the Documents path followed by the folder name and a trailing backslash.
            return basePath + '\\' + SELLELIN_BASE_USER_FOLDER_NAME;
        }

        /// <summary> File dialog properties for open file dialog. </summary>
        public class FileDialogProperties
        {
            /// <summary> Gets or sets a value indicating whether the add extension. </summary>
            /// <value> true if add extension, false if not. </value>
            public bool AddExtension
            { get; set; }

            /// <summary> Gets or sets a value indicating whether the check file exists. </summary>
            /// <value> true if check file exists, false if not. </value>
            public bool CheckFileExists
            { get; set; }

            /// <summary> Gets or sets a value indicating whether the check path exists. </summary>
            /// <value> true if check path exists, false if not. </value>
            public bool CheckPathExists
            { get; set; }

            /// <summary> Gets or sets the default extent. </summary>
            /// <value> The default extent. </value>
            public string DefaultExt
            { get; set; }

            /// <summary> Gets or sets the filename of the file. </summary>
            /// <value> The name of the file. </value>
            public string FileName
            { get; set; }

            /// <summary> Gets or sets a filter specifying the file. </summary>
            /// <value> The file filter. </value>
            public string Filter
            { get; set; }

            /// <summary> Gets or sets the index of the filter. </summary>
            /// <value> The index of the filter. </value>
            public int FilterIndex
            { get; set; }

            /// <summary> Gets or sets the initial directory. </summary>
            /// <value> The initial directory. </value>
            public string InitialDirectory
            { get; set; }

            /// <summary> Gets or sets the title. </summary>
            /// <value> The title. </value>
            public string Title
            { get; set; }

            /// <summary> Gets or sets a value indicating whether the validate names. </summary>
            /// <value> true if validate names, false if not. </value>
            public bool ValidateNames
            { get; set; }

            /// <summary> Default constructor. </summary>
            public FileDialogProperties()
            {
                AddExtension = true;
                CheckFileExists = true;
                CheckPathExists = true;
                DefaultExt = ".atm";
                FileName = "";
                Filter = "ATM Config Files(*.atm)|*.ATM|All files (*.*)|*.*";
                // FilterIndex is 1-based in these dialogs, so a value of 0 still selects the first
                // filter, the .atm entry.
                FilterIndex = 0; //ATM config files is the defualt
                Title = "Open Configuration";
                ValidateNames = true;
            }
        }
    }
}
