using System;
using System.Net;
using FluentFTP;
using FluentFTP.Proxy.SyncProxy;

namespace CYLEZO.TransportAccess.Ftp
{
    /// <summary>
    /// Opens FTP sessions for the transport service.
    /// </summary>
    public static class FtpClientFactory
    {
        /// <summary>
        /// Connects to host:port as user and returns the session. The server type "FTP" (the
        /// default) is the only one known. A proxy is used when proxyHost is given; proxyProtocol
        /// names it: HTTP (also when empty), SOCKS4, SOCKS4A, SOCKS5, USER@HOST or BLUECOAT.
        /// Throws when the server cannot be reached or refuses the login.
        /// </summary>
        public static IFtpClient CreateFtpClient(string serverType, string host, int port, string user, string password,
                                                 string proxyProtocol, string proxyHost, int proxyPort, string proxyUser, string proxyPassword)
        {
            if (!string.IsNullOrEmpty(serverType) && !serverType.Equals("FTP", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException(string.Format("Тип ftp-сервера '{0}' не підтримується", serverType));

            var credentials = new NetworkCredential(user, password ?? string.Empty);
            FtpClient client;
            if (string.IsNullOrEmpty(proxyHost))
                client = new FtpClient(host, credentials, port);
            else
            {
                var profile = new FtpProxyProfile
                {
                    ProxyHost = proxyHost,
                    ProxyPort = proxyPort,
                    ProxyCredentials = string.IsNullOrEmpty(proxyUser) ? null : new NetworkCredential(proxyUser, proxyPassword ?? string.Empty),
                    FtpHost = host,
                    FtpPort = port,
                    FtpCredentials = credentials
                };
                switch ((proxyProtocol ?? string.Empty).Trim().ToUpperInvariant())
                {
                    case "":
                    case "HTTP":
                        client = new FtpClientHttp11Proxy(profile);
                        break;
                    case "SOCKS4":
                        client = new FtpClientSocks4Proxy(profile);
                        break;
                    case "SOCKS4A":
                        client = new FtpClientSocks4aProxy(profile);
                        break;
                    case "SOCKS5":
                        client = new FtpClientSocks5Proxy(profile);
                        break;
                    case "USER@HOST":
                        client = new FtpClientUserAtHostProxy(profile);
                        break;
                    case "BLUECOAT":
                        client = new FtpClientBlueCoatProxy(profile);
                        break;
                    default:
                        throw new NotSupportedException(string.Format("Протокол проксі '{0}' не підтримується", proxyProtocol));
                }
            }

            try
            {
                client.Connect();
                return new FtpTransportClient(client);
            }
            catch
            {
                client.Dispose();
                throw;
            }
        }
    }
}
