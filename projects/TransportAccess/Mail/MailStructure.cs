using MailKit;
using MailKit.Security;

namespace CYLEZO.TransportAccess.Mail
{
    /// <summary>
    /// The settings of one mail connection (SMTP, POP3 or IMAP) and, for sending, the addresses and
    /// the subject of the message. An empty Username means no authentication.
    /// </summary>
    public class MailStructure
    {
        public string Host { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// The server expects SSL from the start of the connection (ports 465, 995, 993); otherwise
        /// the connection is plain and switches to TLS only where the server offers STARTTLS.
        /// </summary>
        public bool UseSsl { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Incoming mail is read by IMAP4 instead of POP3.
        /// </summary>
        public bool UseImap4 { get; set; }

        /// <summary>
        /// One address or several, separated by commas.
        /// </summary>
        public string FromEMailAddresses { get; set; }

        /// <summary>
        /// One address or several, separated by commas.
        /// </summary>
        public string ToEMailAddresses { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// Connects the service to Host:Port and logs in when a user name is given. Throws on failure.
        /// </summary>
        internal void Open(MailService service)
        {
            service.Connect(Host, Port, UseSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTlsWhenAvailable);
            if (!string.IsNullOrEmpty(Username))
                service.Authenticate(Username, Password ?? string.Empty);
        }
    }
}
