using System;
using System.Net;
using System.Net.Sockets;
using CYLEZO.TransportAccess.Mail;
using Xunit;

// The tests share one mailbox, one FTP root and one service lock file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Transport.Tests
{
    /// <summary>
    /// The test servers of tests/servers/servers.sh on 127.0.0.1, with the account cylezo/cylezo.
    /// </summary>
    internal static class Servers
    {
        public const string Host = "127.0.0.1", User = "cylezo", Password = "cylezo", Address = "cylezo@127.0.0.1";
        public const int Smtp = 2525, Pop3 = 1110, Imap = 1143, Ftp = 2121;

        public static MailStructure Input(bool imap, string password = Password)
        {
            return new MailStructure { Host = Host, Port = imap ? Imap : Pop3, UseImap4 = imap, Username = User, Password = password };
        }

        public static MailStructure Output(string subject, string password = Password)
        {
            return new MailStructure
            {
                Host = Host, Port = Smtp, Username = User, Password = password,
                FromEMailAddresses = "sender@127.0.0.1", ToEMailAddresses = Address, Subject = subject
            };
        }

        /// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
        public static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewName()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
