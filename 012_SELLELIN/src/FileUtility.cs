using System;
using log4net;
using Microsoft.Win32.SafeHandles;

namespace SELLELIN
{
    /// <summary>
    /// Utility methods for working with files.
    /// </summary>
    public sealed class FileUtility
    {
		/// <summary>
		/// Both chunk sizes are 1 MiB, that is 1,048,576 bytes.
		/// </summary>
		public const int DOWNLOAD_CHUNK_SIZE = (1024 * 1024);
	    public const int UPLOAD_CHUNK_SIZE = (1024 * 1024);

        /// <summary>
        /// Flushes the system buffers for the file and causes any buffered data
        /// to be written to the file.  This function is used to flush updated
        /// metadata to the disk.
        /// </summary>
        /// <remarks>WARNING: This function may cause processing delays.</remarks>
        /// <param name="filename">Filename to flush.</param>
        public static void FlushMetadata(string filename)
        {
            try
            {
                UnmanagedFileLoader unmanagedFile = new UnmanagedFileLoader(filename);
                if (null == unmanagedFile)
                {
                    systemLog.Error("Failed UnmanagedFileLoader allocation.");
                    return;
                }

                // OpenExisting and FlushBuffers report success by returning 0.
                if (0 != unmanagedFile.OpenExisting())
                {
                    systemLog.Error("Failed to open file to flush metadata to disk.");
                    return;
                }

                if (0 != unmanagedFile.FlushBuffers())
                {
                    systemLog.Error("Failed to flush metadata to disk.");
                    return;
                }

                unmanagedFile.Handle.Close();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so callers never see whether the flush
                // happened.
                systemLog.Fatal("FlushMetadata exception.\n", ex);
            }
        }

        private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");
    }
}
