using System;
using System.Collections.Generic;
using System.IO;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// This class provides an interface to Power Fail Safe File functions.
    /// </summary>
    /// A PF safe file is a circular file that has a small amount of overhead which is intended to record data even upon
    /// ungraceful termination of an application or service.
    public class PFSafeFile
    {
        /// <summary>
        /// These constants are used to indicate what privileges to assign to an open PF Safe File.
        /// </summary>
        public enum PFSafeFileAccess
        {
            READ_ONLY = 0,
            READ_WRITE = 1
        }

        /// <summary>
        /// These constants are used to indicate various error conditions including successful operations.
        /// </summary>
        public enum PFSafeFileError
        {
            SUCCESS = 0,
            PARTIAL_SUCCESS = -1,
            BAD_PARAM_FILENAME = -2,
            BAD_PARAM_SIZE = -3,
            BAD_RESOURCE = -4,
            BAD_SPACE = -5,
            BAD_INIT = -6,
            BAD_WRITE = -7,
            BAD_READ = -8,
            BAD_SECTOR_0 = -9,
            BAD_SECTORS = -10,
            BAD_COPYTO = -11,
            BAD_CS = -12,
            BAD_TRACKER = -13
        }
        #region member vars
        /// <summary>
        /// The HRESULT member is used to record various error conditions that may occur during initialization, read, write, or delete operations.
        /// This member will be set to SUCCESS when no error condition has occurred.
        /// </summary>
        private int hResult;
        /// <summary>
        /// In the event where the hResult member is set to an error code that is negative, and bool hResultWin32 is also true, the hResult member
        /// will contain a WIN32 error code.
        /// </summary>
        private bool hResultWin32;
        private string hResultText = "";
        /// <summary>
        /// This member is used to contain the full path name of the power fail file that is being manipulated.
        /// </summary>
        private string fullFileName;
        /// <summary>
        /// This member is a pointer to an object instantiated from the class UnmanagedFileLoader.
        /// </summary>
        private UnmanagedFileLoader loader;
        /// <summary>
        /// This member is used to contain the stream instantiated against the PF safe file
        /// when using the loader member to bind to the PF safe file.
        /// </summary>
        private FileStream fs;

        /// <summary>
        /// These members are offsets into the PF safe file to areas that contain checksums and valid flags pertinent to the sectors
        /// themselves rather than contained entries.
        /// </summary>
        /// <remarks>
        /// These offsets commence from the beginning of each sector. They are:
        /// sector0: It is a byte array that begins with two ulongs (8 bytes each)
        /// sector consisting of the Next Entry In Sector and Next Entry In
        /// members followed by the sector tracking members of the PF safe file.
        /// sector1: The backup copy of sector0.
        /// </remarks>
        private UInt64 sector0;
        private UInt64 sector1;
        /// <summary>
        /// Every tracking field is 8 bytes wide, so each field offset below is the previous one
        /// plus 8.
        /// </summary>
        private const int OFFSET_ELEM_SIZE = 8;
        private const int NXTINSEC = 0;
        /// <summary>
        /// __________________________________________________________________
        /// | nxtInSector, nxtIn, numEntries, availFileSpace, percentFull,   |
        /// | actFileSize, numSectors, powerFailOvrhd, entryStoreSize,       |
        /// | startOffset, endOffset,                                        |
        /// | SECTOR_TRACKER_CHECKSUM                                        |
        /// | SECTOR_VALID_FLAG                                              |
        /// ------------------------------------------------------------------
        /// </summary>
        private const int NXTIN = 8;
        private const int NUMENTRIES = 16;
        private const int AVFILSPC = 24;
        private const int PCTFULL = 32;
        private const int ACTFILESZ = 40;
        private const int NUMSECTS = 48;
        private const int PWRFAILOH = 56;
        private const int ENTRYSTORESZ = 64;
        private const int STARTOFFSET = 72;
        private const int ENDOFFSET = 80;
        private int CS;
        private int SVF;

        /// <summary>
        /// These members describe the sector layout of the PF safe file.
        /// </summary>
        /// <remarks>
        /// SS: This member is the number of bytes used for a sector.
        /// SD: This member is the amount of data allowed per sector.
        /// SVF: This member is the address/offset to the Sector Valid Flag member location.
        /// CS: This member is the address/offset to the Checksum member location.
        /// </remarks>
        private UInt64 SS;
        private UInt64 SD;

        private UInt64 nxtInSector;
        private UInt64 nxtIn;
        private UInt64 numEntries;
        private UInt64 availFileSpace;
        private Double percentFull;
        private UInt64 actFileSize;
        private UInt64 numSectors;
        private UInt64 powerFailOvrhd;
        private UInt64 entryStoreSize;
        private UInt64 startOffset;
        private UInt64 endOffset;

        // Slave variables to ease computational load
        private UInt64 entrySize;
        private UInt64 numMsgSectors;
        private UInt64 bytesLeftOver;

        // Helpers for Sector0 variables to ease computational load
        private UInt64 this_nxtInSector;
        private UInt64 this_nxtIn;

        /// <summary>
        /// Written as the last 8 bytes of a tracking sector. BackupSector0 clears it, which makes a
        /// sector fail ValidSector until it is rewritten.
        /// </summary>
        private UInt64 SECTOR_VALID_FLAG = 0xAAAAAAAAAAAAAAAA;

        #endregion

        // Properties (cannot use FullName as it is a function of DirectoryInfo class).
        public string FullFileName
        {
            get { return fullFileName; }
        }
        // ------------------------------------------------------------------------------------------------------------
        // Constructors:
        // ------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// This constructor takes a file name and access privileges to open up an existing PF safe file.
        /// </summary>
        /// <remarks>
        /// The class interface and operation varies with the different types of constructors used to call it.
        /// </remarks>
        /// <example>
        /// <code>
        /// PFSafeFile() z = new PFSafeFile(FileName, PFSafeFile.PFSafeFileAccess.READ_WRITE) does not initialize a new File with the following semantics:
        /// 
        /// If file mentioned in FileName exists and is already a powerfail safe file then, open it with a particular access request when calling any member functions.
        /// 
        /// If the file exists, is not a powerfail safe file already and is empty or has zero length then return with error condition; instead of using this constructor,
        /// use the other constructor that takes a file name and size.
        /// 
        /// If the file exists, is not a powerfail safe file already and has a length greater than zero, return with error condition.
        /// 
        /// If the file does not exist return with error condition; instead of using this constructor, use the other constructor that takes a file name and size.
        /// </code>
        /// </example>
        /// <param name="filename">The named input file to open.</param>
        /// <param name="access">An indication whether to open the file in read or write mode.</param>
        public PFSafeFile(string filename, PFSafeFileAccess access)
        {
            if (String.IsNullOrEmpty(filename))
            {
                hResult = (int)PFSafeFileError.BAD_PARAM_FILENAME;
                hResultText = "Invalid filename.";
                return;
            }

            if (!OpenExistingFile(filename, access) && hResult == (int)PFSafeFileError.SUCCESS && hResultText == "SUCCESS")
            {
                hResult = (int)PFSafeFileError.BAD_PARAM_FILENAME;
                hResultText = "Power fail safe file could not be opened: " + filename;
            }
        }

        /// <summary>
        /// This constructor takes a file name and size to either open up an existing PF Safe File or create a new one in the event none is found to exist already.
        /// It always opens the file for both reads and writes.
        /// </summary>
        /// <remarks>
        /// The class interface and operation varies with the different types of constructors used to call it.
        /// </remarks>
        /// <example>
        /// <code>
        /// PFSafeFile() z = new PFSafeFile(FileName, size) should do the following:
        /// 
        /// Construct a PF safe file to always full power fail safe operation (i.e. no lazy write and no flags other than the creation of the file).
        /// 
        /// The file access should always be read/write so as to specify that if you can find the file, open it with those privileges.
        /// 
        /// If the supplied file size is greater than that which is available in the file system, the size is reduced to the available space
        /// and a partial success is reported.
        /// </code>
        /// </example>
        /// <param name="filename">The file name of the file to open.</param>
        /// <param name="size">The size of the PF safe file.</param>
        public PFSafeFile(string filename, UInt64 size)
        {
            if (String.IsNullOrEmpty(filename))
            {
                hResult = (int)PFSafeFileError.BAD_PARAM_FILENAME;
                hResultText = "Invalid null or empty power fail safe filename.";
                return;
            }

            if (size == 0)
            {
                hResult = (int)PFSafeFileError.BAD_PARAM_SIZE;
                hResultText = "Invalid file size.";
                return;
            }

            // Initialize members
            // Try to open the file first and if found, forget about this constructor.
            if (!OpenExistingFile(filename, PFSafeFileAccess.READ_WRITE))
            {
                // OpenExistingFile returns false with SUCCESS and the text "SUCCESS" only when
                // LoadExisting could not load the file. Every other failure has already set its
                // own text, so creation is attempted only for a file that could not be opened.
                if (hResult == (int)PFSafeFileError.SUCCESS && hResultText == "SUCCESS")
                {
                    // Get and calculate the total amount of free space available in the file system.
                    hResult = loader.GetDiskFreeSpaceExInfo();
                    {
                        if (hResult != 0)
                        {
                            hResultWin32 = true;
                            hResultText = "GetDiskFreeSpaceExInfo error: " + hResult;
                            return;
                        }
                    }

                    hResult = loader.GetDiskFreeSpaceInfo();
                    if (hResult != 0)
                    {
                        hResultWin32 = true;
                        hResultText = "GetDiskFreeSpaceInfo error: " + hResult;
                        return;
                    }

                    // Set the virtual number of sectors and their sizes, plus arrive at theoretical space available for PF data entries.
                    CalculateBalanceOfSectorOffsets();
                    actFileSize = size + powerFailOvrhd;
                    // The file is rounded up to a multiple of two sectors. With SS=512 and
                    // size=1000, actFileSize starts at 1000+1024=2024, extraBytes is
                    // 2024%1024=1000, and the result is 2048.
                    UInt64 extraBytes = actFileSize % (SS * 2);
                    if (extraBytes != 0)
                    {
                        actFileSize = actFileSize + (SS * 2) - extraBytes;
                    }
                    string warningMsg = "";

                    if (actFileSize > loader.TotalNumberOfFreeBytes)
                    {
                        // The smallest usable file is twice the overhead, which is four sectors:
                        // two tracking sectors and at least two data sectors.
                        if (loader.TotalNumberOfFreeBytes < (powerFailOvrhd * 2))
                        {
                            hResult = (int)PFSafeFileError.BAD_SPACE;
                            hResultText = "Insufficient space available for minimum size power fail safe file.";
                            return;
                        }

                        // When space is short, the size is rounded down to a multiple of two
                        // sectors so that it still fits in the free bytes.
                        actFileSize = loader.TotalNumberOfFreeBytes;
                        extraBytes = actFileSize % (SS * 2);
                        if (extraBytes != 0)
                        {
                            actFileSize = actFileSize - extraBytes;
                        }
                        warningMsg = "Power fail safe file size requested is larger than available space; power fail safe file size set to " + actFileSize + " bytes";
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
                        hResult = (int)PFSafeFileError.BAD_RESOURCE;
                        hResultText = "Exception occurred during attempt to allocate FileStream";
                        return;
                    }

                    // Init the file itself.
                    InitPFSafeFile();

                    if (warningMsg.Length != 0)
                    {
                        hResult = (int)PFSafeFileError.PARTIAL_SUCCESS;
                        hResultText = warningMsg;
                    }
                }
            }
        }

        // ------------------------------------------------------------------------------------------------------------
        // Member functions:
        // ------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// This function is used to determine if an existing file is already a PF Safe File.  If it is, then open it as such.
        /// </summary>
        /// <param name="filename">The full path name of the file.</param>
        /// <param name="access">The access privileges to use when attempting to open the existing file.</param>
        /// <returns>A Boolean value to indicate success (true) or failure (false) in finding a PF Safe file already.</returns>
        private bool OpenExistingFile(string filename, PFSafeFileAccess access)
        {
            fullFileName = filename;
            hResult = (int)PFSafeFileError.SUCCESS;
            hResultText = "SUCCESS";
            hResultWin32 = false;

            try
            {
                loader = new UnmanagedFileLoader(fullFileName);
                if (loader == null)
                {
                    hResult = (int)PFSafeFileError.BAD_RESOURCE;
                    hResultText = "Failed to allocate UnmanagedFileLoader.";
                    return false;
                }
            }
            catch (Exception)
            {
                hResult = (int)PFSafeFileError.BAD_RESOURCE;
                hResultText = "Exception occurred during attempt to allocate UnmanagedFileLoader.";
                return false;
            }

            UnmanagedFileLoader.UFL_Access openType = (access == PFSafeFileAccess.READ_WRITE) ? UnmanagedFileLoader.UFL_Access.uflReadWrite : UnmanagedFileLoader.UFL_Access.uflReadOnly;

            hResult = loader.LoadExisting(openType);
            if (hResult != 0 || !loader.IsValid)
            {
                // A file that cannot be loaded is reported as SUCCESS with a false return. The
                // size constructor uses this combination to tell "not present" apart from real
                // errors.
                hResult = (int)PFSafeFileError.SUCCESS;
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
                    hResult = (int)PFSafeFileError.BAD_RESOURCE;
                    hResultText = "Exception occurred during attempt to allocate FileStream";
                    Close();
                    return false;
                }
                CalculateBalanceOfSectorOffsets();

                // Look for sector 0 and try to verify its checksum, etc.
                byte[] buf = new byte[SS];
                SetBuffer(ref buf, 0);
                ReadSectors(ref buf, 0, buf.Length, sector0);
                if (ValidSector(buf, SD) == false)
                {
                    // Try the backup PF Safe File Sector 1 and if it is valid
                    // then copy it to sector 0 as though it was good here in the first place.
                    SetBuffer(ref buf, 0);
                    ReadSectors(ref buf, 0, buf.Length, sector1);
                    if (ValidSector(buf, SD) == false)
                    { // Everything is bunk.
                        hResult = (int)PFSafeFileError.BAD_SECTORS;
                        hResultText = "PF safe file tracking sectors 0 and 1 are corrupt.";
                        Close();
                        return false;
                    }
                    else
                    {
                        // BAD_SECTOR_0 stays set even though the open succeeds using the backup. A
                        // read-only open leaves the bad sector 0 on disk.
                        hResult = (int)PFSafeFileError.BAD_SECTOR_0;
                        hResultText = "PF safe file tracking sector 0 corrupt.";
                        // Try to fix it by copying from the backup if we opened read/write.
                        if (access == PFSafeFileAccess.READ_WRITE)
                        {
                            WriteSectors(buf, 0, buf.Length, sector0);
                        }
                    }
                }

                // The tracking sector is valid, so now load the values in use.
                nxtInSector = Util.Uint64FromBytes(buf, NXTINSEC);
                nxtIn = Util.Uint64FromBytes(buf, NXTIN);
                numEntries = Util.Uint64FromBytes(buf, NUMENTRIES);
                availFileSpace = Util.Uint64FromBytes(buf, AVFILSPC);
                percentFull = Util.Float64FromBytes(buf, PCTFULL);
                actFileSize = Util.Uint64FromBytes(buf, ACTFILESZ);
                numSectors = Util.Uint64FromBytes(buf, NUMSECTS);
                powerFailOvrhd = Util.Uint64FromBytes(buf, PWRFAILOH);
                entryStoreSize = Util.Uint64FromBytes(buf, ENTRYSTORESZ);
                startOffset = Util.Uint64FromBytes(buf, STARTOFFSET);
                endOffset = Util.Uint64FromBytes(buf, ENDOFFSET);

                // A freshly initialised tracker always has these fields non-zero (startOffset is
                // 2*SS, for example), so a zero means the tracker is unusable. numEntries,
                // availFileSpace and percentFull can legitimately be zero and are not checked.
                if (0 == nxtInSector || 0 == nxtIn || 0 == actFileSize || 0 == numSectors || 0 == powerFailOvrhd || 0 == entryStoreSize || 0 == startOffset || 0 == endOffset)
                {
                    hResult = (int)PFSafeFileError.BAD_TRACKER;
                    hResultText = "Tracking sector corrupt: NIS=" + nxtInSector + "; NI=" + nxtIn +
                        "; AFS=" + actFileSize + "; NS=" + numSectors + "; PFO=" + powerFailOvrhd + "; ESS=" + entryStoreSize +
                        "; SO=" + startOffset + "; EO=" + endOffset;
                    Close();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// This function is used to set a byte array to a specific value.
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
        /// This function is used to calculate the layout of the PF Safe File on the File System in terms of sectors.
        /// </summary>
        private void CalculateBalanceOfSectorOffsets()
        {
            SS = loader.BytesPerSector;
            // The sector layout is SD data bytes, then the checksum at CS, then the valid flag at
            // SVF. With SS=512 this gives SD=496, CS=496 and SVF=504.
            SD = SS - 8 - 8; // 8 for Sector Valid Flag and 8 for Checksum
            SVF = (int)SS - 8;
            CS = SVF - 8;
            sector0 = 0;
            sector1 = SS;
            powerFailOvrhd = SS * 2; // The first two sectors are used to track the insertion point for circular wrap around 
        }

        /// <summary>
        /// This function is used to initialize all of the variables and the file itself when we create a brand new PF Safe File.
        /// </summary>
        private void InitPFSafeFile()
        {
            // BackupSector0 runs first. It copies the old sector 0 to sector 1 and invalidates
            // sector 0, so a crash before the new tracker is written still leaves a valid copy of
            // the old one.
            BackupSector0();
            byte[] buf = new byte[SS];
            SetBuffer(ref buf, 0);
            // Entry offsets are absolute file offsets and begin after the two tracking sectors.
            nxtInSector = nxtIn = startOffset = (SS * 2); // These start from 0, but File Sector 0 and File Sector 1 are reserved for PF Safe File info.
            numEntries = 0;
            percentFull = 0.0F;
            // This division is exact because actFileSize is always a multiple of 2*SS.
            numSectors = actFileSize / SS;
            entryStoreSize = actFileSize - powerFailOvrhd;
            availFileSpace = entryStoreSize;
            endOffset = SS * numSectors;
            Int32 idx = 0;
            Util.AppendUint64(buf, nxtInSector, ref idx);
            Util.AppendUint64(buf, nxtIn, ref idx);
            Util.AppendUint64(buf, numEntries, ref idx);
            Util.AppendUint64(buf, availFileSpace, ref idx);
            Util.AppendDouble(buf, percentFull, ref idx);
            Util.AppendUint64(buf, actFileSize, ref idx);
            Util.AppendUint64(buf, numSectors, ref idx);
            Util.AppendUint64(buf, powerFailOvrhd, ref idx);
            Util.AppendUint64(buf, entryStoreSize, ref idx);
            Util.AppendUint64(buf, startOffset, ref idx);
            Util.AppendUint64(buf, endOffset, ref idx);
            // The checksum covers only bytes 0 to SD-1, so the checksum and flag fields are not
            // part of their own sum.
            idx = CS;
            Util.AppendUint64(buf, CalculateChecksum(buf, 0, SD), ref idx);
            Util.AppendUint64(buf, SECTOR_VALID_FLAG, ref idx);
            WriteSectors(buf, 0, buf.Length, sector0); // Sector 0 updates with single sector write.
            SetBuffer(ref buf, 0);
            // Sector 1 is zeroed after the new sector 0 is written, so the backup of the old
            // tracker no longer validates.
            WriteSectors(buf, 0, buf.Length, sector1);
            // Writing the final sector extends the file on disk to numSectors*SS bytes, which
            // equals actFileSize.
            WriteSectors(buf, 0, buf.Length, ((numSectors - 1) * SS));
            fs.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// This function is used to write out sector contents from a buffer to the PF Safe File, given a starting buffer
        /// offset, length, and an offset into the file system to write to that is valid per the PF safe file.
        /// </summary>
        /// <param name="buf">The byte array buffer containing the sector(s) information to write.</param>
        /// <param name="bufOffset">The offset into buf at which to begin copying into fsBuf.</param>
        /// <param name="bufLength">The length of how many bytes after bufOffset to copy from buf into fsBuf.</param>
        /// <param name="sectorOffset">
        /// The pre-calculated address/offset to the File System (e.g. via
        /// loader.GetSectorPerClusterInfo()) at which to begin copying into fsBufOffset from the
        /// FileStream associated with the PF Safe File at the file system.  This offset also factors in
        /// any offset calcuated from the Sector 0 or Sector 1 offsets.
        /// </param>
        private void WriteSectors(Byte[] buf, Int32 bufOffset, Int32 bufLength, UInt64 sectorOffset)
        {
            try
            {
                fs.Seek((long)sectorOffset, SeekOrigin.Begin);
                fs.Write(buf, bufOffset, bufLength);
                // Flushing after every write passes each sector update to the operating system
                // before the next step begins. The write order elsewhere depends on this.
                fs.Flush();
            }
            catch (Exception)
            {
                // Errors are recorded, not thrown. Callers continue and must check HRESULT to
                // learn that a write failed.
                hResult = (int)PFSafeFileError.BAD_WRITE;
                hResultText = "Exception occurred when attempting to write sector(s) to power fail safe file: " + fullFileName;
            }
        }

        /// <summary>
        /// This function is used to read a number (computed as buf.length / SS) of sectors starting at given sectorOffset within
        /// the PF Safe File into the provided byte array buffer.
        /// </summary>
        /// <param name="buf">A byte array of sufficient elements to contain numSectors of SS bytes per sector.</param>
        /// <param name="bufOffset">The offset within buf to begin loading information from the PF Safe File.</param>
        /// <param name="bufLength">The amount of bytes in total to load that would constitute an integral number of sectors.</param>
        /// <param name="sectorOffset">The offset into the PF Safe File to read from to load into the given byte array buffer.</param>
        private void ReadSectors(ref Byte[] buf, Int32 bufOffset, Int32 bufLength, UInt64 sectorOffset)
        {
            try
            {
                fs.Seek((long)sectorOffset, SeekOrigin.Begin);
                fs.Read(buf, bufOffset, bufLength);
            }
            catch (Exception)
            {
                hResult = (int)PFSafeFileError.BAD_READ;
                hResultText = "Exception occurred when attempting to read sector(s) from power fail safe file: " + fullFileName;
            }
        }

        /// <summary>
        /// This function is used to determine whether or not a given byte array (containing SS bytes) has a valid sector valid flag
        /// and that the sum of all physical bytes in the array minus the checksum from the sector itself are equal, and
        /// therefore valid to on disk.
        /// </summary>
        /// <param name="buf">The byte array buffer to examine.</param>
        /// <param name="size">The size of the buffer, which is the number of valid bytes within the buffer that can be used to calculate a checksum.</param>
        /// <returns>True if the sector is valid; false if it is not valid.</returns>
        private bool ValidSector(Byte[] buf, UInt64 size)
        {
            // A sector is valid only if both its checksum and its flag match. A sector whose flag
            // was cleared by BackupSector0 is rejected even when its data sums correctly.
            UInt64 fileCS = Util.Uint64FromBytes(buf, CS);
            UInt64 actualCS = CalculateChecksum(buf, 0, size);
            if (fileCS != actualCS)
            {
                return false;
            }
            UInt64 flag = Util.Uint64FromBytes(buf, SVF);
            if (flag != SECTOR_VALID_FLAG)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function is used to calculate the checksum as a sum of all of the bytes in a sector.
        /// </summary>
        /// <param name="buf">The byte array buffer to calculate the checksum on the contained bytes in.</param>
        /// <param name="startAt">The index into the byte array to start calculating checksum.</param>
        /// <param name="size">The size of the buffer, which is the number of valid bytes within the buffer that can be used to calculate a checksum.</param>
        /// <returns>A 64 bit integer that is a sum of all of the applicable bytes of buf.</returns>
        private UInt64 CalculateChecksum(Byte[] buf, UInt64 startAt, UInt64 size)
        {
            UInt64 sum = 0;
            for (UInt64 i = startAt; i < (startAt + (size)); i++)
            {
                // This is a plain byte sum. At most SD*255 is added, so it cannot overflow a
                // UInt64. Because the sum ignores order, reordered bytes still pass the check.
                sum += buf[i];
            }
            return sum;
        }

        /// <summary>
        /// This function is used to take a snapshot of the first sector and stash it off into another location.
        /// This function always overwrites sector 1 of the power fail safe file.
        /// The checksum and valid flag of sector 0 are then cleared until the sector is rewritten.
        /// </summary>
        private void BackupSector0()
        {
            // The order of steps matters. The snapshot goes to sector 1 before sector 0 is
            // invalidated, so at every moment at least one tracking sector validates.
            byte[] ta0 = new byte[SS];
            SetBuffer(ref ta0, 0);
            ReadSectors(ref ta0, 0, ta0.Length, sector0);
            WriteSectors(ta0, 0, ta0.Length, sector1);
            Int32 idx = CS;
            // Each append writes 8 zero bytes, first into the checksum field and then into the
            // valid flag field.
            Util.AppendUint64(ta0, 0x00000000, ref idx);
            Util.AppendUint64(ta0, 0x00000000, ref idx);
            WriteSectors(ta0, 0, ta0.Length, sector0); // Sector 0 updates with single sector write.
        }

        /// <summary>
        /// This function is used to update the first sector of the PF Safe File within its array of structured buffer
        /// and eventually flush it to the file system via a sector update.
        /// </summary>
        private void UpdateSector0()
        {
            byte[] buf = new byte[SS];
            SetBuffer(ref buf, 0);
            // Append the new data from selected class members, then calculate the checksum and finally append it too.
            Int32 idx = 0;
            Util.AppendUint64(buf, nxtInSector, ref idx);
            Util.AppendUint64(buf, nxtIn, ref idx);
            // Each call counts one new entry of entrySize bytes. It must therefore run exactly
            // once per written entry, after the entry data is on disk.
            numEntries++;
            availFileSpace = availFileSpace - entrySize;
            // For example, with entryStoreSize=1024 and availFileSpace=768, percentFull is
            // 256/1024*100 = 25.
            percentFull = ((entryStoreSize - availFileSpace) / (double)entryStoreSize) * 100.0F;
            Util.AppendUint64(buf, numEntries, ref idx);
            Util.AppendUint64(buf, availFileSpace, ref idx);
            Util.AppendDouble(buf, percentFull, ref idx);
            Util.AppendUint64(buf, actFileSize, ref idx);
            Util.AppendUint64(buf, numSectors, ref idx);
            Util.AppendUint64(buf, powerFailOvrhd, ref idx);
            Util.AppendUint64(buf, entryStoreSize, ref idx);
            Util.AppendUint64(buf, startOffset, ref idx);
            Util.AppendUint64(buf, endOffset, ref idx);
            idx = CS;
            Util.AppendUint64(buf, CalculateChecksum(buf, 0, SD), ref idx);
            Util.AppendUint64(buf, SECTOR_VALID_FLAG, ref idx);
            // Flush final buffer version of Sector 0 to File System
            WriteSectors(buf, 0, buf.Length, sector0); // Sector 0 updates with single sector write.
        }

        /// <summary>
        /// This function is used to write out a given entry (byte array buffer) to the PF Safe File, taking care to
        /// creat a backup of the first sector in the event a crash occurs in the middle of this operation, along with a
        /// full update of the PF Safe File first sector in the destination file system file.
        /// </summary>
        /// <param name="buf">The byte array buffer containing an entry to write out to the destination PF Safe File.</param>
        private void WriteEntry(byte[] buf)
        {
            byte[] ta;

            BackupSector0();

            // When both values are equal, the insertion point is sector-aligned. No earlier bytes
            // share the target sector, so none need to be preserved.
            if (nxtInSector == nxtIn)
            {
                // The buffer is rounded up to whole sectors. With SS=512 and a 700-byte entry,
                // numMsgSectors=1 and bytesLeftOver=188, so two sectors are written.
                if (numMsgSectors == 0)
                {
                    ta = new byte[SS];
                }
                else if (bytesLeftOver == 0)
                {
                    ta = new byte[numMsgSectors * SS];
                }
                else
                {
                    ta = new byte[(numMsgSectors + 1) * SS];
                }
                // nxtIn moves forward before the write. The write therefore targets
                // this_nxtInSector, which holds the position captured before the move.
                nxtIn = nxtIn + entrySize;
                nxtInSector = ((nxtIn / SS) * SS);
                SetBuffer(ref ta, 0);

                try
                {
                    buf.CopyTo(ta, 0);
                }
                catch (Exception)
                {
                    hResult = (int)PFSafeFileError.BAD_COPYTO;
                    hResultText = "Exception occurred when attempting CopyTo in WriteMessage-1.";
                }
                WriteSectors(ta, 0, ta.Length, this_nxtInSector);
            }
            else
            {
                // The entry can spill into more than just numMsgSectors+1 sectors depending on whether or not bytesLeftOver fits in the rest of the current sector.
                // Have to get nxtInSector sector in order to copy the portion that doesn't spill over.
                byte[] buf2 = new byte[SS];
                // Whole sectors are rewritten, so the partly filled current sector is read first
                // to keep the bytes of earlier entries.
                ReadSectors(ref buf2, 0, buf2.Length, nxtInSector);
                // For example, with SS=512, nxtInSector=1024 and nxtIn=1100, lastMsgBytes is 76
                // and bytesLeftToNextSector is 436.
                UInt64 lastMsgBytes = (nxtIn - nxtInSector);
                UInt64 bytesLeftToNextSector = (SS - lastMsgBytes);

                // The buffer must span from the start of the current sector to the end of the
                // sector that the entry finishes in, so one extra sector is added when the tail
                // does not fit.
                if (numMsgSectors == 0)
                {
                    if (entrySize <= bytesLeftToNextSector)
                    {
                        ta = new byte[SS];
                    }
                    else
                    {
                        ta = new byte[SS * 2];
                    }
                }
                else if (bytesLeftOver == 0)
                {
                    ta = new byte[(numMsgSectors + 1) * SS];
                }
                else if (bytesLeftOver <= bytesLeftToNextSector)
                {
                    ta = new byte[(numMsgSectors + 1) * SS];
                }
                else
                {
                    ta = new byte[(numMsgSectors + 2) * SS];
                }
                nxtIn = nxtIn + entrySize;
                nxtInSector = ((nxtIn / SS) * SS);
                SetBuffer(ref ta, 0);

                try
                {
                    buf2.CopyTo(ta, 0);
                }
                catch (Exception)
                {
                    hResult = (int)PFSafeFileError.BAD_COPYTO;
                    hResultText = "Exception occurred when attempting CopyTo in WriteMessage-2.";
                }

                try
                {
                    // The new entry is placed directly after the existing bytes of the current
                    // sector.
                    buf.CopyTo(ta, (int)lastMsgBytes);
                }
                catch (Exception)
                {
                    hResult = (int)PFSafeFileError.BAD_COPYTO;
                    hResultText = "Exception occurred when attempting CopyTo in WriteMessage-3.";
                }
                WriteSectors(ta, 0, ta.Length, this_nxtInSector);
            }
            // The tracker is updated last. A crash before this point leaves sector 1 holding the
            // pre-write state, and open falls back to it.
            UpdateSector0();
        }

        /// <summary>
        /// This function is used to consolidate the computation of the entry placement variables.
        /// </summary>
        /// <param name="buf">The byte array buffer containing an entry to write out to the destination PF Safe File.</param>
        private void CalculateEntryPlacementHelpers(Byte[] buf)
        {
            // These values must be computed before Write checks the bound and before WriteEntry
            // moves nxtIn. this_nxtInSector and this_nxtIn keep the positions from before the
            // move.
            entrySize = (UInt64)(buf.Length);
            numMsgSectors = entrySize / SS;
            bytesLeftOver = entrySize % SS;
            this_nxtInSector = nxtInSector;
            this_nxtIn = nxtIn;
        }

        // Interface Functions
        /// <summary>
        /// This function is used to retrieve any result of an operation or
        /// constructor that has been done to a PF Safe File object that can
        /// be indicated with either a 32 bit value, or textually with a string value.
        /// </summary>
        /// <param name="hrWin32">
        /// If true, then hResult is a WIN32 specific error result code.
        /// </param>
        /// <param name="hrText">
        /// A readable string indicating the result of an operation in text form.
        /// </param>
        /// <returns>
        /// A 32 bit value indicating success (0) or failure (non zero).
        /// </returns>
        public int HRESULT(out bool hrWin32, out string hrText)
        {
            // The result reflects the last step that set it. A successful Write does not reset an
            // earlier error.
            hrWin32 = hResultWin32;
            hrText = hResultText;
            return hResult;
        }

        /// <summary>
        /// This function is used to retrieve the current percent full value which indicates the amount of space used in the
        /// PF Safe File for data entries.
        /// </summary>
        /// <returns>A double precision floating point value indicating the percent of entry store currently filled.</returns>
        public double GetPercentFull()
        {
            return percentFull;
        }

        /// <summary>
        /// This function is used to retrieve the maximum size in bytes of the entry store portion of the PF Safe File.
        /// </summary>
        /// <returns>A 64 bit unsigned integer value indicative of the maximum byte size of the PF Safe Files entry store.</returns>
        public UInt64 GetEntryStoreSize()
        {
            return entryStoreSize;
        }

        /// <summary>
        /// This function is used to retrieve the amount of space used by the entries to the data store of the PF Safe File.
        /// </summary>
        /// <returns>A 64 bit unsigned integer value indicative of the byte size of the PF Safe Files entry store currently used.</returns>
        public UInt64 GetBytesInUse()
        {
            return (entryStoreSize - availFileSpace);
        }

        /// <summary>
        /// This function is used to write a byte array buffer to a PF Safe File.  If no space is available, the function immediately
        /// returns a false code without writing anything to the PF Safe File.
        /// </summary>
        /// <param name="buf">The byte array buffer of information to write to the PF Safe File.</param>
        /// <returns>Boolean true upon success, or false upon misuse or end of data store copy condition.</returns>
        public Boolean Write(byte[] buf)
        {
            CalculateEntryPlacementHelpers(buf);
            // There is no wrap-around at this point. An entry that would end past endOffset is
            // refused, and nothing is written or backed up.
            if ((nxtIn + entrySize) > endOffset)
            {
                return false;
            }
            WriteEntry(buf);
            return true;
        }

        /// <summary>
        /// This function is used to read a byte array buffer from a PF Safe File.  It allocates and returns it at same time.
        /// </summary>
        /// <param name="ba">The byte array buffer of information to return from the PF Safe File.</param>
        /// <returns>Boolean true if there is something in the Power Fail Safe File, false if not.</returns>
        public Boolean Read(out Byte[] ba)
        {
            ba = null;
            // An empty store returns false with ba null.
            if (numEntries == 0)
            {
                return false;
            }
            if (nxtInSector == nxtIn)
            {
                ba = new byte[nxtInSector - (SS * 2)];
            }
            else
            {
                // Whole sectors are read, as unbuffered I/O needs, and only the stored entry bytes
                // are handed back.
                byte[] sectors = new byte[nxtInSector - SS];
                ReadSectors(ref sectors, 0, sectors.Length, startOffset);
                ba = new byte[nxtIn - (SS * 2)];
                Array.Copy(sectors, ba, ba.Length);
                return true;
            }
            // Data is read from startOffset, which is immediately after the two tracking sectors.
            ReadSectors(ref ba, 0, ba.Length, startOffset);
            return true;
        }

        /// <summary>
        /// This function reinitializes the PF Safe File, discarding all of its entries.
        /// </summary>
        public void Clear()
        {
            // This rebuilds the tracker from the current actFileSize. Old entry bytes stay on disk
            // but can no longer be reached.
            InitPFSafeFile();
        }

        /// <summary>
        /// This function deletes the current PF File as well as the Member variables.
        /// </summary>
        public void Delete()
        {
            // After this call the tracking fields are zero, so Write and Read work from an empty
            // layout and the file is gone.
            loader.Close();
            loader.Delete();
            nxtIn = nxtInSector = 0;
            numEntries = 0;
            availFileSpace = 0;
            actFileSize = 0;
            numSectors = 0;
            percentFull = 0;
            powerFailOvrhd = 0;
            entryStoreSize = 0;
            startOffset = endOffset = 0;
        }

        /// <summary>
        /// This function closes any interface to a PF Safe File.
        /// </summary>
        public void Close()
        {
            // Only the loader is closed. fs came from the loader and is not used after this call.
            loader.Close();
        }

        public UnmanagedFileLoader Loader()
        {
            return loader;
        }
    }
}
