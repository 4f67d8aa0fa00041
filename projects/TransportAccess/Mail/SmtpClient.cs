using System.IO;
using MimeKit;

namespace CYLEZO.TransportAccess.Mail
{
    /// <summary>
    /// Sends documents by SMTP: one message per document, its body the document as an attachment.
    /// </summary>
    public static class SmtpClient
    {
        /// <summary>
        /// Sends one message from FromEMailAddresses to ToEMailAddresses with the given subject and
        /// the stream as the attachment attachmentName. The whole stream is sent, wherever it is
        /// positioned (the mail service hands it over right after copying into it).
        /// </summary>
        public static void SendMessage(MailStructure mail, string attachmentName, Stream attachment)
        {
            var message = new MimeMessage();
            message.From.AddRange(InternetAddressList.Parse(mail.FromEMailAddresses));
            message.To.AddRange(InternetAddressList.Parse(mail.ToEMailAddresses));
            message.Subject = mail.Subject ?? string.Empty;

            if (attachment.CanSeek)
                attachment.Position = 0;
            var body = new BodyBuilder();
            // Base64 whatever the name's type, so the receiver gets the bytes exactly as sent.
            ((MimePart)body.Attachments.Add(attachmentName, attachment)).ContentTransferEncoding = ContentEncoding.Base64;
            message.Body = body.ToMessageBody();

            using (var client = new MailKit.Net.Smtp.SmtpClient())
            {
                mail.Open(client);
                client.Send(message);
                client.Disconnect(true);
            }
        }

        /// <summary>
        /// Connects to the SMTP server, logs in when a user name is given, and disconnects.
        /// Throws when the server cannot be reached or refuses the login.
        /// </summary>
        public static void Connect(MailStructure mail)
        {
            using (var client = new MailKit.Net.Smtp.SmtpClient())
            {
                mail.Open(client);
                client.Disconnect(true);
            }
        }
    }
}
