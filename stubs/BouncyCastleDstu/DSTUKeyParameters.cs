// Stands in for the DSTU 4145 key classes of the vendor's BouncyCastle fork (DSTUDomainParameters,
// DSTUKeyParameters, DSTUPrivateKeyParameters, ParametersType). The private key stays on the key
// carrier named by the connection parameters; signing with it is the key-carrier work.
namespace Org.BouncyCastle.Crypto.Parameters
{
    /// <summary>Порядок байтів параметрів і підпису</summary>
    public enum ParametersType
    {
        Le
    }

    public class DSTUDomainParameters
    {
        public DSTUDomainParameters(object nkiConnectParams)
        {
            NkiConnectParams = nkiConnectParams;
        }

        /// <summary>Параметри з'єднання з носієм ключа</summary>
        public object NkiConnectParams { get; }

        public ParametersType ParametersType { get; } = ParametersType.Le;
    }

    public abstract class DSTUKeyParameters : AsymmetricKeyParameter
    {
        private readonly DSTUDomainParameters parameters;

        protected DSTUKeyParameters(bool isPrivate, DSTUDomainParameters parameters) : base(isPrivate)
        {
            this.parameters = parameters;
        }

        public DSTUDomainParameters getParameters()
        {
            return parameters;
        }
    }

    public class DSTUPrivateKeyParameters : DSTUKeyParameters
    {
        public DSTUPrivateKeyParameters(DSTUDomainParameters parameters) : base(true, parameters)
        {
        }
    }
}
