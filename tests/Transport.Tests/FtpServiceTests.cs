using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using CmsFileFormat;
using CYLEZO.ClientService;
using CYLEZO.Tests;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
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

        /// <summary>A signed ticket the owner gets from the sender, as the sender's server makes it.</summary>
        private byte[] TicketWithSign(TicketMessage ticket, SignerInfo signer = null, X509Certificate certificate = null)
        {
            var generator = new MessageGenerator { Type = TransportMessage.TicketWithSign, Sender = fixture.Sender.UID, Receiver = fixture.Owner.UID, Document = ticket };
            if (signer != null)
            {
                generator.AddSignerInfo(signer.GetEncoded());
                generator.AddSignerCertificate(certificate.GetEncoded());
            }
            return generator.GenerateTransportMessage(true, false);
        }

        /// <summary>Waits for the server's answer in the sender's folder, takes it away and gives its transport message.</summary>
        private TransportMessage Answer()
        {
            using (var client = FtpTests.Connect())
            {
                client.ChangeDirectoryMultiPath(fixture.Sender.UID + "/" + fixture.Owner.UID);
                Assert.True(ServerProcess.Wait(() => client.GetFilesList().Any(f => !f.Name.EndsWith(".transp")), 30), "No answer");
                var file = client.GetFilesList().First(f => !f.Name.EndsWith(".transp"));
                var package = new MemoryStream();
                client.DownloadFile(file.FullName, package);
                client.DeleteFile(file.FullName);
                return TransportMessage.GetInstacne(Asn1Object.FromByteArray(ServerFixture.Unzip(package.ToArray())["transportMessage"]));
            }
        }

        [Fact]
        public void TicketsAreSignedWithTheTechnicalCardAndASignedTicketIsChecked()
        {
            using (fixture.Start("ServiceTransportFtp", ("TimerFtp", "1")))
            {
                // A signed ticket for a card the owner does not have: the server's error ticket goes back signed by its card.
                var last = ServerFixture.LastJournalEntry();
                var number = Servers.NewName();
                var ticket = new TicketMessage
                {
                    DocumentId = new DocumentId { Number = number },
                    StatusInfo = new TicketStatusInfo { Code = TicketStatus.Ok, Message = string.Empty, Occurred = DateTime.UtcNow }
                };
                Receive(Servers.NewName() + ".dmd", ServerFixture.Zip(("transportMessage", TicketWithSign(ticket))));
                var answer = Answer();
                Assert.Equal(TransportMessage.TicketWithSign, answer.Type);
                var signed = new CmsSignedData(answer.Content.GetEncoded());
                var signer = signed.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single().ToSignerInfo();
                var certificate = signed.GetCertificates().EnumerateMatches(null).Cast<X509Certificate>().Single();
                Assert.Equal("C=UA,O=Owner,CN=Technical", certificate.SubjectDN.ToString());
                Assert.Equal(5, DocumentCardClient.CheckSignatureByDocumentContent(signer.GetEncoded(), certificate.GetEncoded()));

                // That ticket, as the sender would send it with the signature of its card, passes the check: the
                // answer is again that the card is not known. With its signature damaged it is refused and answered so.
                var answered = (TicketMessage)DocumentFactory.GetDocumentFromMessage(answer, false);
                Receive(Servers.NewName() + ".dmd", ServerFixture.Zip(("transportMessage", TicketWithSign(answered, signer, certificate))));
                Assert.Equal(TicketStatus.GeneralError, ((TicketMessage)DocumentFactory.GetDocumentFromMessage(Answer(), false)).StatusInfo.Code);
                var damaged = new SignerInfo(signer.SignerID, signer.DigestAlgorithm, signer.AuthenticatedAttributes, signer.DigestEncryptionAlgorithm,
                    new DerOctetString(new byte[66]), null);
                Receive(Servers.NewName() + ".dmd", ServerFixture.Zip(("transportMessage", TicketWithSign(answered, damaged, certificate))));
                Assert.Equal(TicketStatus.WrongSignature, ((TicketMessage)DocumentFactory.GetDocumentFromMessage(Answer(), false)).StatusInfo.Code);
                var wrong = string.Format("Квитанція до документа № '{0}' має невірний підпис", number);
                Assert.Contains(LogClient.GetLogMessageList(), m => m.Id > last && m.Text.Contains(wrong));

                // A PIN the card refuses: the journal says so, and the ticket goes unsigned.
                var pin = Path.Combine(fixture.Cards, "technical", "pin");
                File.WriteAllText(pin, "4321");
                try
                {
                    Receive(Servers.NewName() + ".dmd", ServerFixture.Zip(("transportMessage", TicketWithSign(ticket))));
                    Assert.Equal(TransportMessage.Ticket, Answer().Type);
                    Assert.Contains(LogClient.GetLogMessageList(), m => m.Id > last && m.Text.Contains("буде відправлено квитанцію без підпису"));
                }
                finally
                {
                    File.WriteAllText(pin, "1234");
                }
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
