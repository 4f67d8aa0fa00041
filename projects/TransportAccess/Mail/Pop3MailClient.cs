/*
 * Takes matching messages over POP3 for InputMailClient, which gets a Pop3Client from
 * CreateService.
 */
using System;
using System.Collections.Generic;
using MailKit;
using MailKit.Net.Pop3;
using MimeKit;

namespace CYLEZO.TransportAccess.Mail
{
    /// <summary>
    /// Reads incoming mail by POP3; taken messages are deleted when the session ends.
    /// </summary>
    public class Pop3MailClient : InputMailClient
    {
        protected override MailService CreateService()
        {
            return new Pop3Client();
        }

        protected override List<MimeMessage> TakeMessages(MailService service, Func<string, bool> subjectFilter)
        {
            var pop3 = (Pop3Client)service;
            var messages = new List<MimeMessage>();
            for (int i = 0; i < pop3.Count; i++)
            {
                // Each message is downloaded in full to read its subject, with null treated as
                // empty. DeleteMessage only marks the index, and POP3 removes marked messages when
                // the session ends, so the indices stay valid throughout the loop.
                var message = pop3.GetMessage(i);
                if (!subjectFilter(message.Subject ?? string.Empty)) continue;
                messages.Add(message);
                pop3.DeleteMessage(i);
            }
            return messages;
        }
    }
}
