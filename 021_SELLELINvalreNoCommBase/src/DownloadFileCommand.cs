using System;
using System.Globalization;
using System.IO;
using System.Security;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase {
	/// <summary>
	/// Downloads the specified file from the appliance.
	/// Returns DownloadFileResponse object.
	/// </summary>
	public class DownloadFileCommand : Command {
		private string filename;

		private int offset;
		private int size;
		protected byte[] data;

		public bool IsLogFile;
		public bool IsAppMgrFile;

		/// <summary>
		/// The type selects the URL, the HTTP method and whether the response is binary.
		/// </summary>
		public enum ERavenLogFileType {
			Normal = 0,
			SystemLog = 1,
			AuditLog = 2
		}

		public ERavenLogFileType m_ravenLogFileType;

		public string Filename {
			get { return filename; }
		}

		public int Offset {
			get { return offset; }
		}

		public int Size {
			get { return size; }
		}

		/// <summary>
		/// Get the URL for the command based on the raven log file type.
		/// </summary>
		public override string URL {
			get {
				// Log file types put the file name in the URL path; Normal uses a fixed endpoint.
				switch (m_ravenLogFileType) {
				case ERavenLogFileType.SystemLog:
					return "/runtime/core/logs/" + Filename;
				case ERavenLogFileType.AuditLog:
					return "/runtime/core/audit/files/" + Filename;
				default:
					return "/runtime/appliance/downloadfile";
				}
			}
		}

		/// <summary>
		/// Get the HTTP Method for the raven log file type.
		/// </summary>
		public override int HTTPMethod {
			get {
				// Kept in step with URL and IsHTTPDataBinary: both log types use GET with a binary
				// response.
				switch (m_ravenLogFileType) {
				case ERavenLogFileType.SystemLog:
					return (int)HTTPCommandMethod.Get;
				case ERavenLogFileType.AuditLog:
					return (int)HTTPCommandMethod.Get;
				default:
					return (int)HTTPCommandMethod.PostXml;
				}
			}
		}

		/// <summary>
		/// Gets whether the HTTP data is binary for the raven log file type.
		/// </summary>
		public override bool IsHTTPDataBinary {
			get {
				switch (m_ravenLogFileType) {
				case ERavenLogFileType.SystemLog:
					return true;
				case ERavenLogFileType.AuditLog:
					return true;
				default:
					return false;
				}
			}
		}

		public byte[] Data {
			get {
				return data;
			}
		}


		public override CommandResponse ConvertBinaryResponse(byte[] data, CommandFactorySet commandFactories) {
			// The parameter hides the data field, so the response is built from the received bytes
			// and the field is not set.
			return new DownloadFileResponse(CmdId, data, data.Length);
		}

		/// <summary>
		/// Constructor to handle appliance
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		/// <param name="isLogFile"></param>
		/// <param name="isAppMgrFile"></param>
		public DownloadFileCommand(string filename, int offset, int size, bool isLogFile, bool isAppMgrFile)
			: this(filename, offset, size, isLogFile, isAppMgrFile, false) {
		}


		/// <summary>
		/// Constructor to handle the Raven case.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		/// <param name="isLogFile"></param>
		/// <param name="isAppMgrFile"></param>
		/// <param name="ravenLogFile"></param>
		public DownloadFileCommand(string filename, int offset, int size, bool isLogFile, bool isAppMgrFile, bool ravenLogFile) {
			this.filename = filename;
			this.offset = offset;
			this.size = size;
			this.IsLogFile = isLogFile;
			this.IsAppMgrFile = isAppMgrFile;

			if (ravenLogFile) {
				// A case-sensitive "Audit" anywhere in the name selects the audit log; any other
				// name under this flag is the system log. A null filename throws here.
				if (filename.Contains("Audit")) {
					m_ravenLogFileType = ERavenLogFileType.AuditLog;
				} else {
					m_ravenLogFileType = ERavenLogFileType.SystemLog;
				}
			} else {
				m_ravenLogFileType = ERavenLogFileType.Normal;
			}
		}

		/// <summary>
		/// The log file type is neither read here nor written by Export, so it stays Normal after
		/// an XML round trip.
		/// </summary>
		public DownloadFileCommand(IXmlElement elem)
			: base(elem) {
			filename = elem.GetAttribute("Filename");
			if (filename.Length == 0)
				throw new ConfigException("Filename is required");
			offset = Int32.Parse(elem.GetAttribute("Offset"), CultureInfo.InvariantCulture);
			size = Int32.Parse(elem.GetAttribute("Size"), CultureInfo.InvariantCulture);

			// Boolean.Parse accepts the "True" or "False" that Export writes and throws on
			// anything else, including a missing value.
			IsLogFile = Boolean.Parse(elem.GetAttribute("IsLogFile"));
			IsAppMgrFile = Boolean.Parse(elem.GetAttribute("IsAppMgrFile"));
		}

		public override IXmlElement Export(IXmlDocument doc) {
			IXmlElement elem = base.Export(doc);

			elem.SetAttribute("Type", "DownloadFileCommand");

			elem.SetAttribute("Filename", filename);
			elem.SetAttribute("Offset", offset.ToString(CultureInfo.InvariantCulture));
			elem.SetAttribute("Size", size.ToString(CultureInfo.InvariantCulture));
			elem.SetAttribute("IsLogFile", IsLogFile.ToString());
			elem.SetAttribute("IsAppMgrFile", IsAppMgrFile.ToString());

			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg) {
			// always allow this command
			return true;
		}

		/// <summary>
		/// This method could be overridden by extensions that want to download log files, but with different file offsets.
		/// </summary>
		/// <returns>File offset.</returns>
		protected virtual int GetOffset() {
			return offset;
		}
	}
}
