/*
 * Checks the FTP client against the test server. One connection uploads a document under a
 * temporary name into a recipient/sender folder pair and renames it. A second connection walks the
 * folders, then downloads and deletes the file by its full path. A closed port is expected to time
 * out. Every test opens and disposes its own client through Connect, and fresh names from
 * Servers.NewName keep runs apart.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CYLEZO.TransportAccess.Ftp;
using Xunit;

namespace Transport.Tests
{
    public class FtpTests
    {
        /// <summary>
        /// Defaults to the server's FTP port; passing another port lets a test aim at one where
        /// nothing listens.
        /// </summary>
        internal static IFtpClient Connect(int port = Servers.Ftp)
        {
            // As the FTP service passes FtpOptions: no proxy host, so no proxy.
            return FtpClientFactory.CreateFtpClient("FTP", Servers.Host, port, Servers.User, Servers.Password, null, string.Empty, 0, null, null);
        }

        [Fact]
        public void UploadedDocumentIsListedDownloadedAndDeleted()
        {
            // Fresh names give a new recipient folder each run, so the listings below can demand
            // exactly one sender folder and one file.
            string recipient = Servers.NewName(), sender = Servers.NewName();
            var content = Encoding.UTF8.GetBytes("document " + recipient);

            // The sending side: into <recipient>/<sender>, created on the way, then released by the rename.
            using (var client = Connect())
            {
                client.ChangeDirectoryMultiPath(recipient + "/" + sender);
                client.UploadFile(new MemoryStream(content), "doc.dmd.transp");
                client.Rename("doc.dmd.transp", "doc.dmd");
            }

            // The receiving side, walking the folders as the scan does.
            using (var client = Connect())
            {
                client.ChangeDirectory(recipient, true);
                Assert.Equal(sender, Assert.Single(client.GetDirectoryList()).Name);
                client.ChangeDirectory(sender, false);
                var file = Assert.Single(client.GetFilesList());
                Assert.Equal("doc.dmd", file.Name);
                // FullName must be rooted at the server root, '/' + recipient + '/' + sender +
                // '/doc.dmd', whatever folder is current.
                Assert.Equal("/" + recipient + "/" + sender + "/doc.dmd", file.FullName);
                client.ChangeDirectoryUp();
                Assert.Equal(sender, Assert.Single(client.GetDirectoryList()).Name);

                // FullName stays valid from another folder.
                client.ChangeDirectory(Servers.NewName(), true);
                Assert.Equal(content.Length, client.GetFileSize(file.FullName));
                var target = new MemoryStream();
                client.DownloadFile(file.FullName, target);
                // The download must leave the target stream at its end, so Length equals Position
                // before ToArray checks the bytes.
                Assert.Equal(target.Length, target.Position);
                Assert.Equal(content, target.ToArray());
                client.DeleteFile(file.FullName);

                client.ChangeDirectoryMultiPath("/" + recipient + "/" + sender);
                Assert.Empty(client.GetFilesList());
            }
        }

        [Fact]
        public void UnreachableHostFails()
        {
            // Dispose sits inside the lambda so a client that did connect is still closed; the
            // exception is expected from the connect itself.
            Assert.Throws<TimeoutException>(() => Connect(Servers.ClosedPort()).Dispose());
        }
    }
}
