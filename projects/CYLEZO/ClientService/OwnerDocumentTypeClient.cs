/*
 * Exposes the owner document type service as static methods, one connection per call. Each method
 * creates a client bound to the "NormalBinding" configuration and the address registered under
 * "OwnerDocumentTypeBussinesService", runs one service operation through a lambda, and disposes
 * the client before returning. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using CYLEZO.BussinesService;
using CYLEZO.DataAccess.Views;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Static facade over the owner document type service: every call opens its own connection and
    /// disposes it before returning.
    /// </summary>
    public static class OwnerDocumentTypeClient
    {
        /// <summary>
        /// The endpoint address is read from AdressServices each time an instance is created, so a
        /// changed entry applies from the next call on.
        /// </summary>
        private class OwnerDocumentTypeInstanceClient : HeaderClientBase<IOwnerDocumentType, string>
        {
            public OwnerDocumentTypeInstanceClient() : base(new NetTcpBinding("NormalBinding"),
                new EndpointAddress(HighUsageServerVariable.AdressServices["OwnerDocumentTypeBussinesService"])) { }

            public IOwnerDocumentType Service
            {
                get { return Channel; }
            }
        }

        /// <summary>
        /// The lambda's result is returned only after the using block has disposed the client, and
        /// disposal also happens when the operation throws.
        /// </summary>
        private static T Call<T>(Func<IOwnerDocumentType, T> call)
        {
            using (var i = new OwnerDocumentTypeInstanceClient())
                return call(i.Service);
        }

        private static void Call(Action<IOwnerDocumentType> call)
        {
            using (var i = new OwnerDocumentTypeInstanceClient())
                call(i.Service);
        }

        /// <summary>
        /// 0 = the types of all roles.
        /// </summary>
        public static List<OwnerDocumentTypeView> GetOwnerDocumentTypeList(int idUserRole)
        {
            // The role id, including 0, is passed through unchanged; the filtering is done by the
            // service.
            return Call(s => s.GetOwnerDocumentTypeList(idUserRole));
        }

        /// <summary>
        /// The document types the server knows (DocumentTypes.xml): OID → name.
        /// </summary>
        public static Dictionary<string, string> GetServerDocumentTypeList()
        {
            return Call(s => s.GetServerDocumentTypeList());
        }

        public static bool ExistsDocumentTypeByOid(string userDocTypeOid, int docTypeId)
        {
            return Call(s => s.ExistsDocumentTypeByOid(userDocTypeOid, docTypeId));
        }

        public static OwnerDocumentTypeView GetOwnerDocumentTypeView(int id)
        {
            return Call(s => s.GetOwnerDocumentTypeView(id));
        }

        public static List<OwnerSignerView> GetOwnerSignerViewList(int idOwnerDocumentType)
        {
            return Call(s => s.GetOwnerSignerViewList(idOwnerDocumentType));
        }

        public static List<OwnerSignerView> GetOwnerSignerViewByRoleList(int idUserRole)
        {
            return Call(s => s.GetOwnerSignerViewByRoleList(idUserRole));
        }

        public static void InsertOrUpdateOwnerDocumentType(OwnerDocumentTypeView documentType, List<OwnerSignerView> ownerSignerViews)
        {
            // The document type and its signer list go to the service in one call over one
            // connection, so they are never sent separately.
            Call(s => s.InsertOrUpdateOwnerDocumentType(documentType, ownerSignerViews));
        }

        public static void DeleteOwnerDocumentType(int idOwnerDocumentType)
        {
            Call(s => s.DeleteOwnerDocumentType(idOwnerDocumentType));
        }
    }
}
