using System.Collections.Generic;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.Client
{
    /// <summary>
    /// What ClientSignatureUtils.PrepareSigningArgs gathers once for a batch of documents and
    /// SignDocument uses for each of them: the signer's certificate and key, the key carrier's
    /// connection, the role the signature is made under and whether it is the organisation's stamp.
    /// </summary>
    public class DocumentSigningArgs
    {
        public byte[] SignerCertificate { get; set; }
        public List<DocumentCardView> DocumentCards { get; set; }
        public IKeyIdentifier KeyIdentifier { get; set; }
        public bool IsStampNeeded { get; set; }
        public object NkiConnectParams { get; set; }
        public int UserRoleId { get; set; }
    }
}
