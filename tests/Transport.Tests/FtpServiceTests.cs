using System.IO;
using System.ServiceModel;
using System.Text;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using Xunit;

namespace Transport.Tests
{
    /// <summary>ServiceTransportFtp.exe under mono-service beside the test server, with the test FTP server.</summary>
    [Collection("server")]
    public class FtpServiceTests
    {
        private const string Fetch = "Помилка при завантаженні даних з файлового сервера";
        private readonly ServerFixture fixture;

        public FtpServiceTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>As the server sends a document to an organization whose channel is ftp.</summary>
        private static void SendDocument(string name, byte[] message, byte[] document, string sender, string target)
        {
            DocumentSender.SendDocument(message, new MemoryStream(document), "document.txt", new OrganizationView { UID = sender },
                new OrganizationView { UID = target, TransportChannel = "ftp" }, name);
        }

        /// <summary>As another installation's FTP service puts a package for the owner from the sender.</summary>
        private void Receive(string name, byte[] package)
        {
            using (var client = FtpTests.Connect())
            {
                client.ChangeDirectoryMultiPath(fixture.Owner.UID + "/" + fixture.Sender.UID);
                client.UploadFile(new MemoryStream(package), name + ".transp");
                client.Rename(name + ".transp", name);
            }
        }

        [Fact]
        public void SendDocumentUploadsThePackageIntoTheTargetsFolderForTheSender()
        {
            using (fixture.Start("ServiceTransportFtp", ("TimerFtp", "1")))
            {
                string name = Servers.NewName(), sender = Servers.NewName(), target = Servers.NewName();
                byte[] message = ServerFixture.Ticket(name), document = Encoding.UTF8.GetBytes("document " + name);
                SendDocument(name, message, document, sender, target);

                // Unregistered organizations: the scan leaves the folder alone.
                using (var client = FtpTests.Connect())
                {
                    client.ChangeDirectoryMultiPath(target + "/" + sender);
                    var file = Assert.Single(client.GetFilesList());
                    Assert.Equal(name + ".dmd", file.Name);
                    var package = new MemoryStream();
                    client.DownloadFile(file.FullName, package);
                    var files = ServerFixture.Unzip(package.ToArray());
                    Assert.Equal(message, files["transportMessage"]);
                    Assert.Equal(document, files["document.txt"]);
                }
            }
        }

        [Fact]
        public void ScannedPackageGoesToTheServerAndOneWithoutTransportMessageIsRefused()
        {
            using (var service = fixture.Start("ServiceTransportFtp", ("TimerFtp", "1")))
            {
                fixture.ServerRefuses(Receive);
                var other = fixture.ServiceRefuses(service, Receive, Fetch, "FTP");
                // Taken from the FTP server all the same; the download stays in BigFiles.
                Assert.True(File.Exists(Path.Combine(fixture.BigFiles, other)));
                using (var client = FtpTests.Connect())
                {
                    client.ChangeDirectoryMultiPath(fixture.Owner.UID + "/" + fixture.Sender.UID);
                    Assert.Empty(client.GetFilesList());
                }

                // SIGTERM (as the ServiceController stand-in stops it) ends the process.
                service.Stop();
            }
        }

        [Fact]
        public void UnreachableFtpHostIsReported()
        {
            using (var service = fixture.Start("ServiceTransportFtp", ("TimerFtp", "1"), ("FtpPort", Servers.ClosedPort().ToString())))
            {
                var last = ServerFixture.LastJournalEntry();
                Assert.True(ServerFixture.Journaled(last, Fetch, "TimeoutException"));

                // The caller gets a fault; the service's error handler writes the error to the journal and the event log.
                var name = Servers.NewName();
                Assert.ThrowsAny<FaultException>(() => SendDocument(name, ServerFixture.Ticket(name), new byte[1], "sender", "target"));
                var error = "Помилка при завантаженні документа '" + name + ".dmd.transp' на ftp-сервер";
                Assert.True(ServerFixture.Journaled(last, error, "TimeoutException"));
                Assert.Contains(error, service.EventLog());
            }
        }
    }
}
