/*
 * Implements the IFtpClient commands on an already connected FluentFTP client. The working
 * directory at construction becomes root. current tracks the directory against which later
 * listing, upload and rename calls resolve their names. Changing into a folder creates it when
 * missing, so walking a path builds the whole tree. A download that returns false or an upload
 * that returns Failed is turned into an IOException.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CYLEZO.FtpAccess;
using FluentFTP;

namespace CYLEZO.TransportAccess.Ftp
{
    /// <summary>
    /// IFtpClient on a FluentFTP session. The current directory is kept here as an absolute path
    /// and every command names its file or folder by that path, so "up" needs no "..".
    /// </summary>
    internal class FtpTransportClient : IFtpClient
    {
        private readonly FtpClient client;
        private readonly string root;
        private string current;

        public FtpTransportClient(FtpClient client)
        {
            this.client = client;
            root = current = client.GetWorkingDirectory();
        }

        private static string Combine(string directory, string name)
        {
            // Trailing slashes are trimmed so the join has exactly one. Combine("/in/", "a") and
            // Combine("/in", "a") both give "/in/a", and a root of "/" gives "/a".
            return directory.TrimEnd('/') + "/" + name;
        }

        public void ChangeDirectory(string name, bool fromRoot)
        {
            // With fromRoot, the name is resolved against the starting directory instead of
            // current.
            var path = Combine(fromRoot ? root : current, name);
            if (!client.DirectoryExists(path))
                client.CreateDirectory(path);
            client.SetWorkingDirectory(path);
            current = path;
        }

        public void ChangeDirectoryUp()
        {
            // Example: "/in/out" gives slash 3 and becomes "/in". "/in" gives slash 0 and becomes
            // "/", and so does "/" itself (slash −1).
            var slash = current.TrimEnd('/').LastIndexOf('/');
            current = slash <= 0 ? "/" : current.Substring(0, slash);
            client.SetWorkingDirectory(current);
        }

        public void ChangeDirectoryMultiPath(string path)
        {
            // A leading slash or backslash makes only the first segment start from root; later
            // segments chain from current. For example, "\a/b" goes to root/a and then root/a/b,
            // creating each if absent. An empty path, or one of only separators, changes nothing.
            var fromRoot = path.StartsWith("/") || path.StartsWith("\\");
            foreach (var name in path.Split(new[] { '/', '\\' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                ChangeDirectory(name, fromRoot);
                fromRoot = false;
            }
        }

        private IEnumerable<RemoteFile> List(FtpObjectType type)
        {
            // ToList fixes FullName to the current directory at call time, so a later directory
            // change cannot alter the returned paths.
            return client.GetListing(current)
                .Where(item => item.Type == type)
                .Select(item => new RemoteFile { Name = item.Name, FullName = Combine(current, item.Name) })
                .ToList();
        }

        public IEnumerable<RemoteFile> GetDirectoryList()
        {
            return List(FtpObjectType.Directory);
        }

        public IEnumerable<RemoteFile> GetFilesList()
        {
            return List(FtpObjectType.File);
        }

        public long GetFileSize(string fullName)
        {
            return client.GetFileSize(fullName);
        }

        public void DownloadFile(string fullName, Stream target)
        {
            if (!client.DownloadStream(target, fullName))
                throw new IOException(string.Format("Не вдалося завантажити файл '{0}' з ftp-сервера", fullName));
        }

        public void DeleteFile(string fullName)
        {
            client.DeleteFile(fullName);
        }

        public void UploadFile(Stream data, string remoteName)
        {
            // Overwrite replaces any remote file that already has the same name in current.
            if (client.UploadStream(data, Combine(current, remoteName), FtpRemoteExists.Overwrite) == FtpStatus.Failed)
                throw new IOException(string.Format("Не вдалося передати файл '{0}' на ftp-сервер", remoteName));
        }

        public void Rename(string fromName, string toName)
        {
            client.Rename(Combine(current, fromName), Combine(current, toName));
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
