using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

using CYLEZO.BussinesService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Hands transport messages to the transport service (ITransportService) of the target
    /// organization's channel, HighUsageServerVariable.TransportChannels[target.TransportChannel].
    /// The package is a zip with the message as "transportMessage" and, when given, the document
    /// file. The "smtp" channel sends it to the target's e-mail; the others (FTP) put it into the
    /// folder "&lt;target UID&gt;/&lt;sender UID&gt;" under a ".transp" name that the service takes off
    /// when the upload is complete.
    /// </summary>
    public static class DocumentSender
    {
        private class TransportInstanceClient : HeaderClientBase<ITransportService, string>
        {
            public TransportInstanceClient(string address)
                : base(new NetTcpBinding("StreamedBinding"), new EndpointAddress(address)) { }

            public ITransportService Service
            {
                get { return Channel; }
            }
        }

        public static void SendDocument(byte[] transportMessage, OrganizationView owner, OrganizationView target, string transportFileName)
        {
            SendDocument(transportMessage, null, null, owner, target, transportFileName);
        }

        public static void SendDocument(byte[] transportMessage, Stream documentFile, string fileName,
            OrganizationView owner, OrganizationView target, string transportFileName)
        {
            Send(transportMessage, documentFile, fileName, owner, target,
                transportFileName + "." + ServerOptions.LoadConfig().ExtentionTransportMessage);
        }

        public static void SendTicket(byte[] ticket, OrganizationView sender, OrganizationView receiver, string transportFileName)
        {
            Send(ticket, null, null, sender, receiver, transportFileName + "." + ServerOptions.LoadConfig().ExtentionTicket);
        }

        private static void Send(byte[] transportMessage, Stream documentFile, string fileName,
            OrganizationView sender, OrganizationView target, string packageName)
        {
            var streams = new Dictionary<Stream, string> { { new MemoryStream(transportMessage), "transportMessage" } };
            if (documentFile != null)
                streams.Add(documentFile, fileName);
            var byMail = "smtp".Equals(target.TransportChannel, StringComparison.OrdinalIgnoreCase);
            var zipPath = Path.GetTempFileName();
            try
            {
                using (var zip = ZipUtilities.CreateZippedFileStream(streams, zipPath))
                using (var i = new TransportInstanceClient(HighUsageServerVariable.TransportChannels[target.TransportChannel]))
                    i.Service.SendDocument(new FileMessage
                        {
                            FileName = byMail ? packageName : packageName + HighUsageServerVariable.TransportSuffix,
                            DocumentNumber = byMail ? target.Email : target.UID + "/" + sender.UID,
                            Length = (int)zip.Length,
                            DataStream = zip
                        });
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // Mono's net.tcp channel lets the refused connection through as it is; .NET's, and the callers, expect this.
                throw new EndpointNotFoundException(e.Message, e);
            }
            finally
            {
                File.Delete(zipPath);
            }
        }
    }
}
