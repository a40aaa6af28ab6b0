using System;
using System.IO;
using System.Threading;
using SELLELIN.Tools.ProgressNamespace;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    /// <summary>
    /// Uploads a local file to the appliance in chunks of UploadFileCommands over the appliance's
    /// comm (the IComm form of the EditModel's UploadFileHandler).
    /// </summary>
    public static class UploadFileHandler
    {
        public const int ChunkSize = 100 * 1024;

        /// <summary>
        /// Upload the file at sourcePath under fileName. A lost connection or a cancellation
        /// surfaces as an AggregateException from the send.
        /// </summary>
        /// <returns>True when the appliance accepted every chunk</returns>
        public static bool UploadFile(IComm comm, string sourcePath, string fileName, CancellationToken cancellation, IProgress<FileProgress> progress)
        {
            byte[] buffer = new byte[ChunkSize];
            int position = 0;
            using (FileStream fs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
            {
                long fileSize = fs.Length;
                int size;
                do
                {
                    cancellation.ThrowIfCancellationRequested();

                    size = fs.Read(buffer, 0, ChunkSize);
                    byte[] data = new byte[size];
                    Array.Copy(buffer, data, size);

                    CommandResponse rsp = comm.SendCommand(new UploadFileCommand(fileName, position, data, size), cancellation).Result;
                    if (rsp == null || !rsp.WasSuccessful())
                    {
                        return false;
                    }

                    position += size;
                    if (progress != null)
                    {
                        progress.Report(new FileProgress(fileSize, position));
                    }
                }
                while (size >= ChunkSize);
            }
            return true;
        }
    }
}
