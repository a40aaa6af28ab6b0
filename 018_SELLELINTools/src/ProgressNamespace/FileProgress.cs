using System;

namespace SELLELIN.Tools.ProgressNamespace
{
    /// <summary>
    /// Event args for transfer information for files or file streams.
    /// Indicates progress of a file in terms of how many bytes were sent out of total.
    /// </summary>
    public class FileProgress : ProgressPercentageArgs
    {
        public long FileSize { get; private set; }            //Total size of the file to be sent; may not be available
        public bool HasFileSize { get; private set; }
        public long BytesSent { get; private set; }           //Number of bytes that have been sent out so far

        /// <summary>
        /// Example: 512 of 2048 bytes gives 25. With no known size the result is NaN, so callers
        /// should check HasFileSize or double.IsNaN.
        /// </summary>
        public override double CompletionPercent
        {
            get
            {
                if (HasFileSize)
                {
                    // Multiplying by 100d makes the arithmetic floating point, so BytesSent times
                    // 100 cannot overflow.
                    return MathUtility.RoundToInt((BytesSent * 100d) / FileSize);
                }
                else
                {
                    return Double.NaN;
                }
            }
        }

        public FileProgress(long bytesSent)
        {
            HasFileSize = false;
            BytesSent = bytesSent;
        }
        public FileProgress(long fileSize, long bytesSent)
        {
            // A size of zero or below counts as unknown, which also keeps the percentage from
            // dividing by zero.
            HasFileSize = fileSize > 0;
            FileSize = fileSize;
            BytesSent = bytesSent;
        }
    }
}
