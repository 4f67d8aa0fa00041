/*
 * Turns the crypto provider settings held in HighUsageServerVariable.ProviderParams into a
 * connection-parameter object from EvdeLia.ProviderParams.NewObject. It picks the provider kind
 * and its arguments from the Type string.
 */
using System;
using CYLEZO.BussinesService;

namespace CYLEZO.GeneralUseLibrary
{
    public static class NKIProvider
    {
        #region Публичные методы

        /// <summary>
        /// Builds EvdeLia connection parameters from the server's ProviderParams.Type and
        /// returns null for an unknown type. ProviderParams must already be set, or this throws.
        /// </summary>
        public static object GetNKIConnectParam()
        {
            // All three settings are read before the switch, so every type, unknown ones included,
            // needs ProviderParams set.
            string prType = HighUsageServerVariable.ProviderParams.Type;
            int deviceType = HighUsageServerVariable.ProviderParams.DeviceType;
            string pathToStore = HighUsageServerVariable.ProviderParams.PathToStore;
            string providerName;
            switch (prType)
            {
                case "NKIService":
                    return
                        EvdeLia.ProviderParams.NewObject(EvdeLia.ProviderParams.ProviderType.SLIPCryptoSignatureClient,
                                                         -1
                                                        );
                // Case labels are exact, case-sensitive matches. For these three, the Type string
                // itself is passed on as the provider name, together with the configured
                // ProviderType and AlgId.
                case "Talvivio Cryptographic Provider":
                case "BKP DSTU 4145-2002(PB) and RSA Cryptographic Provider":
                case "Vega DSTU Cryptographic Provider":
                        return
                            EvdeLia.ProviderParams.NewObject(EvdeLia.ProviderParams.ProviderType.MicrosoftCryptographic,
                                                                 prType,
                                                                 HighUsageServerVariable.ProviderParams.ProviderType,
                                                                 HighUsageServerVariable.ProviderParams.AlgId
                                                                );

                // IIT and MasterKey take the same two settings, the device type and the store
                // path, and differ only in the provider kind.
                case "IIT":
                    return
                        EvdeLia.ProviderParams.NewObject(EvdeLia.ProviderParams.ProviderType.IIT,
                                                     deviceType,
                                                     pathToStore
                                                    );

                case "MasterKey":
                    return
                        EvdeLia.ProviderParams.NewObject(EvdeLia.ProviderParams.ProviderType.MasterKeyCAPICOM,
                                                         deviceType,
                                                         pathToStore
                                                        );

                case "PKCS#11":
                    // The device type selects the PKCS#11 library file: 0 and 1 map to the two
                    // names below, and any other value, for example 2, throws instead of returning
                    // null.
                    if (deviceType == 0)
                        providerName = "AvSW1CryptokiD.dll";
                    else if (deviceType == 1)
                        providerName = "Av337CryptokiD.dll";
                    else
                        throw new Exception(String.Format("Невідомий тип носія для криптопровайдера PKCS#11: {0}", deviceType));

                    // The last four arguments are fixed for every PKCS#11 call; only the library
                    // file name depends on the settings.
                    return
                        EvdeLia.ProviderParams.NewObject(EvdeLia.ProviderParams.ProviderType.PKCS11,
                                                         providerName,
                                                         2u + 256u, /*CKF_SERIAL_SESSION + CKF_RW_SESSION*/
                                                         1u, //pinsize
                                                         2151809073u, //CKR_USER_NOT_LOGGED_IN
                                                         2151809057u //CKR_PIN_INCORRECT
                                                        );

                // A Type that matches no label, null included, reaches here and the method returns
                // null, so callers must check the result.
                default:

                    break;
            }
            return null;
        }

        #endregion
    }
}
