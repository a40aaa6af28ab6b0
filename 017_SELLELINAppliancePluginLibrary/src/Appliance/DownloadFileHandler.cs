using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SELLELIN.AppliancePluginLibrary.Exceptions;
using SELLELIN.Tools;
using SELLELIN.Tools.ProgressNamespace;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    /// <summary>
    /// Downloads a file from the appliance in chunks of DownloadFileCommands over the appliance's
    /// comm (the IComm form of the EditModel's DownloadFileHandler). A chunk shorter than ChunkSize
    /// ends the file.
    /// </summary>
    public class DownloadFileHandler
    {
        public const int ChunkSize = 100 * 1024;

        private readonly IComm m_comm;
        private readonly DownloadType m_type;

        public DownloadFileHandler(IComm comm, DownloadType type)
        {
            m_comm = comm;
            m_type = type;
            Retries = 0;
            RetryDelay = TimeSpan.FromSeconds(1.0);
        }

        /// <summary>
        /// Times a chunk is asked again when the appliance could not open the file.
        /// </summary>
        public int Retries { get; set; }

        public TimeSpan RetryDelay { get; set; }

        /// <summary>
        /// Factory the asynchronous download runs on (Task.Factory when not set).
        /// </summary>
        public TaskFactory Factory { get; set; }

        /// <summary>
        /// The file is a Raven log (listed and downloaded by log type).
        /// </summary>
        public bool RavenLogFile { get; set; }

        /// <summary>
        /// Download a file into memory. Blocks until the entire file is downloaded.
        /// </summary>
        /// <exception cref="DownloadFailedException">The appliance refused a chunk</exception>
        public Stream DownloadFile(FileDetails file, CancellationToken cancellation, IProgress<FileProgress> progress = null)
        {
            MemoryStream stream = new MemoryStream();
            DownloadFile(file, stream, cancellation, progress);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// Download a file into the caller's stream, leaving the stream at its end.
        /// </summary>
        public void DownloadFile(FileDetails file, Stream stream, CancellationToken cancellation, IProgress<FileProgress> progress)
        {
            int position = 0;
            DownloadFileResponse dResp;
            do
            {
                cancellation.ThrowIfCancellationRequested();

                dResp = DownloadChunk(file, position, cancellation);
                stream.Write(dResp.Data, 0, dResp.Size);
                position += dResp.Size;

                if (progress != null)
                {
                    progress.Report(new FileProgress(file.FileSize, position));
                }
            }
            while (dResp.Size >= ChunkSize);
        }

        /// <summary>
        /// Download an XML file. Blocks until the entire file is downloaded; an empty file gives null.
        /// </summary>
        public IXmlDocument DownloadXmlFile(FileDetails file, CancellationToken cancellation, IProgress<FileProgress> progress = null)
        {
            Stream stream = DownloadFile(file, cancellation, progress);
            if (stream.Length == 0)
            {
                return null;
            }

            XmlDocumentImpl doc = new XmlDocumentImpl();
            doc.Load(stream);
            return doc;
        }

        /// <summary>
        /// Download a file into memory on the Factory.
        /// </summary>
        public Task<Stream> DownloadFileAsync(FileDetails file, CancellationToken cancellation, IProgress<FileProgress> progress = null)
        {
            TaskFactory factory = Factory ?? Task.Factory;
            return factory.StartNew(() => DownloadFile(file, cancellation, progress), cancellation);
        }

        private DownloadFileCommand CreateDownloadCommand(FileDetails file, int offset)
        {
            bool isLog = m_type == DownloadType.LogFile;
            bool isAppMgr = m_type == DownloadType.AppMgrFile;
            // A FileSize of 0 or less means the size is unknown, so full chunks are always requested.
            if (file.FileSize > 0 && file.FileSize - offset < ChunkSize)
            {
                return new DownloadFileCommand(file.FileName, offset, (int)(file.FileSize - offset), isLog, isAppMgr, RavenLogFile);
            }
            return new DownloadFileCommand(file.FileName, offset, ChunkSize, isLog, isAppMgr, RavenLogFile);
        }

        private DownloadFileResponse DownloadChunk(FileDetails file, int offset, CancellationToken cancellation)
        {
            int retries = Retries;
            DownloadFileCommand cmd = CreateDownloadCommand(file, offset);
            CommandResponse resp = m_comm.SendCommandAndWait(cmd, cancellation);
            while (resp != null && resp.Status == CommandResponse.CommandStatus.FileOpenFailed && retries > 0)
            {
                retries--;
                if (cancellation.WaitHandle.WaitOne(RetryDelay))
                {
                    cancellation.ThrowIfCancellationRequested();
                }
                cmd = CreateDownloadCommand(file, offset);
                resp = m_comm.SendCommandAndWait(cmd, cancellation);
            }

            DownloadFileResponse dResp = resp as DownloadFileResponse;
            if (dResp == null || resp.Status != CommandResponse.CommandStatus.DownloadedData)
            {
                throw new DownloadFailedException(string.Format("Download of {0} failed{1}", file.FileName,
                    resp == null ? "" : ": " + resp.Status));
            }
            return dResp;
        }
    }
}
