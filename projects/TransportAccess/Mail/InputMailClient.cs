using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit;
using MimeKit;

namespace CYLEZO.TransportAccess.Mail
{
    /// <summary>
    /// Reads incoming mail. Each call connects, takes the messages whose subject passes the filter,
    /// removes them from the mailbox and disconnects; other messages stay where they are.
    /// </summary>
    public abstract class InputMailClient
    {
        protected abstract MailService CreateService();

        /// <summary>
        /// Takes the messages of the mailbox whose subject passes the filter off the server.
        /// </summary>
        protected abstract List<MimeMessage> TakeMessages(MailService service, Func<string, bool> subjectFilter);

        internal MailService Open(MailStructure mail)
        {
            var service = CreateService();
            try
            {
                mail.Open(service);
                return service;
            }
            catch
            {
                service.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The attachments (file name, content) of the messages whose subject passes the filter;
        /// those messages are removed from the mailbox.
        /// </summary>
        public List<KeyValuePair<string, byte[]>> GetMessages(MailStructure mail, Func<string, bool> subjectFilter)
        {
            using (var service = Open(mail))
            {
                var attachments = new List<KeyValuePair<string, byte[]>>();
                foreach (var message in TakeMessages(service, subjectFilter))
                    foreach (var part in message.BodyParts.OfType<MimePart>().Where(p => !string.IsNullOrEmpty(p.FileName)))
                        using (var content = new MemoryStream())
                        {
                            part.Content.DecodeTo(content);
                            attachments.Add(new KeyValuePair<string, byte[]>(part.FileName, content.ToArray()));
                        }
                // Disconnecting with QUIT/LOGOUT commits the removal.
                service.Disconnect(true);
                return attachments;
            }
        }
    }
}
