using System;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.EditModel.LogObjects
{
    /// <summary>
    /// The appliance's log files were listed (Log.ListFilesCompleted).
    /// </summary>
    public class ListFilesEventArgs : EventArgs
    {
        public int NumFiles { get; private set; }

        public ListFilesEventArgs(int numFiles)
        {
            NumFiles = numFiles;
        }
    }

    /// <summary>
    /// A log file was downloaded and read (Log.DownloadFileCompleted).
    /// </summary>
    public class DownloadEntriesEventArgs : EventArgs
    {
        public int NumEntries { get; private set; }
        public int FileIndex { get; private set; }
        public FileDetails File { get; private set; }

        public DownloadEntriesEventArgs(int numEntries, int fileIndex, FileDetails file)
        {
            NumEntries = numEntries;
            FileIndex = fileIndex;
            File = file;
        }
    }
}
