namespace SELLELIN.valreNo.EditModel
{
	using System;
	using System.Runtime.InteropServices;
	using Microsoft.Win32.SafeHandles;
	using System.IO;

	/// <summary>
	/// Wraps access to an unmanaged file given by its filename. An
	/// attempt is made to circumvent the normal windows fileIO routines
	///
	/// Some useful references for lower-level file handling:
	/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa363858(v=vs.85).aspx
	/// </summary>
	public class UnmanagedFileLoader
	{
		/// <summary>
		/// Filenames starting with this prefix are treated as volumes: HandleFilename leaves
		/// _directory unset for them, so the free-space queries cannot be used on a volume.
		/// </summary>
		public const string VolPrefix = "\\\\.\\";
		public const string DataVolume = "\\\\.\\D:";

		string _filename;
		string _directory;

		SafeFileHandle _handle;

		FileStream _fs;

		uint _sectorsPerCluster;
		uint _bytesPerSector;
		uint _numberOfFreeClusters;
		uint _totalNumberOfClusters;

		ulong _freeBytesAvailable;
		ulong _totalNumberOfBytes;
		ulong _totalNumberOfFreeBytes;

		PowerMode _powerMode;

		// Constants

		// CreationDisposition flags
		[Flags]
		public enum ECreationDisposition : uint
		{
			CreateNew = 1,
			CreateAlways = 2,
			OpenExisting = 3,
			OpenAlways = 4,
			TruncateExisting = 5,
		}

		// File Attributes
		[Flags]
		public enum EFileAttributes : uint
		{
			Readonly = 0x00000001,
			Hidden = 0x00000002,
			System = 0x00000004,
			Directory = 0x00000010,
			Archive = 0x00000020,
			Device = 0x00000040,
			Normal = 0x00000080,
			Temporary = 0x00000100,
			SparseFile = 0x00000200,
			ReparsePoint = 0x00000400,
			Compressed = 0x00000800,
			Offline = 0x00001000,
			NotContentIndexed = 0x00002000,
			Encrypted = 0x00004000,
			WriteThrough = 0x80000000,
			Overlapped = 0x40000000,
			NoBuffering = 0x20000000,
			RandomAccess = 0x10000000,
			SequentialScan = 0x08000000,
			DeleteOnClose = 0x04000000,
			BackupSemantics = 0x02000000,
			PosixSemantics = 0x01000000,
			OpenReparsePoint = 0x00200000,
			OpenNoRecall = 0x00100000,
			FirstPipeInstance = 0x00080000
		}

		// Data access
		[Flags]
		public enum EFileAccess : uint
		{
			GenericRead = 0x80000000,
			GenericWrite = 0x40000000,
			GenericExecute = 0x20000000,
			GenericAll = 0x10000000
		}

		// Share access
		[Flags]
		public enum EFileShare : uint
		{
			None = 0x00000000,
			Read = 0x00000001,
			Write = 0x00000002,
			Delete = 0x00000004
		}

		// Load Access
		public enum UFL_Access
		{
			uflReadOnly = 1,
			uflReadWrite = 2,
			uflExclusive = 0x000100
		};


		private SafeFileHandle Handle
		{
			// Reports an invalid handle as null so callers only need a null test. Valid only after
			// one of the open or load methods has assigned _handle.
			get { return (_handle.IsInvalid) ? null : _handle; }
		}

		public bool IsValid => Handle?.IsInvalid == false;

		public FileStream GetFileStream(FileAccess how)
		{
			if (Handle == null)
			{
				return null;
			}

			// The stream wraps the same handle, so reads and writes through it keep the unbuffered
			// and write-through flags chosen in FileAttributes.
			return new FileStream(Handle, how);
		}

		public uint BytesPerSector => _bytesPerSector;
		public ulong TotalNumberOfFreeBytes => _totalNumberOfFreeBytes;

		// PInvoke: Volume Access/Control
		[DllImport("kernel32", SetLastError = true)]
		static extern SafeFileHandle CreateFile([MarshalAs(UnmanagedType.LPStr)] string lpFileName,
		[MarshalAs(UnmanagedType.U4)] uint dwDesiredAccess,
		[MarshalAs(UnmanagedType.U4)] uint dwShareMode,
		[MarshalAs(UnmanagedType.U4)] uint lpSecurityAttributes,
		[MarshalAs(UnmanagedType.U4)] uint dwCreationDisposition,
		[MarshalAs(UnmanagedType.U4)] uint dwFlagsAndAttributes,
		[MarshalAs(UnmanagedType.U4)] uint hTemplateFile);


		// PInvoke: Files
		[DllImport("kernel32", SetLastError = true)]
		private static extern bool DeleteFile([MarshalAs(UnmanagedType.LPStr)] string lpFileName);

		[DllImport("kernel32", SetLastError = true)]
		private static extern bool FlushFileBuffers([MarshalAs(UnmanagedType.U4)] uint hFile);

		[DllImport("kernel32", SetLastError = true)]
		public static extern bool GetDiskFreeSpace([MarshalAs(UnmanagedType.LPStr)] string lpRootPathName,
			[MarshalAs(UnmanagedType.U4)] ref uint lpSectorsPerCluster,
			[MarshalAs(UnmanagedType.U4)] ref uint lpBytesPerSector,
			[MarshalAs(UnmanagedType.U4)] ref uint lpNumberOfFreeClusters,
			[MarshalAs(UnmanagedType.U4)] ref uint lpTotalNumberOfClusters);

		[DllImport("kernel32", SetLastError = true)]
		public static extern bool GetDiskFreeSpaceEx([MarshalAs(UnmanagedType.LPStr)] string lpDirectoryName,
			[MarshalAs(UnmanagedType.U8)] ref ulong lpFreeBytesAvailable,
			[MarshalAs(UnmanagedType.U8)] ref ulong lpTotalNumberOfBytes,
			[MarshalAs(UnmanagedType.U8)] ref ulong lpTotalNumberOfFreeBytes);

		[DllImport("kernel32")]
		static extern uint GetLastError();


		/// <summary>
		/// Prepare access to a file or volume given by its filename
		///
		/// The caller must call Close() to clear resources
		/// </summary>
		/// <param name="filename">filename</param>
		public UnmanagedFileLoader(string filename)
		{
			HandleFilename(filename);
			// NoBackup is the default, so files opened through this constructor are write-through
			// and unbuffered.
			_powerMode = PowerMode.NoBackup;
		}

		public UnmanagedFileLoader(string filename, PowerMode pm)
		{
			HandleFilename(filename);
			_powerMode = pm;
		}

		private void HandleFilename(string filename)
		{
			if (filename.StartsWith(VolPrefix))
			{
				_filename = filename;
			}
			else
			{
				// Non-volume paths are split on the last '/' or '\\', so the path must contain one;
				// otherwise n is -1 and Substring throws. For example, "C:/data/a.bin" gives
				// _directory "C:/data", and "C:\data\a.bin" gives "C:\data".
				int n = filename.LastIndexOfAny(new[] { '/', '\\' });
				_directory = filename.Substring(0, n);
				_filename = filename;
			}
		}

		private uint FileAttributes()
		{
			// 0xa0000000 is WriteThrough (0x80000000) combined with NoBuffering (0x20000000). With
			// NoBuffering, Windows requires transfers that are sector-aligned and a multiple of
			// the sector size; see BytesPerSector.
			if (_powerMode == PowerMode.NoBackup)
			{
				// Write through and no buffering
				return 0xa0000000;
			}
			else
			{
				return 0;
			}
		}

		// Initialize LoadAccess for the specific volume (needs admin rights)
		public int OpenVolume()
		{
			// Sharing read and write lets other handles to the same file or volume stay open
			// alongside this one.
			var lastAccess = FileAttributes();

			_handle = CreateFile(_filename, // File or Volume Name
								 (uint)(EFileAccess.GenericRead | EFileAccess.GenericWrite),
								 (uint)(EFileShare.Read | EFileShare.Write),
								 0,
							     (uint)ECreationDisposition.OpenExisting,
								 lastAccess,
								 0);

			if (_handle.IsInvalid)
			{
				// Returns the last Win32 error as an HRESULT. Every open method returns 0 on
				// success, so callers compare the result with 0.
				int errorCode = Marshal.GetHRForLastWin32Error();
				return errorCode;
			}

			return 0; // Success
		}

		// Initialize LoadAccess for the specific volume (needs admin rights)
		public int OpenExisting()
		{
			var lastAccess = FileAttributes();

			// Same call as OpenVolume: the file must already exist, and nothing is created.
			_handle = CreateFile(_filename, // File or Volume Name
							     (uint)(EFileAccess.GenericRead | EFileAccess.GenericWrite),
							     (uint)(EFileShare.Read | EFileShare.Write),
							     0,
							     (uint)ECreationDisposition.OpenExisting,
							     lastAccess,
							     0);

			if (_handle.IsInvalid)
			{
				int errorCode = Marshal.GetHRForLastWin32Error();
				return errorCode;
			}

			return 0; // Success
		}

		public int FlushBuffers()
		{
			if (!FlushFileBuffers((uint)(int)_handle.DangerousGetHandle()))
			{
				int errorCode = Marshal.GetHRForLastWin32Error();
				return errorCode;
			}

			return 0;
		}

		// Initialize LoadAccess from a existing file
		public int LoadExisting(UFL_Access how = UFL_Access.uflReadWrite)
		{
			var lastAccess = FileAttributes();
			var access = ((how & UFL_Access.uflReadOnly) != 0 && (how & UFL_Access.uflReadWrite) == 0)
				? (uint)EFileAccess.GenericRead
				: (uint)(EFileAccess.GenericRead | EFileAccess.GenericWrite);
			var share = ((how & UFL_Access.uflExclusive) != 0)
				? (uint)EFileShare.None
				: (uint)(EFileShare.Read | EFileShare.Write);

			_handle = CreateFile(_filename, // File or Volume Name
								 access,
								 share,
								 0,
								 (uint)ECreationDisposition.OpenExisting,
								 lastAccess,
								 0);

			if (_handle.IsInvalid)
			{
				int errorCode = Marshal.GetHRForLastWin32Error();
				return errorCode;
			}

			return 0; // Success
		}

		// Initialize LoadAccess by creating a new file
		public int LoadCreated()
		{
			var lastAccess = FileAttributes();

			// CreateNew fails if the file already exists, so an existing file is never
			// overwritten.
			_handle = CreateFile(_filename, // File or Volume Name
								 (uint)(EFileAccess.GenericRead | EFileAccess.GenericWrite),
								 (uint)(EFileShare.Read | EFileShare.Write),
								 0,
								 (uint)ECreationDisposition.CreateNew,
								 lastAccess,
								 0);

			if (_handle.IsInvalid)
			{
				int errorCode = Marshal.GetHRForLastWin32Error();
				return errorCode;
			}

			return 0; // Success
		}

		public int Delete()
		{
			if (!(DeleteFile(_filename)))
			{
				int errorCode = Marshal.GetHRForLastWin32Error();
				return errorCode;
			}

			return 0;
		}

		public int GetDiskFreeSpaceInfo()
		{
			// Passes the first two characters plus '/' as the root. For example, "C:/data" and "C:"
			// become "C:/". Requires a non-volume filename so that _directory is set.
			if (!GetDiskFreeSpace(_directory.Substring(0,2) + "/", ref _sectorsPerCluster, ref _bytesPerSector, 
				ref _numberOfFreeClusters, ref _totalNumberOfClusters))
			{
				int errorCode = Marshal.GetHRForLastWin32Error();
				return errorCode;
			}

			return 0;
		}

		public int GetDiskFreeSpaceExInfo()
		{
			// Fills the byte-count fields read by TotalNumberOfFreeBytes. Until this succeeds,
			// those fields stay 0.
			if (!GetDiskFreeSpaceEx(_directory, ref _freeBytesAvailable, ref _totalNumberOfBytes, ref _totalNumberOfFreeBytes))
			{
				int errorCode = Marshal.GetHRForLastWin32Error();
				return errorCode;
			}

			return 0;
		}

		// Close the handle to the file
		public void Close()
		{
			// The stream is closed before the handle it may wrap. Both checks tolerate a loader
			// that was never opened.
			_fs?.Close();
			if (_handle?.IsClosed == false)
			{
				_handle.Close();
			}
		}
	}
}
