using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

using CYLEZO.BussinesService;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Static facade over the file upload service ("StreamedBinding"). Each call uses its own
    /// short-lived connection.
    /// </summary>
    public static class FileUploadClient
    {
        private class FileUploadInstanceClient : HeaderClientBase<IFileUploadService, string>
        {
            public FileUploadInstanceClient()
                : this(HighUsageServerVariable.AdressServices["FileUploadBusinessService"]) { }

            public FileUploadInstanceClient(string address)
                : base(new NetTcpBinding("StreamedBinding"), new EndpointAddress(address)) { }

            public IFileUploadService Service
            {
                get { return Channel; }
            }
        }

        public static void InsertOrUpdateFile(FileMessage message)
        {
            using (var i = new FileUploadInstanceClient())
                i.Service.InsertOrUpdateFile(message);
        }

        /// <summary>
        /// The streamed reply is read to its end before the connection closes, so the returned
        /// stream stays readable.
        /// </summary>
        public static Stream GetDocumentFileContent(int idDocumentCard)
        {
            var result = new MemoryStream();
            using (var i = new FileUploadInstanceClient())
            using (var content = i.Service.GetDocumentFileContent(idDocumentCard))
                content.CopyTo(result);
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Asks the server at the given address for its components (name → address); used before
        /// the address table is known.
        /// </summary>
        public static Dictionary<string, string> GetComponents(string address)
        {
            using (var i = new FileUploadInstanceClient(address))
                return i.Service.GetComponents();
        }
    }
}
