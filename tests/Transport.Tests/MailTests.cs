/*
 * Sends mail through the SMTP client and reads it back over POP3 and IMAP with the input mail
 * clients. The tests check that the subject filter picks which messages are fetched and that
 * fetched ones leave the mailbox. Each run tags its subjects with a fresh name so only its own
 * messages match. The second test expects AuthenticationException for a wrong password on the
 * connection checks and on a real send and fetch.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CYLEZO.TransportAccess.Mail;
using MailKit.Security;
using Xunit;

namespace Transport.Tests
{
    public class MailTests
    {
        private static void Send(string subject, string attachmentName, byte[] content)
        {
            // As the mail service does: the document is copied into a MemoryStream, which is handed
            // over positioned at its end.
            using (var buffer = new MemoryStream())
            {
                // The buffer is not rewound before it is handed on; the attachment must still
                // arrive whole, which the byte comparison after fetching proves.
                new MemoryStream(content).CopyTo(buffer);
                SmtpClient.SendMessage(Servers.Output(subject), attachmentName, buffer);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SentAttachmentIsFetchedOnceAndOtherMailStays(bool imap)
        {
            var id = Servers.NewName();
            var package = Encoding.UTF8.GetBytes("package " + id);
            var other = Encoding.UTF8.GetBytes("other " + id);
            // Only the first subject carries both the id and '.dmd', so only it passes ours; the
            // second has the id but no '.dmd'.
            Send("пакет" + id + ".dmd (Документ)", "пакет" + id + ".dmd", package);
            Send("hello " + id, "note.txt", other);
            Func<string, bool> ours = subject => subject.Contains(id) && subject.Contains(".dmd");
            var input = Servers.Input(imap);

            // Each result pairs an attachment name (key) with its bytes (value); only the file
            // name part of the key is compared.
            var fetched = InputMailFactory.CreateMailClient(input).GetMessages(input, ours);
            var pair = Assert.Single(fetched);
            Assert.Equal("пакет" + id + ".dmd", Path.GetFileName(pair.Key));
            Assert.Equal(package, pair.Value);

            // The fetched message is gone from the mailbox; the one the filter refused is still there.
            Assert.Empty(InputMailFactory.CreateMailClient(input).GetMessages(input, ours));
            var rest = InputMailFactory.CreateMailClient(input).GetMessages(input, subject => subject == "hello " + id);
            Assert.Equal(other, Assert.Single(rest).Value);
            // Once the refused message is fetched by its own filter, nothing carrying the id is
            // left, so each run empties the mailbox of its own mail.
            Assert.Empty(InputMailFactory.CreateMailClient(input).GetMessages(input, subject => subject.Contains(id)));
        }

        [Fact]
        public void WrongMailboxLoginFails()
        {
            foreach (var imap in new[] { false, true })
            {
                // The right login must connect first, so a later failure points at the password
                // and not at the server.
                InputMailFactory.Connect(Servers.Input(imap));
                var wrong = Servers.Input(imap, "wrong");
                Assert.Throws<AuthenticationException>(() => InputMailFactory.Connect(wrong));
                Assert.Throws<AuthenticationException>(() => InputMailFactory.CreateMailClient(wrong).GetMessages(wrong, subject => true));
            }

            SmtpClient.Connect(Servers.Output(null));
            Assert.Throws<AuthenticationException>(() => SmtpClient.Connect(Servers.Output(null, "wrong")));
            // A wrong password must also fail the send itself, not only the separate connection
            // check.
            Assert.Throws<AuthenticationException>(() => SmtpClient.SendMessage(Servers.Output("x.dmd", "wrong"), "x.dmd", new MemoryStream(new byte[1])));
        }
    }
}
