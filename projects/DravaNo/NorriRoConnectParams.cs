/*
 * Holds one device session: the library and context, the signer, the device type and index, the
 * private key and the user certificate. Initialize must run before the Library is used, and
 * DeInitialize releases it. Signing goes through InitDS, BlockUpdate and GenerateDS, each of which
 * checks that the step before it has run. Clone carries only the device type, store path, handle
 * type and Type into a new, uninitialized instance. Func hands every instance the same shared
 * service object.
 */
using System;
using PelleNia;
using EvdeLia;

namespace DravaNo
{
    /// <summary>
    /// Per-session state passed to AuthNKINorriRo as the ref Object connectParam. The service
    /// methods cast it back to this type.
    /// </summary>
    public class NorriRoConnectParams : IProviderParams
    {       
        CLibrary Lib = null;           // Библиотека
        CPKIContext Ctx = null;        // Контекст
        CSignIterator signer = null;   // Для ЭЦП
        int deviceType = 0;            // Тип устройства
        int deviceIndex = 0;           // Индекс устройства
        CPrivateKey privKey = null;    // Закрытый ключ       
        byte[] userCertificate = null; // Сертификат на открытый ключ
        /// <summary>
        /// Reapplied to a new context on every Initialize.
        /// </summary>
        string pathToStore = string.Empty;

        // IProviderParams        
        private HANDLE_TYPE _handle_Type = HANDLE_TYPE.HANDLE_TYPE_INVALID;
        private string _pin = string.Empty;
        private string _type = string.Empty;

        public NorriRoConnectParams(int deviceType, string pathToStore)
        {
            this.deviceType = deviceType;
            this.pathToStore = pathToStore;            
        }

        // Инициализация
        public void Initialize()
        {
            Lib = new CLibrary();
            Ctx = new CPKIContext();
            // The store path and offline mode are set on the context before Lib.Initialize
            // receives it.
            Ctx.PathToStore = pathToStore;     
            Ctx.OfflineMode = true;
            Lib.Initialize(Ctx);
        }
        // Деинициализация
        public void DeInitialize()
        {
            // Requires a prior Initialize, since Lib is dereferenced. The signer and
            // userCertificate are left as they are.
            Lib.DeInitialize();
            privKey = null;
            Ctx = null;
            Lib = null;
        }

        public byte[] UserCertificate
        {
            get { return userCertificate; }
            set { userCertificate = value; }
        }

        // Библиотека
        public CLibrary Library
        {            
            get { return Lib; }
        }

        public CPrivateKey PrivKey
        {
            get { return privKey; }
            set { privKey = value; }
        }

        // Тип устройства
        public int DeviceType
        {
            get { return deviceType; }
        }

        // Индекс устройства
        public int DeviceIndex
        {
            get { return deviceIndex; }
            set { deviceIndex = value; }
        }    

        public void InitDS()
        {
            // Without a key loaded by CheckPin, no signer is created.
            if (privKey == null)
                throw new ArgumentNullException("PIN required for DS init!");
            // Each call replaces any earlier signer, so data from an unfinished signature is not
            // carried over.
            signer = new CSignIterator();
            signer.Begin(privKey);
        }

        public void BlockUpdate(byte[] data)
        {
            if (signer == null)
                throw new ArgumentNullException("Need to initialize DS first!");
            // May be called several times; each block continues the same signature begun in
            // InitDS.
            signer.Continue(data);
        }

        public byte[] GenerateDS()
        {
            if (signer == null)
                throw new ArgumentNullException("Need to initialize DS first!");
            
            return signer.End();
        }
        
        #region IProviderParams

        // Тип идентифцикатора пользователя
        public HANDLE_TYPE Handle_Type
        {
            get
            {
                return _handle_Type;
            }
            set
            {
                _handle_Type = value;
            }
        }
        // PIN - пользователя
        public string PIN
        {
            get
            {
                return _pin;
            }
            set
            {
                _pin = value;
            }
        }
        // Тип устройства
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        // Клонирование
        public IProviderParams Clone()
        {
            // The new instance gets no PIN, key, certificate or library; it must be initialized
            // and checked again.
            IProviderParams ipr = new NorriRoConnectParams(this.DeviceType, this.pathToStore);
            ipr.Handle_Type = this.Handle_Type;
            ipr.Type = this.Type;
            return ipr;
        }
        // Можно не использовать
        public IProviderParams ASKDevicePasswordCreateKey(string[] ignoreAlias, int keyLength)
        {
            // Always null here.
            return null;
        }

        public IAuthNKIRemoting Func
        {
            // All instances share the one static AuthNKINorriRo.
            get { return AuthNKINorriRo.ModNki; }
        }
        #endregion
    }
}
