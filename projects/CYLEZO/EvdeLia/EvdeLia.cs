/*
 * Builds provider connection-parameter objects from plug-in assemblies that sit in the
 * application's base directory. NewObject maps a provider enum value to an assembly file, a type
 * name and a handle category. It then loads that assembly by path, constructs the type with the
 * caller's arguments and sets the handle category on the result. NKIConnectParams keeps an
 * endpoint that discards loopback addresses, and it creates its own default handle through the
 * same factory.
 */
namespace EvdeLia {
    using System.Net;
    [System.Serializable]
    public class NKIConnectParams {
        public System.Net.IPEndPoint endPoint {
            get {
                return endpoint;
            }
            set {
                endpoint = value;
                if(endpoint != null) if(endpoint.Address.ToString().ToLower().Equals("localhost") || endpoint.Address.ToString().IndexOf("127.") == 0)
                        endpoint = null;
            }
        }
        /// <summary>
        /// The default handle is built once per instance from the ServiceLORDETIA plug-in with -1
        /// as its single argument, so constructing this class throws when that assembly is absent.
        /// </summary>
        public object Handle = ProviderParams.NewObject(ProviderParams.ProviderType.ServiceLORDETIA, -1);
        /// <summary>
        /// Backing field for endPoint; it stays null until a non-loopback endpoint is assigned.
        /// </summary>
        private System.Net.IPEndPoint endpoint = null;
    }

    public static class ProviderParams {
        public enum ProviderType {
            LORDETIAService = 1,
            ServiceLORDETIA = 2,
            TalvivioProvider = 3,
            NorriRo = 4,
            BKPPKCS11 = 5,
            NBU = 6,
            IIT = 7,
            PKCS11 = 8,
            // The names the server's provider selection (NKIProvider) uses for the same plug-ins.
            SLIPCryptoSignatureClient = ServiceLORDETIA,
            MicrosoftCryptographic = TalvivioProvider,
            MasterKeyCAPICOM = NorriRo
        }
        /// <summary>
        /// Always routes to the TalvivioProvider case, which has no case label and so falls to the
        /// default plug-in.
        /// </summary>
        public static IProviderParams NewObject(string providerName, int providerType, int algID) {
            // The three arguments become constructor arguments in the order providerName,
            // providerType, algID, so the default plug-in type needs a constructor accepting a
            // string and two ints.
            return NewObject(ProviderType.TalvivioProvider, providerName, providerType, algID);
        }
        /// <summary>
        /// Every type not named in a case, including TalvivioProvider, loads the default plug-in.
        /// </summary>
        public static IProviderParams NewObject(ProviderType type, params object[] parameters) {
            // Every branch of the switch below, default included, overwrites these three values
            // before they are used.
            string path = string.Empty;
            string typeName = string.Empty;
            EvdeLia.HANDLE_TYPE handleType = HANDLE_TYPE.UNKNOWN;
            // Alias members share their target's value, so MasterKeyCAPICOM takes the NorriRo case
            // and SLIPCryptoSignatureClient the ServiceLORDETIA case.
            switch(type) {
                case ProviderType.LORDETIAService:
                 path = System.AppDomain.CurrentDomain.BaseDirectory + "\\NKIServiceProvider.dll";
                 typeName = "NKIServiceProvider.TalvivioNKIServiceConnectParams";
                 handleType = HANDLE_TYPE.KEY_HANDLE ;
                break;
                case ProviderType.ServiceLORDETIA:
                 path = System.AppDomain.CurrentDomain.BaseDirectory + "\\ServiceNKIProvider.dll";
                 typeName = "ServiceNKIProvider.TalvivioServiceNKIConnectParams";
                 handleType = HANDLE_TYPE.KEY_HANDLE ;
                break;
                case ProviderType.NorriRo:
                 path = System.AppDomain.CurrentDomain.BaseDirectory + "\\DravaNo.dll";
                 typeName = "DravaNo.NorriRoConnectParams";
                 handleType = HANDLE_TYPE.HASH_HANDLE;
                break;
                case ProviderType.BKPPKCS11:
                 path = System.AppDomain.CurrentDomain.BaseDirectory + "\\EvdeLiaPKCSWrapper.dll";
                 typeName = "EvdeLiaPKCSWrapper.BKPProviderConnectionParams";
                 handleType = HANDLE_TYPE.PROV_HANDLE;
                break;
                case ProviderType.NBU:
                 path = System.AppDomain.CurrentDomain.BaseDirectory + "\\EvdeLiaNBU.dll";
                 typeName = "SelnoRaNBU.TalvivioProviderConnectParams";
                 handleType = HANDLE_TYPE.PROV_HANDLE;
                break;
                case ProviderType.PKCS11:
                 // Path.Combine adds a separator only when BaseDirectory lacks one, unlike the
                 // string concatenation used in the other cases.
                 path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ElneLio.dll");
                 typeName = "ElneLio.PKCS11ProviderConnectionParams";
                 handleType = HANDLE_TYPE.PROV_HANDLE;
                break;
           case ProviderType.IIT:
                 path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "IITProvider.dll");
                 typeName = "IITProvider.IitConnectParams";
                 handleType = HANDLE_TYPE.HASH_HANDLE;
                break;

                // Reached by TalvivioProvider, its alias MicrosoftCryptographic, and any integer
                // cast to ProviderType that matches no named case.
                default:
                 path = System.AppDomain.CurrentDomain.BaseDirectory + "\\SelnoRa.dll";
                 typeName = "SelnoRa.TalvivioProviderConnectParams";
                 handleType = HANDLE_TYPE.PROV_HANDLE;
                break;
            }
            // Checking first means a missing plug-in is reported with its full path as
            // FileNotFoundException, before any load is attempted.
            if(!System.IO.File.Exists(path))
                throw new System.IO.FileNotFoundException(string.Format("File '{0}' could not be found", path));

            System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFile(path);
            // The runtime types of parameters select the constructor. If the type name is not
            // found, CreateInstance returns null and the next line throws; a type that does not
            // implement IProviderParams fails the cast.
            IProviderParams parms = (IProviderParams)asm.CreateInstance(typeName, false, System.Reflection.BindingFlags.CreateInstance, null, parameters, null, null);
            // The handle category comes only from the switch case, whatever the constructed object
            // holds.
            parms.Handle_Type = handleType;
            return parms;
        }
    }

}
