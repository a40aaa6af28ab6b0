using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SELLELIN
{
	/// <summary>
	/// Provide access to unmanaged handles for moving data around
	/// The most obvious way to do this is to cast the provided object into a struct.
	/// This is not recommended as Microsoft notes. This class provides easy to use functions.
	/// </summary>
	public class UnmanagedFileLoader
	{
		#region Private (CreateFile) Enums and P/Invokes
		/// <summary>
		/// Creation Disposition (part of the dwCreationDisposition argument)
		/// </summary>
		[Flags]
		public enum ECreationDisposition : uint
		{
			/// <summary>
			/// The CreateNew will result in an error if the file does exist
			/// </summary>
			CreateNew = 1,
			/// <summary>
			/// Always creates the file.  Will truncate the file if it exists
			/// </summary>
			CreateAlways = 2,
			/// <summary>
			/// Open existing file
			/// </summary>
			OpenExisting = 3,
			/// <summary>
			/// Open existing file.  If the file does not exist a new logical file is created.
			/// </summary>
			OpenAlways = 4,
			/// <summary>
			/// Open and overwrite existing file with the file size = 0 bytes.
			/// </summary>
			TruncateExisting = 5
		}

		/// <summary>
		/// Part of the dwAccessDesired P/Invoke Parameter
		/// </summary>
		[Flags]
		public enum EFileAccess : uint
		{
			//
			// Standard Section

			GenericAll = 0x10000000,
			/// <summary>
			/// GenericRead and GenericWrite together give 0xC0000000, which is the 3221225472
			/// quoted in the open methods below.
			/// </summary>
			GenericExecute = 0x20000000,
			GenericWrite = 0x40000000,
			GenericRead = 0x80000000,
		}

		/// <summary>
		/// Part of the dwShareMode P/Invoke Parameter
		/// </summary>
		[Flags]
		public enum EFileShare : uint
		{
			/// <summary>
			/// Prevents other processes from opening a file or device if they request delete, read, or write access.
			/// </summary>
			None = 0,
			/// <summary>
			/// Enables subsequent open operations on a file or device to request read access. 
			/// Otherwise, other processes cannot open the file or device if they request read access. 
			/// If this flag is not specified, but the file or device has been opened for read access, the function fails.
			/// </summary>
			Read = 0x00000001,
			/// <summary>
			/// Enables subsequent open operations on a file or device to request write access. 
			/// Otherwise, other processes cannot open the file or device if they request write access. 
			/// If this flag is not specified, but the file or device has been opened for write access or has a file mapping with write access, the function fails.
			/// </summary>
			Write = 0x00000002,
			/// <summary>
			/// Enables subsequent open operations on a file or device to request delete access. 
			/// Otherwise, other processes cannot open the file or device if they request delete access.
			/// If this flag is not specified, but the file or device has been opened for delete access, the function fails.
			/// </summary>
			/// <remarks>
			/// Delete access allows both delete and rename operations.
			/// </remarks>
			Delete = 0x00000004
		}

		/// <summary>
		/// FlagsAndAttributes P/Invoke Parameter
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Interoperability", "CA1060:MovePInvokesToNativeMethodsClass")]
		[Flags]
		public enum EFileAttributes : uint
		{
			/// <summary>
			/// Only NoBuffering and Write_Through are used here; together they give 0xA0000000, the
			/// 2684354560 quoted in the open methods below.
			/// </summary>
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
			FirstPipeInstance = 0x00080000,
			OpenNoRecall = 0x00100000,
			OpenReparsePoint = 0x00200000,
			PosixSemantics = 0x01000000,
			BackupSemantics = 0x02000000,
			DeleteOnClose = 0x04000000,
			SequentialScan = 0x08000000,
			RandomAccess = 0x10000000,
			NoBuffering = 0x20000000,
			Overlapped = 0x40000000,
			Write_Through = 0x80000000
		}

		/// <summary>
		/// Provided access to the kernel32 CreateFile and special KERNEL32 parameters
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
		private static extern SafeFileHandle CreateFile(
			[MarshalAs(UnmanagedType.LPStr)]string lpFileName,
			[MarshalAs(UnmanagedType.U4)]uint dwDesiredAccess,
			[MarshalAs(UnmanagedType.U4)]uint dwShareMode,
			[MarshalAs(UnmanagedType.U4)]uint lpSecurityAttributes,
			[MarshalAs(UnmanagedType.U4)]uint dwCreationDisposition,
			[MarshalAs(UnmanagedType.U4)]uint dwFlagsAndAttributes,
			[MarshalAs(UnmanagedType.U4)]uint hTemplateFile);


		/// <summary>
		/// P / Invoke DeleteFile
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteFile(
			[MarshalAs(UnmanagedType.LPStr)]string lpFileName);

		/// <summary>
		/// Handle FlushBuffers
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool FlushFileBuffers(
			[MarshalAs(UnmanagedType.U4)]uint hFile);
		
		/// <summary>
		/// P/Invoke to get disk space information.
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetDiskFreeSpace(
			[MarshalAs(UnmanagedType.LPStr)]string lpRootPathName,
			[MarshalAs(UnmanagedType.U4)]ref uint lpSectorsPerCluster,
			[MarshalAs(UnmanagedType.U4)]ref uint lpBytesPerSector,
			[MarshalAs(UnmanagedType.U4)]ref uint lpNumberOfFreeClusters,
			[MarshalAs(UnmanagedType.U4)]ref uint lpTotalNumberOfClusters
		);

		/// <summary>
		/// P/Invoke to get disk space information.
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetDiskFreeSpaceEx(
			[MarshalAs(UnmanagedType.LPStr)]string lpDirectoryName,
			[MarshalAs(UnmanagedType.U8)]ref ulong lpFreeBytesAvailable,
			[MarshalAs(UnmanagedType.U8)]ref ulong lpTotalNumberOfBytes,
			[MarshalAs(UnmanagedType.U8)]ref ulong lpTotalNumberOfFreeBytes);
		#endregion
	
		#region Public Structs, Const, Properties		
		/// <summary>
		/// volume prefix needed to open a disk
		/// </summary>
		public const string VolPrefix = "\\\\.\\";
		
		/// <summary>
		/// dos name for for data volume
		/// </summary>
		public const string DataVolume = VolPrefix + "D:";
		
		/// <summary>
		/// returns the safe file handle for use in writing or reading to/from the handle
		/// </summary>
		public SafeFileHandle Handle 
		{
			// Returns null instead of an invalid handle, so callers must check for null rather
			// than IsInvalid. Before any open call the backing field is null and this getter
			// throws.
			get 
			{ 
				if (!handle.IsInvalid)
				{
					return handle;
				}
				return null;
			}
		}

		/// <summary>
		///  Bytes per sector as read by GetDiskFreeSpaceInfo.
		///  The function returns zero if no cluster can be read from the specified sector.
		/// </summary>
		public uint BytesPerSector
		{
			// Stays zero until GetDiskFreeSpaceInfo has run successfully.
			get 
			{ 
				return bytesPerSector;
			}
		}
		/// <summary>
		///  Use GetDiskFreeSpaceEx 
		/// </summary>
		public ulong TotalNumberOfFreeBytes
		{
			// Stays zero until GetDiskFreeSpaceExInfo has run successfully.
			get
			{
				return totalNumberOfFreeBytes;
			}
		}
		#endregion
		#region Constructors
		/// <summary>
		///     Default constructor sets the flush option for file buffers
		///      - Note calling of the flush buffers function for writing may have an impact on 
		///        the speed of the application
		/// </summary>
		/// <param name="filename">full path of the true volume file name</param>
		public UnmanagedFileLoader(string filename)
		{
			// Volume paths skip directory parsing, so the disk space methods cannot be used on an
			// instance built from a volume path.
			HandleFilename(filename);
			flushData = true;
		}

		/// <summary>
		///     Constructor to allow specifying the flushen option for file buffers
		/// </summary>
		/// <param name="filename">full path of the true volume file name</param>
		/// <param name="flushData">true will cause the file flush option to be set during open</param>
		public UnmanagedFileLoader(string filename, bool flushData)
		{
			HandleFilename(filename);
			this.flushData = flushData;
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// calculate the directory of the file
		/// </summary>
		/// <param name="filename">filename to handle</param>
		private void HandleFilename(string filename)
		{
			// Names such as "\\.\D:" are kept unchanged and leave directory null.
			if (filename.StartsWith(VolPrefix))
			{
				this.filename = filename;
				return;
			}
			// A path with no backslash gives -1 here, and Substring then throws. "C:\Data\a.bin"
			// gives the directory "C:\Data".
			int ii = filename.LastIndexOf("\\");
			directory = filename.Substring(0, ii);
			this.filename = filename;
		}

		/// <summary>
		///  calculate the file attriubtes from the requested options
		/// </summary>
		private uint FileAttributes()
		{
			// Unbuffered write-through access makes reads and writes through the handle obey the
			// sector alignment rules of the device.
			if (flushData)
			{
				return (uint)(
					EFileAttributes.NoBuffering | 
					EFileAttributes.Write_Through); 
			}
			return 0;
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// opens specified volume returns the Win32 last error directly
		/// </summary>
		/// <returns>result which is the unmanged standard</returns>
		public int OpenVolume()
		{
			//lpFileName
			//   C:\Windows\Logfile.log or if it is another user \\?\Logfile.log
			//dwDesiredAccess 
			//   3221225472
			//dwShareMode 
			//   3
			//lpSecurityAttributes (set to NULL)
			//dwCreationDisposition 
			//   3
			//dwFlagsAndAttributes 
			//   2684354560
			//hTemplateFile 
			//   0 
			handle = CreateFile(filename,
				(uint)(
				EFileAccess.GenericRead |
				EFileAccess.GenericWrite),
				(uint)(
				EFileShare.Write |
				EFileShare.Read),
				0,
				(uint)(ECreationDisposition.OpenExisting),
				FileAttributes(),
				0);
			// The error is read immediately after CreateFile, before any other call can overwrite
			// it. SetLastError on the import keeps that value available.
			if (handle.IsInvalid)
			{
				// Returns an HRESULT built from the Win32 error, not the raw code; for example,
				// error 2 becomes 0x80070002.
				return Marshal.GetHRForLastWin32Error();
			}
			return 0;
		}

		/// <summary>
		/// opens specified volume returns the Win32 last error directly
		/// </summary>
		/// <returns>result which is the unmanged standard</returns>
		public int OpenExisting()
		{
			//lpFileName
			//   C:\Windows\Logfile.log or if it is another user \\?\Logfile.log
			//dwDesiredAccess 
			//   3221225472
			//dwShareMode 
			//   3
			//lpSecurityAttributes (set to NULL)
			//dwCreationDisposition 
			//   3
			//dwFlagsAndAttributes 
			//   2684354560
			//hTemplateFile 
			//   0 
			handle = CreateFile(filename,
				(uint)(
				EFileAccess.GenericRead |
				EFileAccess.GenericWrite),
				(uint)(
				EFileShare.Write |
				EFileShare.Read),
				0,
				(uint)(ECreationDisposition.OpenExisting),
				 FileAttributes(),
				0);
			if (handle.IsInvalid)
			{
				return Marshal.GetHRForLastWin32Error();
			}
			return 0;
		}

		/// <summary>
		/// Flush data on demand
		/// </summary>
		/// <returns>Win32 MAP error codes directly</returns>
		public int FlushBuffers()
		{
			// Passes the handle as a 32-bit value, which only matches the native handle width in a
			// 32-bit process. This throws if no open method has run yet.
			bool fb = FlushFileBuffers((uint)(int)handle.DangerousGetHandle());
			if (fb)
			{
				return 0;
			}
			return Marshal.GetHRForLastWin32Error();
		}

		/// <summary>
		/// open a file for loading data
		/// </summary>
		/// <returns>Win32 MAP error codes directly</returns>
		public int LoadExisting()
		{
			//lpFileName
			//   C:\Windows\Logfile.log or if it is another DOS drive file \\?\Logfile.log
			//dwDesiredAccess 
			//   3221225472
			//dwShareMode 
			//   3
			//lpSecurityAttributes (set to NULL)
			//dwCreationDisposition 
			//   3
			//dwFlagsAndAttributes 
			//   2684354560
			//hTemplateFile 
			//   0 
			handle = CreateFile(filename,
				(uint)(
				EFileAccess.GenericRead |
				EFileAccess.GenericWrite),
				(uint)(
				EFileShare.Write |
				EFileShare.Read),
				0,
				(uint)(ECreationDisposition.OpenExisting),
				 FileAttributes(),
				0);
			if (handle.IsInvalid)
			{
				return Marshal.GetHRForLastWin32Error();
			}
			return 0;
		}

		/// <summary>
		/// open a file for loading data
		/// </summary>
		/// <returns>Win32 MAP error codes directly</returns>
		public int LoadCreated()
		{
			//lpFileName
			//   C:\Windows\Logfile.log or if it is another DOS drive file \\?\Logfile.log
			//dwDesiredAccess 
			//   3221225472
			//dwShareMode 
			//   3
			//lpSecurityAttributes (set to NULL)
			//dwCreationDisposition 
			//   1
			//dwFlagsAndAttributes 
			//   2684354560
			//hTemplateFile 
			//   0
			handle = CreateFile(filename,
				(uint)(
				EFileAccess.GenericRead |
				EFileAccess.GenericWrite),
				(uint)(
				EFileShare.Write |
				EFileShare.Read),
				0,
				(uint)(ECreationDisposition.CreateNew),
				 FileAttributes(),
				0);
			// CreateNew fails with FILE_EXISTS (80) if the file is already there, so an existing
			// file is never truncated.
			if (handle.IsInvalid)
			{
				return Marshal.GetHRForLastWin32Error();
			}
			return 0;
		}

		/// <summary>
		/// Use this delete a file.
		/// </summary>
		/// <returns>Win32 MAP error codes directly</returns>
		public int Delete()
		{
			bool ok = DeleteFile(filename);
			if (ok)
			{
				return 0;
			}
			return Marshal.GetHRForLastWin32Error();
		}

		/// <summary>
		/// Reads the disk space information of the file's drive.
		/// </summary>
		/// <returns>Win32 MAP error codes directly</returns>
		public int GetDiskFreeSpaceInfo()
		{
			// Takes the first two characters plus a backslash as the root, so "C:\Data" and "C:" give "C:\". This only
			// works for drive-letter paths and throws if directory is null.
			string drive = directory.Substring(0, 2) + "\\";
			bool rc = GetDiskFreeSpace(drive,
				ref sectorsPerCluster,
				ref bytesPerSector,
				ref numberOfFreeClusters,
				ref totalNumberOfClusters);
			if (rc)
			{
				return 0;
			}
			return Marshal.GetHRForLastWin32Error();
		}

		/// <summary>
		/// Queries the amount of disk space available for the file's directory.
		/// </summary>
		/// <returns>Win32 MAP error codes directly</returns>
		public int GetDiskFreeSpaceExInfo()
		{
			// Free bytes available reflects the caller's disk quota and can be less than total
			// free bytes.
			bool rc = GetDiskFreeSpaceEx(directory,
				ref freeBytesAvailable,
				ref totalNumberOfBytes,
				ref totalNumberOfFreeBytes);

			if (rc)
			{
				return 0;
			}
			return Marshal.GetHRForLastWin32Error();
		}
		#endregion
		#region Win32 Source
		// Note LastErrorCode
		// 2 FILE_NOT_FOUND
		// 3 PATH_NOT_FOUND
		// 4 TOO_MANY_OPEN_FILES
		// 5 ACCESS_DENIED
		// 6 INVALID_HANDLE
		// 8 NOT_ENOUGH_MEMORY
		// 80 FILE_EXISTS
		// 87 INVALID_PARAMETER
		// 111 FILENAME_EXCED_RANGE
		// 206 BUFFER_OVERFLOW
		#endregion
		#region Private P/Invoke Methods

		/// <summary>
		/// Get the last error
		/// </summary>
		[DllImport("kernel32", SetLastError = false, CharSet = CharSet.Ansi)]
		private static extern uint GetLastError();

		#endregion
		#region Members
		/// <summary>
		/// private filename storage
		/// </summary>
		private string filename;
		/// <summary>
		/// private directory storeage
		/// </summary>
		private string directory;
		/// <summary>
		/// private file handle storage
		/// </summary>
		private SafeFileHandle handle;
		/// <summary>
		/// private private Cluster Storage
		/// </summary>
		private uint sectorsPerCluster;
		/// <summary>
		/// private bytes per sector storage
		/// </summary>
		private uint bytesPerSector;
		/// <summary>
		/// private number of free cluster storage
		/// </summary>
		private uint numberOfFreeClusters;
		/// <summary>
		/// private total number of clusters
		/// </summary>
		private uint totalNumberOfClusters;
		/// <summary>
		/// private free bytes available storage
		/// </summary>
		private ulong freeBytesAvailable;
		/// <summary>
		/// private total number of byte storage
		/// </summary>
		private ulong totalNumberOfBytes;
		/// <summary>
		/// private total number of free bytes
		/// </summary>
		private ulong totalNumberOfFreeBytes;
		/// <summary>
		/// private flush data store
		/// </summary>
		private bool flushData;
		#endregion
	}
}
