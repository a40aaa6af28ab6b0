using System;

namespace SELLELIN.Tools.ProgressNamespace
{
    /// <summary>
    /// Adapts progress for one file into progress for a whole sequence of files; each instance
    /// serves a single file of that sequence.
    /// </summary>
    public class FileProgressCompounder : IProgress<FileProgress>
    {
        private IProgress<SequentialFileProgress> m_reporter;
        private bool m_hasBytes;
        private int m_fileIndex;
        private int m_numFiles;
        private long m_startBytes; //index
        private long m_totalBytes;

        #region ctor
        /// <summary>
        /// Creates an object capable of wrapping file progress into <see cref="SELLELIN.Tools.ProgressNamespace.SequentialFileProgress"/> via the index of the sequence.
        /// </summary>
        public FileProgressCompounder(IProgress<SequentialFileProgress> compoundProgress, int fileIndex, int totalNumFiles)
        {
            // Only the fields for the chosen mode are set; m_hasBytes decides which pair Report
            // passes on, and the others stay zero.
            m_hasBytes = false;
            m_fileIndex = fileIndex;
            m_numFiles = totalNumFiles;
            m_reporter = compoundProgress;
        }

        /// <summary>
        /// Creates an object capable of wrapping file progress into <see cref="SELLELIN.Tools.ProgressNamespace.SequentialFileProgress"/> via the number of bytes sent previously. This conserves type-safety of the original values.
        /// This method assumes that the progress object will "reset" the number of bytes sent, whereas the other method increments the file index.
        /// <para> Check <see cref="SequentialFileProgress.HasBytes"/> when using that SequentialFileProgress. </para>
        /// </summary>
        public FileProgressCompounder(IProgress<SequentialFileProgress> compoundProgress, long startBytes, long totalBytes)
        {
            // Example: for the second file after 1000 bytes of a 5000-byte batch, pass startBytes
            // 1000 and totalBytes 5000, while the file reports BytesSent from zero.
            m_hasBytes = true;
            m_startBytes = startBytes;
            m_totalBytes = totalBytes;
            m_reporter = compoundProgress; 
        }
        #endregion

        public void Report(FileProgress value)
        {
            //If sequence is done via bytes index, then create a SequentialFileProgress that is type-safe and bytes-aware
            if (m_hasBytes)
                m_reporter.Report(new SequentialFileProgress(value, m_startBytes, m_totalBytes));
            //Otherwise sequence had to be done via file index; create SequentialFileProgress without byte index information
            else
                m_reporter.Report(new SequentialFileProgress(value, m_fileIndex, m_numFiles));
        }
    }
}
