/*
 * Static access to the server options service through a private nested proxy. Each public method
 * builds a ServerOptionsInstanceClient for the ServerOptionsBussinesService address, makes one
 * call and disposes it. Nothing is held between calls, so reading options and saving them use
 * separate connections.
 */
using System.Security.Cryptography.X509Certificates;

using CYLEZO.BussinesService;
using CYLEZO.Options;

namespace CYLEZO.ClientService
{
    public static class ServerOptionsClient
    {
        /// <summary>
        /// Private, so callers can reach the service only through the static methods, which control
        /// the proxy's lifetime.
        /// </summary>
        private class ServerOptionsInstanceClient : HeaderClientBase<IServerOptionsService, string>, IServerOptionsService
        {
            #region Constructors
            public ServerOptionsInstanceClient() : base(new System.ServiceModel.NetTcpBinding("NormalBinding"),
                    new System.ServiceModel.EndpointAddress(HighUsageServerVariable.AdressServices["ServerOptionsBussinesService"]))
            { }
            #endregion

            #region Public methods
            //# IServerOptionsService.GetServerOptions
            public ServerOptions GetServerOptions()
            {
                return Channel.GetServerOptions();
            }

            //# IServerOptionsService.SaveServerOptions
            public bool SaveServerOptions(ServerOptions serverOptions)
            {
                return Channel.SaveServerOptions(serverOptions);
            }

            //# IServerOptionsService.GetTimeStampCertificate
            public byte[] GetTimeStampCertificate()
            {
                return Channel.GetTimeStampCertificate();
            }
            #endregion
        }

        public static ServerOptions GetServerOptions()
        {
            using (ServerOptionsInstanceClient i = new ServerOptionsInstanceClient())
                return i.GetServerOptions();
        }

        /// <summary>
        /// The bool comes straight from the server; this method adds no check of its own.
        /// </summary>
        public static bool SaveServerOptions(ServerOptions serverOptions)
        {
            using (ServerOptionsInstanceClient i = new ServerOptionsInstanceClient())
                return i.SaveServerOptions(serverOptions);
        }

        /// <summary>
        /// Returns the raw bytes as sent by the server; no certificate object is built from them
        /// here.
        /// </summary>
        public static byte[] GetTimeStampCertificate()
        {
            using (ServerOptionsInstanceClient i = new ServerOptionsInstanceClient())
                return i.GetTimeStampCertificate();
        }
    }
}
