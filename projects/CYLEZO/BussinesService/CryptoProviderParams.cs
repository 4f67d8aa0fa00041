using System.Runtime.Serialization;

namespace CYLEZO.BussinesService
{
    /// <summary>
    /// Параметри поточного криптопровайдера сервера (секція cryptoProviders), що передаються клієнтам.
    /// </summary>
    [DataContract]
    public class CryptoProviderParams
    {
        /// <summary>
        /// Назва провайдера: "NKIService", назва CSP, "IIT", "MasterKey" або "PKCS#11".
        /// </summary>
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public int ProviderType { get; set; }

        [DataMember]
        public int AlgId { get; set; }

        [DataMember]
        public int DeviceType { get; set; }

        [DataMember]
        public string PathToStore { get; set; }
    }
}
