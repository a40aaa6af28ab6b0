using System;
using System.IO;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// This class provides a power fail safe file that is exactly one disk sector in size.
    /// </summary>
    /// Since this file is always one (1) disk sector in size and is always
    /// current, it can be left as immediate power fail safe.
    public class PFSafeSector
    {
        /// <summary>
        /// These constants are used to indicate various error conditions including successful operations.
        /// </summary>
        public enum PFSafeSectorError {
            SUCCESS = 0,
            BAD_PARAM_FILENAME = -2,
            BAD_RESOURCE = -4,
            BAD_SPACE = -5,
            BAD_INIT = -6,
            BAD_WRITE = -7,
        }
        #region member vars
        /// <summary>
        /// The HRESULT member is used to record various error conditions that may occur during load, write, or delete operations.
        /// This member will be set to SUCCESS when no error condition has occurred.
        /// </summary>
        private int hResult;
        /// <summary>
        /// In the event where the hResult member is set to an error code that is negative, and bool hResultWin32 is also true, the hResult member
        /// will contain a WIN32 error code.
        /// </summary>
        private bool hResultWin32;
        /// <summary>
        /// This member is used to contain a readable string value that corresponds to the error condition indicated by hResult in the
        /// case where hResult is set to FAILURE.  The member hResultWin32 must be examined to determine if hResult contains a WIN32
        /// error code or not.
        /// </summary>
        private string hResultText = "";

        /// <summary>
        /// This member is used to contain the full path name of the power fail sector file that is being manipulated.
        /// </summary>
        private string fullFileName;
        /// <summary>
        /// This member is a pointer to an object instantiated from the class UnmanagedFileLoader.
        /// </summary>
        private UnmanagedFileLoader loader;
        /// <summary>
        /// This member is used to contain the stream instantiated against the PF safe sector file
        /// when using the loader member to bind to the PF safe sector file.
        /// </summary>
        private FileStream fs;
        #endregion
        // ------------------------------------------------------------------------------------------------------------
        // Constructors:
        // ------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// This constructor takes a file name to open or create a new PF Sector File.
        /// It always opens the file for both reads and writes.
        /// </summary>
        /// <remarks>
        /// The class interface and operation varies with the different types of constructors used to call it.
        /// </remarks>
        /// <example>
        /// <code>
        /// PFSafeSector powerFailSectorFile = new PFSafeSector(@"c:\temp\fastPFSF.pfsf");
        /// 
        /// Construct a new PF safe sector file of one disk sector in size that is always current
        /// at all times so as to specify that if you can find the file, open it with those
        /// privileges.
        /// 
        /// If the file system does not have at least one disk sector of free space, return with error condition.
        /// </code>
        /// </example>
        ///<param name="filename">The file name of the file to open.</param>
        public PFSafeSector(string filename)
        {
            if (String.IsNullOrEmpty(filename))
            {
                hResult = (int)PFSafeSectorError.BAD_PARAM_FILENAME;
                hResultText = "Invalid filename.";
                return;
            }

            // Creation runs only when the open failed because the file could not be loaded. Any
            // other open failure already set its own error text and is returned unchanged.
            if (!OpenExistingFile(filename) && hResult == (int)PFSafeSectorError.SUCCESS && hResultText == "SUCCESS")
            {
                // Get and calculate the total amount of free space available in the file system.
                hResult = loader.GetDiskFreeSpaceExInfo();
                if (hResult != 0)
                {
                    hResultWin32 = true;
                    hResultText = "GetDiskFreeSpaceExInfo error: " + hResult;
                    return;
                }

                hResult = loader.GetDiskFreeSpaceInfo();
                if (hResult != 0)
                {
                    hResultWin32 = true;
                    hResultText = "GetDiskFreeSpaceInfo error: " + hResult;
                    return;
                }

                // The file needs one full sector of free space, and this check must follow
                // GetDiskFreeSpaceExInfo and GetDiskFreeSpaceInfo, which supply the free byte
                // count and the sector size.
                if (loader.BytesPerSector > loader.TotalNumberOfFreeBytes)
                    {
                    // Not enough space to open up a PF Safe Sector File.
                    hResult = (int)PFSafeSectorError.BAD_SPACE;
                    hResultText = "Insufficient space available for power fail safe sector file.";
                    return;
                }

                // Binglo - we found space, create the file.
                hResult = loader.LoadCreated();
                if (hResult != 0 || !loader.IsValid)
                {
                    hResultWin32 = true;
                    hResultText = "LoadCreated error: " + hResult;
                    return;
                }

                try
                {
                    fs = loader.GetFileStream(FileAccess.ReadWrite);
                }
                catch (Exception)
                {
                    hResult = (int)PFSafeSectorError.BAD_RESOURCE;
                    hResultText = "Exception occurred during attempt to allocate FileStream";
                    return;
                }

                // Init the file itself with SPF (Sector Power Fail) Immediate State Save position of 0 at position 0 in the file.
                byte[] ta0 = new byte[loader.BytesPerSector];
                SetBuffer(ref ta0, (byte)0);
                try
                {
                        fs.Seek(0, SeekOrigin.Begin);
                        fs.Write(ta0, 0, ta0.Length);
                        fs.Flush();
                        // The stream is rewound so that the next write starts at offset 0.
                        fs.Seek(0, SeekOrigin.Begin);
                }
                catch (Exception)
                {
                    // BAD_INIT is recorded, but the stream stays open and the object remains
                    // usable for writes.
                    hResult = (int)PFSafeSectorError.BAD_INIT;
                    hResultText = "Exception occurred when attempting to initialize power fail safe sector file: " + filename;
                }
            }
        }

        // ------------------------------------------------------------------------------------------------------------
        // Member functions:
        // ------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// This function is used to determine if an existing file is already a PF Sector File.  If it is, then open it as such.
        /// </summary>
        /// <param name="filename">The full path name of the file.</param>
        /// <returns>A Boolean value to indicate success (true) or failure (false) in finding the PF sector file already.</returns>
        private bool OpenExistingFile(string filename)
        {
            fullFileName = filename;
            hResult = (int)PFSafeSectorError.SUCCESS;
            hResultText = "SUCCESS";
            hResultWin32 = false;

            try
            {
                loader = new UnmanagedFileLoader(filename);
                if (loader == null)
                {
                    hResult = (int)PFSafeSectorError.BAD_RESOURCE;
                    hResultText = "Failed to allocate UnmanagedFileLoader.";
                    return false;
                }
            }
            catch (Exception)
            {
                hResult = (int)PFSafeSectorError.BAD_RESOURCE;
                hResultText = "Exception occurred during attempt to allocate UnmanagedFileLoader.";
                return false;
            }

            hResult = loader.LoadExisting(UnmanagedFileLoader.UFL_Access.uflReadWrite);
            if (hResult != 0 || !loader.IsValid)
            {
                // A file that cannot be loaded is reported as SUCCESS with a false return, which
                // is what the constructor checks before creating the file.
                hResult = (int)PFSafeSectorError.SUCCESS;
                return false;
            }
            else
            {
                hResult = loader.GetDiskFreeSpaceInfo();
                if (hResult != 0)
                {
                    hResultWin32 = true;
                    hResultText = "GetDiskFreeSpaceInfo error: " + hResult;
                    Close();
                    return false;
                }
                try
                {
                    fs = loader.GetFileStream(FileAccess.ReadWrite);
                }
                catch (Exception)
                {
                    hResult = (int)PFSafeSectorError.BAD_RESOURCE;
                    hResultText = "Exception occurred during attempt to allocate FileStream";
                    Close();
                    return false;
                }
                // Any existing file is accepted as it is. Its length and contents are not checked.
                return true;
            }
        }

        /// <summary>
        /// This function is used to set a byte array to a specific value
        /// </summary>
        /// <param name="buf">The reference to a byte array buffer to be filled with 0.</param>
        /// <param name="val">The value to assign to all of the elements of the array buf.</param>
        private void SetBuffer(ref byte[] buf, byte val)
        {
            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = val;
            }
        }

        /// <summary>
        /// This function is used to write out sector contents from a buffer to the PF Sector File, given a starting buffer
        /// offset, length, and an offset into the file system to write to that is valid per the PF sector file.
        /// </summary>
        /// <param name="buf">The byte array buffer containing information to write.</param>
        /// <param name="bufOffset">The offset into buf at which to begin copying into fsBuf.</param>
        /// <param name="bufLength">The length of how many bytes after bufOffset to copy from buf into fsBuf.</param>
        /// <param name="sectorOffset">
        /// The pre-calculated address/offset to the File System (e.g. via
        /// loader.GetSectorPerClusterInfo()) at which to begin copying into fsBufOffset from the
        /// FileStream associated with the PF Sector File at the file system.
        /// </param>
        private void WriteSectors(Byte[] buf, Int32 bufOffset, Int32 bufLength, UInt64 sectorOffset)
        {
            try
            {
                // Write always passes offset 0, so every write overwrites the start of the single
                // sector.
                fs.Seek((long)sectorOffset,SeekOrigin.Begin);
                fs.Write( buf, bufOffset, bufLength );
                // The flush sends each state save to the operating system before Write returns.
                fs.Flush();
            }
            catch (Exception)
            {
                hResult = (int)PFSafeSectorError.BAD_WRITE;
                hResultText = "Exception occurred when attempting to write sector(s) to power fail safe sector file: " + fullFileName;
            }
        }

        /// <summary>
        /// This function is used to retrieve any result of an operation or constructor that has been done
        /// to a PF Safe Sector File object that can be indicated with either a 32 bit value, or textually
        /// with a string value.
        /// </summary>
        /// <param name="hrWin32">If true, then hResult is a WIN32 specific error result code.</param>
        /// <param name="hrText">A readable string indicating the result of an operation in text form.</param>
        /// <returns>A 32 bit value indicating success (0) or failure (non zero).</returns>
        public int HRESULT(out bool hrWin32, out string hrText)
        {
            // The result reflects the last step that set it. Write does not reset an earlier
            // error.
            hrWin32 = hResultWin32;
            hrText = hResultText;
            return hResult;
        }

        /// <summary>
        /// This function is used to write a byte array buffer to a PF Sector File.  A false return indicates that the buffer length is
        /// greater than a disk sector, in which case nothing is written.
        /// </summary>
        /// <param name="buf">The byte array buffer of information to write to the PF Sector File.</param>
        /// <returns>Boolean true upon success, or false upon misuse.</returns>
        public Boolean Write(byte[] buf)
        {
            // A buffer shorter than a sector writes only its own bytes, leaving the rest of the
            // sector as it was.
            if (buf.Length > loader.BytesPerSector)
            {
                return false;
            }
            WriteSectors(buf, 0, buf.Length, 0 );
            return true;
        }

        /// <summary>
        /// This function closes any interface to a PF Safe Sector File.
        /// </summary>
        public void Close()
        {
            // Only the loader is closed. fs came from the loader and is not used after this call.
            loader.Close();
        }
    }
}
