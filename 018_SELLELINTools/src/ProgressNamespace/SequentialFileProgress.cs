using System;

namespace SELLELIN.Tools.ProgressNamespace
{
    /// <summary>
    /// Progress of one file within a sequence of files, either by bytes (start offset and total
    /// bytes of the sequence) or by index (file index and number of files).
    /// </summary>
    public class SequentialFileProgress : ProgressPercentageArgs
    {
        public FileProgress File { get; private set; }
        public bool HasBytes { get; private set; }
        public long StartBytes { get; private set; }
        public long TotalBytes { get; private set; }
        public int FileIndex { get; private set; }
        public int NumFiles { get; private set; }

        public SequentialFileProgress(FileProgress file, long startBytes, long totalBytes)
        {
            File = file;
            HasBytes = true;
            StartBytes = startBytes;
            TotalBytes = totalBytes;
        }

        public SequentialFileProgress(FileProgress file, int fileIndex, int numFiles)
        {
            File = file;
            HasBytes = false;
            FileIndex = fileIndex;
            NumFiles = numFiles;
        }

        public override double CompletionPercent
        {
            get
            {
                if (HasBytes)
                    return TotalBytes > 0 ? MathUtility.RoundToInt(((StartBytes + File.BytesSent) * 100d) / TotalBytes) : Double.NaN;

                // A file without a known size counts as not begun.
                double filePercent = File.HasFileSize ? File.CompletionPercent : 0;
                return NumFiles > 0 ? (FileIndex * 100d + filePercent) / NumFiles : Double.NaN;
            }
        }
    }
}
