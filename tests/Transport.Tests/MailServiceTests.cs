/*
 * Tests ServiceMail running next to the fixture's server, in both directions. In one direction the
 * server hands the service a document, and the service mails a zipped package to the target
 * address. In the other, packages mailed in over SMTP are picked up by the service's scan and
 * either passed to the server or refused. Each test starts the service with values that override
 * its options and stops it when the using block ends. Journal checks count only entries whose id
 * is greater than the last id read before the action.
 */
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.TransportAccess.Mail;
using MailKit.Net.Pop3;
using MailKit.Security;
using MimeKit;
using Xunit;

namespace Transport.Tests
{
    /// <summary>ServiceMail.exe under mono-service beside the test server, with the test mail servers.</summary>
    [Collection("server")]
    public class MailServiceTests
    {
        /// <summary>
        /// Start of the journal text the service writes when reading from the mail server fails;
        /// Journaled matches entries with StartsWith on it.
        /// </summary>
        private const string Fetch = "Помилка при завантаженні даних з поштового сервера";
        private readonly ServerFixture fixture;

        public MailServiceTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>As the server sends a document to an organization whose channel is smtp.</summary>
        private static void SendDocument(string name, byte[] message, byte[] document)
        {
            // The target has no UID, only the smtp channel and the test mailbox address, so the
            // address decides where the package goes.
            DocumentSender.SendDocument(message, new MemoryStream(document), "document.txt", new OrganizationView { UID = "sender" },
                new OrganizationView { TransportChannel = "smtp", Email = Servers.Address }, name);
        }

        /// <summary>As another installation's mail service sends a package.</summary>
        private static void Receive(string name, byte[] package)
        {
            // The subject is the package name plus " (Документ)", the same form the first test
            // expects from the service's own mail.
            SmtpClient.SendMessage(Servers.Output(name + " (Документ)"), name, new MemoryStream(package));
        }

        [Fact]
        public void SendDocumentMailsThePackageToTheTargetAddress()
        {
            // Receiving is off (a negative interval), so the mail stays for this test to read.
            using (fixture.Start("ServiceMail", ("ScanInterval", "-1"), ("EMail", "transport@127.0.0.1")))
            {
                var name = Servers.NewName();
                // Ticket uses the name as its sender UID, so each run's message bytes differ and
                // can be compared with what arrives.
                byte[] message = ServerFixture.Ticket(name), document = Encoding.UTF8.GetBytes("document " + name);
                SendDocument(name, message, document);

                MimeMessage mail = null;
                using (var pop3 = new Pop3Client())
                {
                    pop3.Connect(Servers.Host, Servers.Pop3, SecureSocketOptions.None);
                    pop3.Authenticate(Servers.User, Servers.Password);
                    // The loop stops at the first message with the expected subject because mail
                    // is then no longer null. That message is deleted so the shared mailbox does
                    // not collect old packages.
                    for (var i = 0; i < pop3.Count && mail == null; i++)
                        if (pop3.GetMessage(i).Subject == name + ".dmd (Документ)")
                        {
                            mail = pop3.GetMessage(i);
                            pop3.DeleteMessage(i);
                        }
                    // Disconnecting with quit set ends the POP3 session properly, which is what
                    // makes the deletion take effect.
                    pop3.Disconnect(true);
                }
                Assert.NotNull(mail);
                Assert.Equal(Servers.Address, mail.To.Mailboxes.Single().Address);
                Assert.Equal("transport@127.0.0.1", mail.From.Mailboxes.Single().Address);
                // The cast is to MimePart so that the encoded attachment body can be decoded into
                // the stream.
                var attachment = (MimePart)mail.Attachments.Single();
                Assert.Equal(name + ".dmd", attachment.FileName);
                var package = new MemoryStream();
                attachment.Content.DecodeTo(package);
                // The package must hold the transport message and the document under exactly these
                // entry names, with the bytes unchanged.
                var files = ServerFixture.Unzip(package.ToArray());
                Assert.Equal(message, files["transportMessage"]);
                Assert.Equal(document, files["document.txt"]);
            }
        }

        [Fact]
        public void ScannedPackageGoesToTheServerAndOneWithoutTransportMessageIsRefused()
        {
            using (var service = fixture.Start("ServiceMail", ("ScanInterval", "1")))
            {
                // The service journals the server's refusal as its own error too.
                var last = fixture.ServerRefuses(Receive);
                Assert.True(ServerFixture.Journaled(last, Fetch, ServerFixture.ReadError));
                fixture.ServiceRefuses(service, Receive, Fetch, "SMTP");

                // SIGTERM (as the ServiceController stand-in stops it) ends the process.
                service.Stop();
            }
        }

        [Fact]
        public void WrongMailboxLoginIsReported()
        {
            // Both passwords are wrong, so the scan of the input mailbox and the sending over SMTP
            // both fail to authenticate.
            using (var service = fixture.Start("ServiceMail", ("ScanInterval", "1"), ("InputPassword", "wrong"), ("SmtpPassword", "wrong")))
            {
                var last = ServerFixture.LastJournalEntry();
                Assert.True(ServerFixture.Journaled(last, Fetch, "AuthenticationException"));

                // The caller gets a fault; the service's error handler writes the error to the journal and the event log.
                var name = Servers.NewName();
                Assert.ThrowsAny<FaultException>(() => SendDocument(name, ServerFixture.Ticket(name), new byte[1]));
                // The expected text names the package as name + ".dmd" together with the target
                // address.
                var error = "Помилка під час відправлення документа '" + name + ".dmd' адресату '" + Servers.Address + "'";
                Assert.True(ServerFixture.Journaled(last, error, "AuthenticationException"));
                Assert.Contains(error, service.EventLog());
            }
        }
    }
}
