/*
 * Exposes the document card service as static methods. Each method builds a new NetTcp client from
 * the "NormalBinding" configuration and the address registered under
 * "DocumentCardBussinesService", passes its arguments through unchanged, and returns the service's
 * answer. Because every method goes through Call, no channel lives longer than a single operation.
 * Consecutive calls share no connection, and each call pays the cost of opening one.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using CYLEZO.BussinesService;
using CYLEZO.DataAccess.Views;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Static facade over the document card service: every call opens its own connection and
    /// disposes it before returning.
    /// </summary>
    public static class DocumentCardClient
    {
        /// <summary>
        /// Ties the header-carrying client base to IDocumentCard. The endpoint address is looked up
        /// each time an instance is made, so a changed entry in AdressServices takes effect on the
        /// next call.
        /// </summary>
        private class DocumentCardInstanceClient : HeaderClientBase<IDocumentCard, string>
        {
            public DocumentCardInstanceClient() : base(new NetTcpBinding("NormalBinding"),
                new EndpointAddress(HighUsageServerVariable.AdressServices["DocumentCardBussinesService"])) { }

            /// <summary>
            /// Exposes the base class's Channel so the lambdas passed to Call can reach the service
            /// operations.
            /// </summary>
            public IDocumentCard Service
            {
                get { return Channel; }
            }
        }

        /// <summary>
        /// The lambda's result is obtained while the client is still open. The using block then
        /// disposes the client, also when the call throws, so a failed service call still releases
        /// its connection.
        /// </summary>
        private static T Call<T>(Func<IDocumentCard, T> call)
        {
            using (var i = new DocumentCardInstanceClient())
                return call(i.Service);
        }

        /// <summary>
        /// Works like the generic overload, but for operations that return nothing; the client is
        /// disposed the same way on success or failure.
        /// </summary>
        private static void Call(Action<IDocumentCard> call)
        {
            using (var i = new DocumentCardInstanceClient())
                call(i.Service);
        }

        #region Lists (the argument filters by document id, 0 = all)
        public static List<DocumentCardView> GetDocumentCardViewList(int userId)
        {
            return Call(s => s.GetDocumentCardViewList(userId));
        }

        public static List<DocumentCardView> GetCurrentUserDocumentCardViewList(int idDocumentCard)
        {
            return Call(s => s.GetCurrentUserDocumentCardViewList(idDocumentCard));
        }

        public static List<DocumentCardView> GetDocumentCardViewToSendList(int idDocumentCard)
        {
            return Call(s => s.GetDocumentCardViewToSendList(idDocumentCard));
        }

        public static List<DocumentCardView> GetSignedDocumentCardViewList(int idDocumentCard)
        {
            return Call(s => s.GetSignedDocumentCardViewList(idDocumentCard));
        }

        public static List<DocumentCardView> GetDeliveredDocumentCardViewList(int idDocumentCard)
        {
            return Call(s => s.GetDeliveredDocumentCardViewList(idDocumentCard));
        }
        #endregion

        #region One document
        public static DocumentCardView GetDocumentCardView(int idDocumentCard)
        {
            return Call(s => s.GetDocumentCardView(idDocumentCard));
        }

        public static DocumentFileView GetDocumentFile(int idDocumentCard)
        {
            return Call(s => s.GetDocumentFile(idDocumentCard));
        }

        public static TransportStatuseView GetDocumentTransportStatus(int idDocumentCard)
        {
            return Call(s => s.GetDocumentTransportStatus(idDocumentCard));
        }

        public static List<DocumentSignatureView> GetDocumentAllSignersByDocument(int idDocumentCard, bool includeStamp)
        {
            return Call(s => s.GetDocumentAllSignersByDocument(idDocumentCard, includeStamp));
        }

        public static DocumentStatuseView GetDocumentStatus(int idDocumentCard)
        {
            return Call(s => s.GetDocumentStatus(idDocumentCard));
        }

        public static List<DocumentStatuseView> GetDocumentStatuses(int idDocumentCard)
        {
            return Call(s => s.GetDocumentStatuses(idDocumentCard));
        }

        public static List<OwnerSignerView> GetUserRoleNextSubscriber(int idDocumentCard)
        {
            return Call(s => s.GetUserRoleNextSubscriber(idDocumentCard));
        }

        public static byte[] GetReportMessage(int idDocumentCard)
        {
            return Call(s => s.GetReportMessage(idDocumentCard));
        }

        public static byte[] GetDocumentFileWithSigns(int idDocument)
        {
            return Call(s => s.GetDocumentFileWithSigns(idDocument));
        }
        #endregion

        #region Existence checks
        public static bool ExistDocumentsFile(int idDocumentCard)
        {
            return Call(s => s.ExistDocumentsFile(idDocumentCard));
        }

        public static bool ExistDocumentCardWithNumber(string numDocumentCard, int idDocumentCard)
        {
            return Call(s => s.ExistDocumentCardWithNumber(numDocumentCard, idDocumentCard));
        }

        public static bool ExistDocumentCardsByTarget(int idOrganization)
        {
            return Call(s => s.ExistDocumentCardsByTarget(idOrganization));
        }

        public static bool ExistDocumentCardsByType(int idDocumentType)
        {
            return Call(s => s.ExistDocumentCardsByType(idDocumentType));
        }
        #endregion

        #region Writes
        /// <summary>
        /// Only documentCardView is required. Each optional part that is left out reaches the
        /// service as null, and the integer that comes back is the one the service returns.
        /// </summary>
        public static int InsertOrUpdate(DocumentCardView documentCardView, string message = null, DocumentFileView documentFile = null,
            DocumentStatuseView documentStatuse = null, List<DocumentSignatureView> documentSignatures = null,
            TransportStatuseView transportStatuse = null)
        {
            return Call(s => s.InsertOrUpdate(documentCardView, message, documentFile, documentStatuse, documentSignatures, transportStatuse));
        }

        public static void SaveSignature(DocumentCardView documentCard, List<DocumentSignatureView> documentSignatures,
            DocumentFileView documentFile, DocumentStatuseView documentStatuse, TransportStatuseView transportStatuse)
        {
            // All five parts go in one service call over one connection, rather than one round
            // trip per part.
            Call(s => s.SaveSignature(documentCard, documentSignatures, documentFile, documentStatuse, transportStatuse));
        }

        public static void SaveDocumentStatus(DocumentCardView documentCard, TransportStatuseView transportStatuse)
        {
            Call(s => s.SaveDocumentStatus(documentCard, transportStatuse));
        }

        public static void DeleteDocumentCard(int id)
        {
            Call(s => s.DeleteDocumentCard(id));
        }

        public static void ClearSignersAfterChangeDocumentType(int idDocumentType)
        {
            Call(s => s.ClearSignersAfterChangeDocumentType(idDocumentType));
        }
        #endregion

        #region Sending and signatures
        public static void SendDocument(int idDocument)
        {
            Call(s => s.SendDocument(idDocument));
        }

        public static void SendDocumentTicket(int idDocument)
        {
            Call(s => s.SendDocumentTicket(idDocument));
        }

        /// <summary>
        /// Bit mask: 1 = the signature is right, 2 = it has a timestamp, 4 = the certificate is valid.
        /// </summary>
        public static int CheckSignatureByDocumentContent(byte[] signature, byte[] certificateOwnersSignature)
        {
            // Example of reading the mask: 5 means a correct signature and a valid certificate
            // with no timestamp, 3 means a correct, timestamped signature whose certificate is not
            // valid, and 7 sets all three bits.
            return Call(s => s.CheckSignatureByDocumentContent(signature, certificateOwnersSignature));
        }

        public static Dictionary<int, int> CheckSignatureListByDocumentId(int idDocumentCard, bool checkAllSignatures)
        {
            // Both arguments are passed through unchanged, and the dictionary comes back exactly
            // as the service built it.
            return Call(s => s.CheckSignatureListByDocumentId(idDocumentCard, checkAllSignatures));
        }

        public static List<TransportStatuseView> GetTransportStatusesHistory(int idDocumentCard)
        {
            return Call(s => s.GetTransportStatusesHistory(idDocumentCard));
        }
        #endregion
    }
}
