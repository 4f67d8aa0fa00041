/*
 * Takes matching messages from the IMAP inbox for InputMailClient, which is given an ImapClient by
 * CreateService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;

namespace CYLEZO.TransportAccess.Mail
{
    /// <summary>
    /// Reads incoming mail from the IMAP4 inbox; taken messages are flagged deleted and expunged.
    /// </summary>
    public class Imap4MailClient : InputMailClient
    {
        protected override MailService CreateService()
        {
            return new ImapClient();
        }

        protected override List<MimeMessage> TakeMessages(MailService service, Func<string, bool> subjectFilter)
        {
            var inbox = ((ImapClient)service).Inbox;
            inbox.Open(FolderAccess.ReadWrite);
            // Only UIDs and envelopes are fetched for filtering, with a null subject treated as
            // empty. The full messages are then downloaded by UID, which stays valid even if
            // sequence numbers shift.
            var uids = inbox.Fetch(0, -1, MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope)
                .Where(summary => subjectFilter(summary.Envelope.Subject ?? string.Empty))
                .Select(summary => summary.UniqueId)
                .ToList();
            var messages = uids.Select(uid => inbox.GetMessage(uid)).ToList();
            if (uids.Count > 0)
            {
                // Messages are flagged and expunged only after every download, so an exception
                // while downloading deletes nothing.
                inbox.AddFlags(uids, MessageFlags.Deleted, true);
                inbox.Expunge();
            }
            return messages;
        }
    }
}
