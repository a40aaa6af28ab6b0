/*
 * Writes one chunk of uploaded bytes into a file under a path built by Util.MakePath, for users
 * with the ADMIN permission. Execute first checks that Filename is a single plain name and that
 * any DirectoryName is relative with no ".." segment. It then creates the directory if needed,
 * opens the file and writes Size bytes of Data at Offset. The bytes travel in XML as a Base64 Data
 * attribute beside the name, directory, offset and size.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using System.IO;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Writes an uploaded file to the server, optionally into a given directory.
    /// This class supports both single file uploads (Offset = 0 and Size = file size) and multi-part uploads (Offset and Size 
    /// fields indicate the size and location of this chunk in the file)
    /// </summary>
    public class UploadFileCommand : Command
    {
        public string Filename;
        public string DirectoryName;
        public int    Offset;
        public byte[] Data;
        public int    Size;

        public UploadFileCommand(string filename, int offset, byte[] data, int size) : base()
        {
            Filename = filename;
            Offset = offset;
            Data = data;
            Size = size;
        }
        public UploadFileCommand(string filename, string directory, int offset, byte[] data, int size) : base()
        {
            Filename = filename;
            DirectoryName = directory;
            Offset = offset;
            Data = data;
            Size = size;
        }

        public UploadFileCommand(XmlElement elem) : base(elem)
        {
            Filename = elem.GetAttribute("Filename");
            // A missing Directory attribute reads as an empty string, which Execute treats the
            // same as no directory.
            DirectoryName = elem.GetAttribute("Directory");
            Offset = Int32.Parse(elem.GetAttribute("Offset"), CultureInfo.InvariantCulture);
            Data = Convert.FromBase64String(elem.GetAttribute("Data"));
            Size = Int32.Parse(elem.GetAttribute("Size"), CultureInfo.InvariantCulture);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement child = base.Export(doc);

            child.SetAttribute("Type", "UploadFileCommand");
            child.SetAttribute("Filename", Filename);
            child.SetAttribute("Directory", DirectoryName);
            child.SetAttribute("Offset", Offset.ToString(CultureInfo.InvariantCulture.NumberFormat));
            child.SetAttribute("Data", Convert.ToBase64String(Data));
            child.SetAttribute("Size", Size.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return child;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, SELLELIN.valreNo.EditModel.Security.Permission.ADMIN.Name);
        }

        public override CommandResponse Execute(string username, Config config)
        {
            string filePath ;
            // For example, "report.txt" in "logs/daily" passes. A Filename of ".." or "a/b", or a
            // DirectoryName of "../x", "a/../b" or a rooted path, returns Failure before anything
            // touches the disk.
            if (!IsPlainFileName(Filename) || (!String.IsNullOrEmpty(DirectoryName) && !IsRelativeWithoutParent(DirectoryName)))
            {
                SystemLog.Warn("# UploadFileCommand failed - invalid file name or directory: " + DirectoryName + "/" + Filename);
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
            }
            if (String.IsNullOrEmpty(DirectoryName))
            {
                filePath = Util.MakePath(Filename);
            }
            else
            {
                string dirPath = Util.MakePath(DirectoryName);
                // Create the directory before we attempt to upload the file, otherwise, attempting to open a non-existant
                // directory will produce a FileNotFoundException
                System.IO.Directory.CreateDirectory(dirPath);
                filePath = dirPath + "/" + Filename;
            }

            // Offset 0 uses Create, which truncates an existing file, while any other offset uses
            // OpenOrCreate so earlier chunks stay. The chunk at Offset 0 must therefore be sent
            // first, or it wipes what later chunks wrote.
            using (FileStream file = new FileStream(filePath, Offset == 0 ? System.IO.FileMode.Create : System.IO.FileMode.OpenOrCreate))
            {
                // Write this file chunk to the specified directory at the specified offset
                file.Seek(Offset, System.IO.SeekOrigin.Begin);
                // Size may be smaller than Data.Length, but a Size larger than the buffer makes
                // Write throw.
                file.Write(Data,0,Size);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        private static bool IsPlainFileName(string name)
        {
            // Rejects empty names, the two dot entries and anything containing either separator,
            // so the name cannot leave the chosen directory.
            if (String.IsNullOrEmpty(name) || name == "." || name == "..") return false;
            if (name.IndexOfAny(new char[] { '/', '\\' }) >= 0) return false;
            return !Path.IsPathRooted(name);
        }

        private static bool IsRelativeWithoutParent(string path)
        {
            if (Path.IsPathRooted(path)) return false;
            // Splits on both separators, so ".." is caught whichever style the client used; "."
            // and empty segments are allowed.
            foreach (string part in path.Split('/', '\\'))
            {
                if (part == "..") return false;
            }
            return true;
        }
    }


}
