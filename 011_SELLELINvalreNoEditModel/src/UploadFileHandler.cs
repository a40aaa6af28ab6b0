/*
 * Uploads a local file to a remote end through an ICommClient in chunks of ChunkSize bytes, each
 * sent as an UploadFileCommand with the file name (text after the last backslash), an optional
 * target directory and the chunk's byte offset. UploadFile sends the chunks one after another in a
 * blocking loop. UploadFileAsync sends the first chunk and passes ContinueUpload as the completion
 * callback, which reads and sends each next chunk until a short read or a failed response. Both
 * paths share _buffer, _reader, _position and _size, and the async path refuses to start while
 * _uploading is set. Abort only sets a flag, which is checked before the next chunk is read.
 */
namespace SELLELIN.valreNo.EditModel
{
	using System;
	using System.Windows;
	using SELLELIN.valreNo.EditModel.Comm;
	using System.IO;
	using System.Windows.Threading;

	/// <summary>
	/// Simple wrapper the handles the logic for chunking a file
	/// and sending over the network.
	/// </summary>
	public class UploadFileHandler
	{
		/// <summary>
		/// 100 * 1024 = 102400 bytes per chunk; a read that returns fewer bytes than this ends the
		/// upload.
		/// </summary>
		public const int ChunkSize = 100 * 1024;

		bool _uploading, _abort;

		ICommClient _com;
		Dispatcher _dispatcher;
		/// <summary>
		/// One buffer is reused for every chunk, so each read overwrites the previous chunk's
		/// bytes.
		/// </summary>
		byte[] _buffer = new byte[ChunkSize];
		UploadCallback _callback;
		AbortCallback _abortCallback;
		/// <summary>
		/// Byte offset of the next chunk in the file; it grows by _size after each chunk is built.
		/// </summary>
		int _position;
		BinaryReader _reader;
		string _filename;
		string _directory;

		Int32 _size;

		public event EventHandler<UpdateProgressEventArgs> FileUploadProgress;

		Int64 _fileSize;
		Int64 _fileBytesSent;

		public UploadFileHandler(ICommClient com)
		{
			_com = com;
			_directory = null;
		}

		public UploadFileHandler(ICommClient com, string directory)
		{
			_com = com;
			_directory = directory;
		}

		public bool IsUploading => _uploading;

		public void UploadFile(string filepath)
        {
			int n = filepath.LastIndexOf('\\');
			if (n != -1)
			{
				_filename = filepath.Substring(n + 1);
			}
			else
			{
				_filename = filepath;
			}
			_position = 0;
			var fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);
			_reader = new BinaryReader(fs);
			CommandResponse rsp;

			// For a 250000-byte file the reads give 102400, 102400 and 45200 bytes, and the loop
			// stops after the third send because 45200 < ChunkSize.
			do
			{
				if (_abort)
				{
					_abort = false;
					_uploading = false;
					if (_abortCallback != null)
					{
						_abortCallback.Invoke();
					}
					return;
				}

				_size = _reader.Read(_buffer, 0, ChunkSize);

				UploadFileCommand cmd;
				if (String.IsNullOrEmpty(_directory))
				{
					cmd = new UploadFileCommand(_filename, _position, _buffer, _size);
				}
				else
				{
					cmd = new UploadFileCommand(_filename, _directory, _position, _buffer, _size);
				}
				rsp = _com.SendCommand(cmd);

				_position += _size;
			} while (rsp.Status == CommandResponse.CommandStatus.Success && _size >= ChunkSize);

			_reader.Close();
		}

		/// <summary>
		/// If an upload is already running, the callback is invoked at once and nothing is sent.
		/// </summary>
		public void UploadFileAsync(string filepath, UploadCallback callback, Dispatcher dispatcher, Object contextObj)
		{
			if (_uploading)
			{
				callback.Invoke(contextObj);
				return;
			}

			_dispatcher = dispatcher;

			_callback = callback;
			int n = filepath.LastIndexOf('\\');
			if (n != -1)
			{
				_filename = filepath.Substring(n + 1);
			}
			else
			{
				_filename = filepath;
			}
			_position = 0;
			var fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);
			// Set only once the file is open, so a missing or locked file leaves the handler free.
			_uploading = true;
			_fileSize = fs.Length;
			_fileBytesSent = 0;
			_reader = new BinaryReader(fs);

			_size = _reader.Read(_buffer, 0, ChunkSize);

			UploadFileCommand cmd;
			if (String.IsNullOrEmpty(_directory))
			{
				cmd = new UploadFileCommand(_filename, _position, _buffer, _size);
			}
			else
			{
				cmd = new UploadFileCommand(_filename, _directory, _position, _buffer, _size);
			}
			_position += _size;

			_com.SendCommandAsync(cmd, contextObj, new CommCallback(ContinueUpload), dispatcher);
		}

		/// <summary>
		/// Runs once per acknowledged chunk; _size still holds the byte count of the chunk that was
		/// just answered.
		/// </summary>
		public void ContinueUpload(CommandResponse resp, Object contextObj)
		{
			if (FileUploadProgress != null)
			{
				_fileBytesSent += _size;
				// Clamps the total so the percentage never exceeds 100; after the first 102400
				// bytes of a 250000-byte file it reports 40.96.
				if (_fileBytesSent > _fileSize)
				{
					_fileBytesSent = _fileSize;
				}
				var value = ((double)_fileBytesSent * 100.0) / _fileSize;
				FileUploadProgress(this, new UpdateProgressEventArgs(value));
			}

			if (_abort)
			{
				_abort = false;
				_uploading = false;
				if (_abortCallback != null)
				{
					_abortCallback.Invoke();
				}
				_reader.Close();
				return;
			}

			// A null or failed response ends the upload without sending any further chunks.
			if (resp == null || resp.Status != CommandResponse.CommandStatus.Success)
			{
				if (_callback != null)
				{
					_callback.Invoke(contextObj);
				}
				_uploading = false;
				_reader.Close();
				return;
			}

			// A full chunk means more data may follow; for a file whose size is an exact multiple
			// of ChunkSize, this sends one last chunk of 0 bytes.
			if (_size == ChunkSize)
			{
				_size = _reader.Read(_buffer, 0, ChunkSize);

				UploadFileCommand cmd;
				if (String.IsNullOrEmpty(_directory))
				{
					cmd = new UploadFileCommand(_filename, _position, _buffer, _size);
				}
				else
				{
					cmd = new UploadFileCommand(_filename, _directory, _position, _buffer, _size);
				}
				_position += _size;

				_com.SendCommandAsync(cmd, contextObj, new CommCallback(ContinueUpload), _dispatcher);
			}
			else
			{
				_callback.Invoke(contextObj);
				_uploading = false;
				_reader.Close();
			}
		}

		public delegate void AbortCallback();

		public delegate void UploadCallback(object contextObj);

		public void Abort()
		{
			Abort(null);
		}

		/// <summary>
		/// Only records the request while an upload is running; otherwise the callback is never
		/// invoked.
		/// </summary>
		public void Abort(AbortCallback callback)
		{
			if (_uploading)
			{
				_abortCallback = callback;
				_abort = true;
			}
		}
	}

	public class UpdateProgressEventArgs : EventArgs
	{
		public double ProgressValue;

		public UpdateProgressEventArgs(double value)
		{
			ProgressValue = value;
		}
	}
}
