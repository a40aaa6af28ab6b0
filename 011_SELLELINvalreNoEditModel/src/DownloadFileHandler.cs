using System;
using System.IO;
using System.Xml;

using SELLELIN.valreNo.EditModel.Comm;
using System.Windows.Threading;

namespace SELLELIN.valreNo.EditModel
{
   //
   // Helper class for downloading a file from the App Module.  The file can be large.  The downloading is broken into chunks.
   // The Download function blocks until all chunks are downloaded and written into a MemoryStream.  An alternative is to 
   // call DownloadFileAsync.  This downloads a chunk and then posts a message in the thread message loop that tells it to download
   // another chunk.  When all chunks are read, the result is returned by calling a callback function. 
   //
   public class DownloadFileHandler
   {
      /// <summary>
      /// Chunk size is 102400 bytes. A response shorter than this marks the last chunk, so a file
      /// of exactly 204800 bytes needs a third request that returns zero bytes.
      /// </summary>
      public const int ChunkSize = 100*1024;
      public delegate void DownloadCallback(Stream stream, Object contextObj);
      public delegate void DownloadXmlCallback(XmlDocument doc, object contextObj);
      public delegate void AbortCallback();

      public int Retries { get; set; }
      public TimeSpan RetryDelay { get; set; }
       
      private bool _mDownloading;
      private bool _mAbort;
      private ICommClient _mCom;

      private Dispatcher _mDispatcher;
      private DownloadXmlCallback _mXMLCallback;
      private DownloadCallback _mCallback;
      private AbortCallback _mAbortCallback;
      private int _mPosition;
      private Stream _mStream;
      private FileDetails _mFile;
      private object _mContext;
      private int _mCurRetries;
      private DispatcherTimer _mTimer;
      private bool _mGetXml;
      private long _mFileSize;
      private long _mFileBytesSent;

      // for progress bar
      public event EventHandler<UpdateProgressEventArgs> FileDownloadProgress;

      public DownloadFileHandler(ICommClient com)
      {
         Retries = 0;
         RetryDelay = TimeSpan.FromSeconds(1.0);
         _mCom = com;
         DownloadingLog = false;
      }

      public DownloadFileHandler(ICommClient com, bool downloadLog)
      {
         Retries = 0;
         RetryDelay = TimeSpan.FromSeconds(1.0);
         _mCom = com;
         DownloadingLog = downloadLog;
      }

      public bool IsDownloading { get { return _mDownloading; } }

      public bool DownloadingLog { get; set; }

      //
      // Download an XML file.   Blocks until entire file is downloaded.
      //
      public XmlDocument DownloadXmlFile(FileDetails file)
      {
         MemoryStream stream = DownloadFile(file);
         // An empty stream yields null instead of an XmlDocument, because loading zero bytes would
         // throw. This covers a failed download too, since a failed first chunk writes nothing.
         if (stream.Length == 0)
            return null;

         XmlDocument doc = new XmlDocument();
         doc.Load(stream);
         return doc;
      }

      //
      // Download a file.   Blocks until entire file is downloaded.
      //
      public MemoryStream DownloadFile(FileDetails file)
      {
         MemoryStream stream = new MemoryStream();
         DownloadFile(file, stream);
         stream.Seek(0, SeekOrigin.Begin);
         return stream;
      }

      /// <summary>
      /// Writes chunks into the caller's stream and leaves the stream positioned at its end. On
      /// failure or abort the stream may hold a partial file, and nothing signals the error.
      /// </summary>
      public void DownloadFile(FileDetails file, Stream stream)
      {
         int position = 0;

         CommandResponse resp = DownloadChunk(file, 0);

         DownloadFileResponse dResp = resp as DownloadFileResponse;

         // Only a full-size chunk continues the loop. Any short chunk, including zero bytes, is
         // treated as the end of the file.
         while(resp.Status == CommandResponse.CommandStatus.DownloadedData && dResp != null && dResp.Size >= ChunkSize)
         {
            // check if the user aborted the downloading
            if (_mAbort == true)
            {
               // Clears the flag and the busy state before the callback, so the handler can be
               // reused, even from inside the callback.
               _mAbort = false;
               _mDownloading = false;
               // yes - if there is a callback for abort, call it
               if (_mAbortCallback != null)
                  _mAbortCallback();
               
               // exit out of function
               return;
            }
           
            // write the chunk data into the stream 
            stream.Write(dResp.Data, 0, dResp.Size);

            // request the next chunk of the file
            position += dResp.Size;
            resp = DownloadChunk(file, position);

            dResp = resp as DownloadFileResponse;
         }

         // A failed chunk after earlier successes returns silently, leaving the chunks already
         // written in the stream.
         if (resp.Status != CommandResponse.CommandStatus.DownloadedData)
            // if download failed, exit out of function
            return;

         // write the last chunk into the file (this chunk could be less than size of chunk)
         if(dResp != null)
            stream.Write(dResp.Data, 0, dResp.Size);
      }



      private DownloadFileCommand CreateDownloadCommand(FileDetails file, int offset)
      {
         // A FileSize of 0 or less means the size is unknown, so full chunks are always requested.
         // Example: FileSize 250000 at offset 204800 requests 45200 bytes.
         if(file.FileSize > 0)
         {
            // Sometimes desired file size is not accurate (Logs prediction isn't always right)
            if (file.FileSize - offset < ChunkSize)
               return new DownloadFileCommand(file.FileName, offset, (int)(file.FileSize-offset), DownloadingLog);
         }
         return new DownloadFileCommand(file.FileName, offset, ChunkSize, DownloadingLog);
      }


      private CommandResponse DownloadChunk(FileDetails file, int offset)
      {  
         // Each chunk gets its own retry budget. Only FileOpenFailed is retried, and the thread
         // blocks for RetryDelay between attempts.
         _mCurRetries = Retries;

         // create a command to download one chunk
         DownloadFileCommand dCmd = CreateDownloadCommand(file, offset);

         // send it
         CommandResponse resp = _mCom.SendCommand(dCmd);
         while (resp.Status == CommandResponse.CommandStatus.FileOpenFailed && _mCurRetries > 0)
         {
            _mCurRetries--;
            System.Threading.Thread.Sleep(RetryDelay);
            resp = _mCom.SendCommand(dCmd);
         } 
         
         return resp;
      }


      // Download files asynchronously.  Discontinuous, will continue after each message to UI thread.
      //
      public void DownloadFileAsync(FileDetails file, DownloadCallback callback, Dispatcher dispatcher, Object contextObj)
      {
         DownloadFileAsync(file, callback, dispatcher, contextObj, new MemoryStream());
      }

      public void DownloadFileAsync(FileDetails file, DownloadCallback callback, Dispatcher dispatcher, Object contextObj, Stream stream)
      {
         // A second request while busy is refused at once through a null result; it does not wait
         // or queue.
         if (_mDownloading == true)
         {
            callback(null, contextObj);
            return;
         }

         _mDownloading = true;
         _mDispatcher = dispatcher;
         // A new timer is created on every start. Tick is unhooked only on the success path and
         // the timer-abort path, so earlier timers may stay subscribed after a failure.
         _mTimer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
         _mTimer.Interval = RetryDelay;
         _mFile = file;
         _mCallback = callback;
         _mContext = contextObj;
         _mStream = stream;
         _mPosition = 0;
         _mGetXml = false;

         _mCurRetries = Retries;
         _mTimer.Tick += m_timer_Tick;

         _mFileSize = file.FileSize;
         _mFileBytesSent = 0;
         // create the command to download one chunk
         DownloadFileCommand dCmd = CreateDownloadCommand(file, 0);

         // Every continuation is dispatched on the given dispatcher. All state here is then
         // touched from that one thread, which is why the fields have no locking.
         _mCom.SendCommandAsync(dCmd, contextObj, ContinueDownload, _mDispatcher);
      }

      //
      // Download XML files asynchronously.  Discontinuous, will continue after each message to UI thread.
      //
      public void DownloadXmlFileAsync(FileDetails file, DownloadXmlCallback callback, Dispatcher dispatcher, Object contextObj)
      {
         if (_mDownloading == true)
         {
            callback(null, contextObj);
            return;
         }

         _mDownloading = true;
         _mDispatcher = dispatcher;
         _mTimer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
         _mTimer.Interval = RetryDelay;
         _mFile = file;
         _mXMLCallback = callback;
         _mContext = contextObj;
         _mStream = new MemoryStream();
         _mPosition = 0;
         _mGetXml = true;

         _mCurRetries = Retries;
         _mTimer.Tick += m_timer_Tick;
         _mFileSize = file.FileSize;
         _mFileBytesSent = 0;
         // create a command to download one chunk
         DownloadFileCommand dCmd = CreateDownloadCommand(file, 0);

         _mCom.SendCommandAsync(dCmd, contextObj, ContinueDownload, _mDispatcher);
      }

      public void ContinueDownload(CommandResponse resp, Object contextObj)
      {
         // Progress is estimated by adding ChunkSize per response and capping at FileSize, so
         // retries and failures advance it too. Example: a 250000-byte file reports 40.96, 81.92,
         // then 100.
         if(FileDownloadProgress!=null && _mFileSize > 0)
         {
            _mFileBytesSent += ChunkSize;
            if (_mFileBytesSent > _mFileSize)
               _mFileBytesSent = _mFileSize;
            double percent = ((double)_mFileBytesSent)*100/((double)_mFileSize);
            FileDownloadProgress(this, new UpdateProgressEventArgs(percent));
         }
         // check if the user aborted the downloading
         if (_mAbort == true)
         {
            _mAbort = false;
            _mDownloading = false;
            // yes - if there is a callback for abort, call it
            if (_mAbortCallback != null)
               _mAbortCallback();

            // exit out of function
            return;
         }
    
         DownloadFileResponse dResp = resp as DownloadFileResponse;

         // A retry does not resend here. The timer waits RetryDelay and m_timer_Tick resends at
         // the same offset.
         if (resp.Status == CommandResponse.CommandStatus.FileOpenFailed && _mCurRetries > 0)
         {
            _mCurRetries--;

            _mTimer.Start();
            return;
         }
         
         // The failure path leaves Tick hooked and the timer instance in place.
         if (dResp == null || resp.Status != CommandResponse.CommandStatus.DownloadedData)
         {
            _mDownloading = false;
            // if download failed, call the callback
            if(!_mGetXml && _mCallback != null)
               _mCallback(null, contextObj);
            else if(_mGetXml && _mXMLCallback != null)
               _mXMLCallback(null, contextObj);
            return;
         }

         if (dResp.Size >= ChunkSize)
         {
            // The retry budget is restored after each good chunk, so Retries limits consecutive
            // failures only, not the total.
            _mCurRetries = Retries;

            // write the chunk data into the stream 
            _mStream.Write(dResp.Data, 0, dResp.Size);

            // request the next chunk of the file
            _mPosition += dResp.Size;

            DownloadFileCommand dCmd = CreateDownloadCommand(_mFile, _mPosition);

            _mCom.SendCommandAsync(dCmd, contextObj, ContinueDownload, _mDispatcher);
         }
         else
         {
            // The timer is unhooked before the callbacks run, so a new download started from a
            // callback can hook its own timer.
            _mTimer.Tick -= m_timer_Tick;
            // write the last chunk into the file (this chunk could be less than size of chunk)
            _mStream.Write(dResp.Data, 0, dResp.Size);
            _mStream.Seek(0, SeekOrigin.Begin);
            _mDownloading = false;
            // call callback
            if (_mGetXml == true)
            {
               XmlDocument xmlDoc = new XmlDocument();
               // A malformed XML file yields a null document, as a failed download does.
               try
               {
                  xmlDoc.Load(_mStream);
               }
               catch (XmlException)
               {
                  xmlDoc = null;
               }
               _mXMLCallback(xmlDoc, contextObj);
            }
            else
            {
               _mCallback(_mStream, contextObj);
            }
         }
      }

      void m_timer_Tick(object sender, EventArgs e)
      {
         // One-shot: the timer stops itself so that each FileOpenFailed causes exactly one resend.
         _mTimer.Stop();
         // check if the user aborted the downloading
         if (_mAbort == true)
         {
            _mAbort = false;
            _mDownloading = false;
            _mTimer.Tick -= m_timer_Tick;

            // yes - if there is a callback for abort, call it
            if (_mAbortCallback != null)
               _mAbortCallback();

            // exit out of function
            return;
         }
     
         DownloadFileCommand dCmd = CreateDownloadCommand(_mFile, _mPosition);

         _mCom.SendCommandAsync(dCmd, _mContext, ContinueDownload, _mDispatcher);
      }

      /// <summary>
      /// Aborts the downloading from Rack App Module
      /// </summary>
      public void Abort()
      {
         Abort(null);
      }

      /// <summary>
      /// Aborts the downloading from Rack App Module
      /// </summary>
      /// <param name="callback">On an actual abort, this callback method is called upon abort. Specify null if callback is not necessary</param>
      public void Abort(AbortCallback callback)
      {
         // only abort if downloading
         if(_mDownloading)
         {
            // set the abort callback
            _mAbortCallback = callback;
            // set the abort flag
            _mAbort = true;
         }
      }
   }
}
