using System;
using System.Collections.Generic;
using System.IO;
using CYLEZO.FtpAccess;

namespace CYLEZO.TransportAccess.Ftp
{
    /// <summary>
    /// A connected FTP session that keeps a current directory. Paths of RemoteFile.FullName are
    /// absolute, so they stay valid after the directory changes.
    /// </summary>
    public interface IFtpClient : IDisposable
    {
        /// <summary>
        /// Goes into the folder name, from the login directory when fromRoot is set, else from the
        /// current directory; a missing folder is created.
        /// </summary>
        void ChangeDirectory(string name, bool fromRoot);

        void ChangeDirectoryUp();

        /// <summary>
        /// Goes down a path such as "a/b" from the current directory (from the login directory when
        /// it starts with a slash), creating the folders that are missing.
        /// </summary>
        void ChangeDirectoryMultiPath(string path);

        /// <summary>Subfolders of the current directory.</summary>
        IEnumerable<RemoteFile> GetDirectoryList();

        /// <summary>Files of the current directory.</summary>
        IEnumerable<RemoteFile> GetFilesList();

        long GetFileSize(string fullName);

        /// <summary>Writes the file into target, leaving target positioned at its end.</summary>
        void DownloadFile(string fullName, Stream target);

        void DeleteFile(string fullName);

        /// <summary>Uploads data into the current directory under remoteName, replacing a file of that name.</summary>
        void UploadFile(Stream data, string remoteName);

        /// <summary>Renames a file of the current directory.</summary>
        void Rename(string fromName, string toName);
    }
}
