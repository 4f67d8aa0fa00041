/*
 * Stored signature on a document card. It holds the signature bytes, the signer's certificate and
 * key identifier, the role, and flags for stamp, owner and report signatures, all copied field by
 * field from a DocumentSignatureView.
 */
using System;
using CYLEZO.DataAccess.Views;

namespace CYLEZO.DataAccess.Entities
{
    public class DocumentSignature
    {
        public DocumentSignature()
        {
        }

        public DocumentSignature(DocumentSignatureView view)
        {
            // A view Id of zero or less is not copied. The constructor leaves DocumentCard null.
            if (view.Id > 0)
                Id = view.Id;
            Signature = view.Signature;
            CertificateOwnersSignature = view.CertificateOwnersSignature;
            KeyIdentifier = view.KeyIdentifier;
            IdUserRole = view.IdUserRole;
            IsStamp = view.IsStamp;
            IsOwner = view.IsOwner;
            IsForReport = view.IsForReport;
            DateCreated = view.DateCreated;
        }

        public virtual int Id { get; set; }
        public virtual DocumentCard DocumentCard { get; set; }
        public virtual byte[] Signature { get; set; }
        public virtual byte[] CertificateOwnersSignature { get; set; }
        public virtual string KeyIdentifier { get; set; }
        public virtual int IdUserRole { get; set; }
        public virtual bool IsStamp { get; set; }
        public virtual bool IsOwner { get; set; }
        public virtual bool IsForReport { get; set; }
        public virtual DateTime DateCreated { get; set; }
    }
}
