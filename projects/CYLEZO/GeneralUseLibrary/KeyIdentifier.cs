using EvdeLia;

namespace CYLEZO.GeneralUseLibrary
{
    /// <summary>
    /// Ідентифікатор ключа сертифіката
    /// </summary>
    public interface IKeyIdentifier
    {
        byte[] KeyIdentifier { get; }
    }

    public class BasicKeyIdentifier : IKeyIdentifier
    {
        public BasicKeyIdentifier(byte[] keyIdentifier)
        {
            KeyIdentifier = keyIdentifier;
        }

        public byte[] KeyIdentifier { get; private set; }

        /// <summary>
        /// The key id as stored in the database (EmployeeView.IdKeyUsege,
        /// DocumentSignatureView.KeyIdentifier) and compared there: upper-case hex.
        /// </summary>
        public override string ToString()
        {
            return HexEncoding.ToString(KeyIdentifier);
        }
    }
}
