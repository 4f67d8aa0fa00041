using System;

namespace CYLEZO.DataAccess.Views
{
    /// <summary>
    /// Підпис документа: SignerInfo (DER) і сертифікат підписувача (DER); DateCreated - час підпису (UTC).
    /// </summary>
    public class DocumentSignatureView
    {
        public int Id { get; set; }
        public byte[] Signature { get; set; }
        public byte[] CertificateOwnersSignature { get; set; }
        public string KeyIdentifier { get; set; }
        public int IdUserRole { get; set; }
        public bool IsStamp { get; set; }
        public bool IsOwner { get; set; }
        public bool IsForReport { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
