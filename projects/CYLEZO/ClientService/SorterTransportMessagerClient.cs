using System.ServiceModel;

using CYLEZO.BussinesService;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Static facade over the sorter of incoming transport messages. Each call uses its own
    /// short-lived connection.
    /// </summary>
    public static class SorterTransportMessagerClient
    {
        private class SorterTransportMessagerInstanceClient : HeaderClientBase<ISorterTransportMessager, string>
        {
            public SorterTransportMessagerInstanceClient() : base(new NetTcpBinding("NormalBinding"),
                new EndpointAddress(HighUsageServerVariable.AdressServices["SorterTransportMessagerBussinesService"])) { }

            public ISorterTransportMessager Service
            {
                get { return Channel; }
            }
        }

        /// <summary>
        /// A message the server cannot read comes back as FaultException&lt;ArgumentException&gt;.
        /// </summary>
        public static void ParseDocument(byte[] file)
        {
            using (var i = new SorterTransportMessagerInstanceClient())
                i.Service.ParseDocument(file);
        }

        /// <summary>
        /// The server clears the document's report and signatures and hands it to its outer
        /// processor again.
        /// </summary>
        public static void DocumentAutomaticReprocessing(int idDocumentCard)
        {
            using (var i = new SorterTransportMessagerInstanceClient())
                i.Service.DocumentAutomaticReprocessing(idDocumentCard);
        }
    }
}
