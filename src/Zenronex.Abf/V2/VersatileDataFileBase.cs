/*
 * Opens a file as a FileStream and keeps the path, access and sharing it used, so a second stream
 * can be built over the same handle. Access is read-only only when an existing file is opened
 * read-only. Read-only streams let others read the file; writable ones share nothing.
 */
namespace Zenronex.Abf.V2
{
    using System.IO;

public class VersatileDataFileBase : FileStream
    {
        protected string filePath;
        protected FileAccess fileAccess;
        protected FileShare fileShare;
        protected bool isReadonly;

        public VersatileDataFileBase(string filePath, FileMode fileMode, bool isReadOnly)
            : base(filePath, fileMode, fileMode == FileMode.Open & isReadOnly ? FileAccess.Read : FileAccess.ReadWrite, isReadOnly ? FileShare.Read : FileShare.None)
        {
            this.filePath = filePath;
            this.isReadonly = isReadOnly;
            this.fileAccess = fileMode == FileMode.Open & isReadOnly ? FileAccess.Read : FileAccess.ReadWrite;
            this.fileShare = isReadOnly ? FileShare.Read : FileShare.None;
        }

        /// <summary>
        /// Wraps vdf's handle with vdf's access and seeks to vdf's position, so reading carries on
        /// from there.
        /// </summary>
        public VersatileDataFileBase(VersatileDataFileBase vdf)
            : base(vdf.SafeFileHandle, vdf.fileAccess)
        {
            this.filePath = vdf.filePath;
            this.isReadonly = vdf.isReadonly;
            this.fileAccess = vdf.fileAccess;
            this.fileShare = vdf.fileShare;
            this.Seek(vdf.Position, SeekOrigin.Begin);
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
        }

    }
}
