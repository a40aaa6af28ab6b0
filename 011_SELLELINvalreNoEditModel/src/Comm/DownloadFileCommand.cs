/*
 * Reads a block of bytes from a file and returns it in a DownloadFileResponse, which carries the
 * bytes as Base64 in XML. The command keeps a file name, a start offset, a byte count and a
 * log-file flag. Execute opens the file, seeks to GetOffset, reads once and maps each kind of
 * error to its own response status. Subclasses can replace GetOffset to choose where reading
 * starts.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System.IO;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class DownloadFileCommand : Command {
		private string filename;
		private int offset;
		private int size;
        public bool IsLogFile;

		public string Filename {
			get {
                return filename;
			}
		}

		public int Offset {
			get {
				return offset;
			}
		}

		public int Size {
			get {
				return size;
			}
		}

		public DownloadFileCommand(string filename, int offset, int size, bool isLogFile) {
			this.filename = filename;
			this.offset = offset;
			this.size = size;
			this.IsLogFile = isLogFile;
		}

		public DownloadFileCommand(XmlElement elem) : base(elem) {
			filename = elem.GetAttribute("Filename");
			// An empty or missing Filename stops parsing with a ConfigException. Offset, Size and
			// IsLogFile must also be present and parseable, or the Parse calls throw.
			if (filename.Length == 0) {
				throw new ConfigException("Filename is required");
			}
			offset = Int32.Parse(elem.GetAttribute("Offset"), CultureInfo.InvariantCulture);
			size = Int32.Parse(elem.GetAttribute("Size"), CultureInfo.InvariantCulture);
            // Boolean.Parse reads the True or False text that Export writes.
            IsLogFile = Boolean.Parse(elem.GetAttribute("IsLogFile"));
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "DownloadFileCommand");
			elem.SetAttribute("Filename", filename);
			elem.SetAttribute("Offset", offset.ToString(CultureInfo.InvariantCulture.NumberFormat));
			elem.SetAttribute("Size", size.ToString(CultureInfo.InvariantCulture.NumberFormat));
			elem.SetAttribute("IsLogFile", IsLogFile.ToString());
			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
			return true;
		}

		public override CommandResponse Execute(string username, Config config) {
			// The buffer is always Size bytes long, even when the file holds fewer.
			byte[] data = new byte[size];
			FileStream file = null;

			try {
				// FileShare.ReadWrite lets the file be opened while another process has it open
				// for writing.
				file = new FileStream(Util.MakePath(filename), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			} catch (FileNotFoundException) {
				// file doesn't exist, return File Not Found
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.FileNotFound);
			} catch (Exception ex) {
                // Any other open error ends as FileOpenFailed; a missing directory is one such
                // case, because it raises DirectoryNotFoundException rather than
                // FileNotFoundException.
                SystemLog.Debug(string.Format("DownloadFile.Execute: open exception '{0}'", ex));
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.FileOpenFailed);
			}

			try {
				file.Seek(GetOffset(), SeekOrigin.Begin);
				// Seeking past the end is allowed, and Read then returns 0. A single Read may
				// return fewer bytes than requested. That count, held in a local that hides the
				// size field, goes into the response: for Size 4096 with 100 bytes left after the
				// offset, the response holds a 4096-byte buffer with Size 100.
				int size = file.Read(data, 0, this.size);
				return new DownloadFileResponse(CmdId, data, size);
			} catch (Exception ex) {
                SystemLog.Debug(string.Format("DownloadFile.Execute: seek/read exception '{0}'", ex));
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.FileReadFailed);
			} finally {
				// Runs after the return value is built and closes the file on both the success
				// path and the read-error path.
				file.Close();
			}
		}

		/// <summary>
		/// Virtual so that a subclass can work out the read position; this version returns the
		/// stored offset.
		/// </summary>
		protected virtual int GetOffset() {
			return offset;
		}
	}

	public class DownloadFileResponse : CommandResponse {
		private byte[] data;
		private int size;

		public byte[] Data {
			get {
				return data;
			}
		}

		public int Size {
			get {
				return size;
			}
		}

		/// <summary>
		/// DownloadedData is in WasSuccessful's list, so this response counts as successful.
		/// </summary>
		public DownloadFileResponse(int cmdId, byte[] data, int size) : base(cmdId, CommandStatus.DownloadedData) {
			this.data = data;
			this.size = size;
		}

		public DownloadFileResponse(XmlElement elem) : base(elem) {
			string encData = elem.GetAttribute("Data");
			// Size is taken from the decoded length, since Export encodes only the first Size
			// bytes.
			data = Convert.FromBase64String(encData);
			size = data.Length;
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "DownloadFileResponse");
			// Encodes only the first Size bytes, so the unused tail of the buffer is not sent.
			elem.SetAttribute("Data", Convert.ToBase64String(data, 0, size));
			return elem;
		}
	}
}
