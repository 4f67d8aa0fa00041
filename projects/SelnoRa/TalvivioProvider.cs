/*
 * Wraps a CryptoAPI cryptographic provider behind the IAuthNKIRemoting interface, for one key
 * container that an open provider context selects. TalvivioProviderConnectParams holds the
 * provider name, type, hash algorithm, a cached PIN and the native context handle; each
 * TalvivioProvider method casts the passed connectParam back to it and reads or replaces that
 * shared Handle. A context is opened by GetAppIdent, OpenSession or CheckPin and released by
 * CloseSession; the key, certificate, signing and random-number calls all use whatever Handle is
 * current. Operations report failure by returning a non-empty message string and success by
 * returning string.Empty, while a few unsupported ones throw instead.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using EvdeLia;

namespace SelnoRa
{
    /// <summary>
    /// Per-connection state passed to TalvivioProvider as an object: the fixed provider settings
    /// from the constructor, plus the mutable native context handle, the PIN that was last
    /// accepted, and the handle type.
    /// </summary>
    [Serializable]
	public class TalvivioProviderConnectParams : IProviderParams
	{
        /// <summary>
        /// Native provider context owned by this instance; TalvivioProvider releases it before
        /// opening a new one, and IntPtr.Zero means none is open.
        /// </summary>
        internal IntPtr Handle = IntPtr.Zero;

        HANDLE_TYPE _handle_Type = HANDLE_TYPE.ptEnterManualyOnlyLocal;
        public HANDLE_TYPE Handle_Type
        {
            get { return _handle_Type; }
            set { _handle_Type = value; }
        }
        string _providerName = string.Empty;
        public string ProviderName
		{
			get { return _providerName; }
		}
		int _providerType = 0;
        public int ProviderType
		{
			get { return _providerType; }
		}
        int _algID = 0;
        public int AlgID
        {
            get { return _algID; }
        }
        string _pin = string.Empty;
        public string PIN
        {
            get { return _pin; }
            set { _pin = value; }
        }
        string _type = string.Empty;
		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}
        /// <summary>
        /// Provider name, provider type and hash algorithm id are set only here; they are passed to
        /// every CryptAcquireContext and CryptCreateHash call.
        /// </summary>
        public TalvivioProviderConnectParams(string providerName, int providerType, int algID)
        {
            _providerName = providerName;
            _providerType = providerType;
            _algID = algID;
        }
        #region IProviderParams Members

        /// <summary>
        /// The clone copies the provider settings, Handle_Type and Type but not the PIN or Handle,
        /// so it starts with no open context and an empty PIN.
        /// </summary>
        public IProviderParams Clone()
        {
            IProviderParams pp = new TalvivioProviderConnectParams(ProviderName, ProviderType, AlgID);
            pp.Handle_Type = this.Handle_Type;
            pp.Type = Type;
            return pp;
        }
        /// <summary>
        /// Runs the key-creation dialog on a clone that also carries this instance's PIN and Type;
        /// returns the dialog's hProv on OK and null when the dialog ends any other way.
        /// </summary>
        public IProviderParams ASKDevicePasswordCreateKey(string [] ignoreAlias, int keyLength)
        {
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)Clone();
            pp.PIN = _pin;
            pp.Type = _type;
            FASKDevicePasswordCreateKey fm = new FASKDevicePasswordCreateKey(pp, ignoreAlias, keyLength);
            if (fm.ShowDialog() != DialogResult.OK) return null;
            return fm.hProv;
        }
        #endregion

        #region IProviderParams Members
        /// <summary>
        /// Every parameter object returns the same shared TalvivioProvider instance, so all
        /// connections use one set of methods.
        /// </summary>
        public IAuthNKIRemoting Func
        {
            get
            {
                return TalvivioProvider.ModNki;
            }
        }

        #endregion
    }
	/// <summary>
	/// Stateless apart from the handle and PIN held in each connectParam, so the single static
	/// instance below serves all connections.
	/// </summary>
	public class TalvivioProvider : IAuthNKIRemoting
	{
        #region IAuthNKI Members

        internal static TalvivioProvider ModNki = new TalvivioProvider();
        /// <summary>
        /// Replaces any open context with a new one whose container name is AppString; the old
        /// context is released first, so a failed acquire leaves Handle at IntPtr.Zero.
        /// </summary>
        public string GetAppIdent(ref object connectParam, string AppString)
        {
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;
            if (pp.Handle != IntPtr.Zero) Crypt32.CryptReleaseContext(pp.Handle, 0);
            pp.Handle = IntPtr.Zero;
            if (! Crypt32.CryptAcquireContext( ref pp.Handle, 
                AppString, 
                pp.ProviderName,
                pp.ProviderType, 0x60 ))
                return (Crypt32.getLastError());
            return string.Empty;
        }

        /// <summary>
        /// Resets Handle to zero without releasing it, then opens a context on the DeviceName
        /// container; call CloseSession first if a context may already be open.
        /// </summary>
        public string OpenSession(ref object connectParam, string DeviceName)
        {
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;
            pp.Handle = IntPtr.Zero;

            if (!Crypt32.CryptAcquireContext( ref pp.Handle, 
                DeviceName, 
                pp.ProviderName,
                pp.ProviderType, 0x60 ))
                return (Crypt32.getLastError());
            return string.Empty;
        }

        /// <summary>
        /// Releases the context only when one is open, and zeroing Handle afterwards makes repeated
        /// calls harmless.
        /// </summary>
        public void CloseSession(ref object connectParam)
        {
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;
            if (pp.Handle != IntPtr.Zero)Crypt32.CryptReleaseContext(pp.Handle, 0);
            pp.Handle = IntPtr.Zero;
        }

        /// <summary>
        /// Opens a fresh context on DeviceName and presents the PIN; the PIN is cleared first so
        /// that any failure leaves none cached.
        /// </summary>
        public string CheckPin(ref object connectParam, string DeviceName, string pin, string AppString)
        {
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;
            if (pp.Handle != IntPtr.Zero) Crypt32.CryptReleaseContext(pp.Handle, 0);
            pp.Handle = IntPtr.Zero;
            pp.PIN = string.Empty;

            if (!Crypt32.CryptAcquireContext( ref pp.Handle, 
                DeviceName, 
                pp.ProviderName,
                pp.ProviderType, 0x60))
                return(Crypt32.getLastError());
            // The PIN goes to provider parameter 32 as NUL-terminated ASCII; for example "1234"
            // becomes the 5 bytes 31 32 33 34 00, and characters outside ASCII are encoded as '?'.
            if ( !Crypt32.CryptSetProvParam (pp.Handle, 32, System.Text.Encoding.ASCII.GetBytes(pin + "\0"), 0) )
                return(Crypt32.getLastError());
            // Cached only after the provider accepts it, so SignHash and SignData can present it
            // again on a retry.
            pp.PIN = pin;
            return string.Empty;
        }

        /// <summary>
        /// Treats the PIN as verified when a test signature over the single byte 0x01 succeeds on
        /// the current context; DeviceName is not used.
        /// </summary>
        public bool IsCheckPin(object connectParam, string DeviceName)
        {
            byte[] ds = new byte[0];
            return this.SignData(connectParam, new byte[] { 0x01 }, ref ds) == string.Empty;
        }

        /// <summary>
        /// Lists the key containers that can be opened on every attached smart-card reader, or on
        /// the default location when no reader is found.
        /// </summary>
        public string GetDeviceList(object connectParam, ref string[] s, bool onlywithCard)
        {
            // The output array is emptied first and grown by one per container, so a failure
            // partway through returns an error with the names gathered up to that point.
            Array.Resize<string>(ref s, 0);
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;

            IntPtr Handle = System.IntPtr.Zero;

            // Enumeration flags for the reader-level context; 0x40 is added only when the provider
            // type is PROV_RSA_FULL.
            int dwFlags = unchecked((int)0xF0000020);
            if (pp.ProviderType == Defin.PROV_RSA_FULL)
			    dwFlags |= 0x40;

			string[] readerList = new string[0];
			WinSCard.GetDeviceList(ref readerList, true);
			// An empty reader list is replaced by one null entry, so the loop still runs once and
			// acquires a context with no reader prefix.
			if (readerList.Length == 0)
			{
				Array.Resize<string>(ref readerList, 1);
				readerList[0] = null;
			}

            foreach (string readerName in readerList)
            {
                string readername = readerName;
                if (readername != null)
                {
                    // A reader named "Reader 1" becomes the prefix "\\.\Reader 1\", which is
                    // prepended to each container name found on it.
                    readername = @"\\.\" + readername + @"\";
                }

				if (!Crypt32.CryptAcquireContext( ref Handle, 
					readername, 
					pp.ProviderName,
					pp.ProviderType, dwFlags))
					return(Crypt32.getLastError());

				int pcbData = Defin.MAX_PATH + 8;

                StringBuilder pbData = new StringBuilder(pcbData);
				// The first query passes CRYPT_FIRST and later ones pass 0; the loop ends when the
				// provider reports no further container.
				bool fSuccess = Crypt32.CryptGetProvParam( Handle, Defin.PP_CONTAINER, pbData, ref pcbData, Crypt32.CRYPT_FIRST );
                while (fSuccess)
                {
                    IntPtr HandleTmp = System.IntPtr.Zero;

					// A container is listed only if a context on prefix plus name can be opened;
					// that test context is released immediately, and the name is stored without
					// the reader prefix.
					if (Crypt32.CryptAcquireContext( ref HandleTmp, 
						readername + pbData.ToString(), 
						pp.ProviderName,
						pp.ProviderType, 0x60))
					{
                        Crypt32.CryptReleaseContext(HandleTmp, 0);
                        Array.Resize<string>(ref s, s.Length + 1);
                        s[s.Length - 1] = pbData.ToString();
					}
                    // The size is reset before each query because CryptGetProvParam overwrites
                    // pcbData with the length it actually returned.
                    pcbData = Defin.MAX_PATH + 8;
					pbData = new StringBuilder(pcbData);
					fSuccess = Crypt32.CryptGetProvParam( Handle, Defin.PP_CONTAINER, pbData, ref pcbData, 0 );
                }
                // Handle is reused for each reader, so it is released at the end of each pass
                // before the next acquire.
                Crypt32.CryptReleaseContext(Handle, 0);
            }
         
            return string.Empty;
        }

        public string GetnkiUID(object connectParam, string DeviceName, ref string uid)
        {
            // Takes the last path segment as the id; for example "\\.\Reader 1\cont01" gives
            // "cont01".
            uid = Path.GetFileName(DeviceName);
            return string.Empty;
        }

        /// <summary>
        /// This overload always reports 1.
        /// </summary>
        public string GetnkiUID(object connectParam, ref Int64 uid)
        {
            uid = 1;
            return string.Empty;
        }

        public string GetDeviceType(object connectParam, string DeviceName, ref int devtype)
        {
            devtype = 0xf0; // SDT_PKI...
            return string.Empty;
        }

        /// <summary>
        /// Exports the public key of the open container, trying key spec 2 and falling back to 1
        /// when the size query for 2 fails.
        /// </summary>
        public string GetPublicKeyInfo(object connectParam, ref CERT_PUBLIC_KEY_INFO pkinfo)
        {
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;

            int cbData = 0;

            bool fSuccess = true;
            // First call passes IntPtr.Zero to get only the required byte count in cbData.
            if (!Crypt32.CryptExportPublicKeyInfo(pp.Handle,
                2, Defin.X509_ASN_ENCODING,
                IntPtr.Zero, ref cbData))
            {
                // fSuccess records which key spec gave the size, so the export below uses the same
                // spec.
                fSuccess = false;
                if (!Crypt32.CryptExportPublicKeyInfo(pp.Handle,
                    1, Defin.X509_ASN_ENCODING,
                    IntPtr.Zero, ref cbData)) return (Crypt32.getLastError());
            }

            // The unmanaged buffer is freed in the finally block on every path, including the
            // error returns inside the try.
            IntPtr SubjectPublicKeyInfo = Marshal.AllocHGlobal(cbData);
            try
            {

            if (fSuccess)
            {
                if (!Crypt32.CryptExportPublicKeyInfo(pp.Handle,
                    2, Defin.X509_ASN_ENCODING, SubjectPublicKeyInfo, ref cbData))
                    return (Crypt32.getLastError());
            }
            else
            {
                if (!Crypt32.CryptExportPublicKeyInfo(pp.Handle,
                    1, Defin.X509_ASN_ENCODING, SubjectPublicKeyInfo, ref cbData))
                    return (Crypt32.getLastError());
            }

            pkinfo = new CERT_PUBLIC_KEY_INFO(SubjectPublicKeyInfo);

            return string.Empty;

            }
            finally
            {
                Marshal.FreeHGlobal(SubjectPublicKeyInfo);
            }
          }

        /// <summary>
        /// Returns the raw public key only for the one algorithm OID checked below; any other
        /// algorithm gives an unsupported-function message.
        /// </summary>
        public string GetOwnerPublicKey(object connectParam, ref byte[] qkey, bool shrinked)
        {
            CERT_PUBLIC_KEY_INFO pkinfo = new CERT_PUBLIC_KEY_INFO();

            string err = this.GetPublicKeyInfo(connectParam, ref pkinfo);
            if (err != string.Empty)
                return err;

            if (pkinfo.Algorithm.pszObjId == "1.2.804.1.1.1.1.2.1.1")
            {
                // Drops the first two bytes of the key blob; for example a 66-byte PublicKey
                // yields a 64-byte qkey.
                qkey = new byte[pkinfo.PublicKey.cbData - 2];
                Array.Copy(pkinfo.PublicKey.pbData, 2, qkey, 0, qkey.Length);
                return string.Empty;
            }

            return "GetOwnerPublicKey: Функция не поддерживается";
        }


        public string GetCryptoParamsData(object connectParam, int indx, ref byte[] param)
        {
            return "GetCryptoParamsData: Функция не поддерживается";
        }

        public string GetCryptoParamsSize(object connectParam, int indx, ref int size)
        {
            return "GetCryptoParamsSize: Функция не поддерживается";
        }


        /// <summary>
        /// Nothing is prepared here, so it always succeeds.
        /// </summary>
        public string InitDS(object connectParam)
        {
            return string.Empty;
        }

        /// <summary>
        /// Incremental signing is not provided; this method and DoFinal throw.
        /// </summary>
        public string BlockUpdate(object connectParam, byte[] block)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string DoFinal(object connectParam, ref byte[] output)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Signs a hash value the caller has already computed; block is installed with HP_HASHVAL,
        /// so its length must match the hash size of AlgID.
        /// </summary>
        public string SignHash(object connectParam, byte[] block, ref byte[] ds)
        {
            StringBuilder ret = new StringBuilder(0xff);
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;
            try
            {
                bool pinRetry = true;
                bool firstPass = true;
                // At most two attempts: after the first failure the cached PIN is presented again
                // once and the whole sequence is rerun; with no cached PIN, or after the second
                // failure, the last error is returned.
                for (; ; )
                {
                    if (!firstPass)
                    {
                        if (pinRetry && (pp.PIN != string.Empty))
                        {
                            pinRetry = false;
                            // If the provider rejects the cached PIN, the PIN is cleared, but the
                            // second attempt still runs.
                            if (!Crypt32.CryptSetProvParam(pp.Handle, 32, System.Text.Encoding.ASCII.GetBytes(pp.PIN + "\0"), 0))
                                pp.PIN = string.Empty;
                        }
                        else return ret.ToString();
                    }
                    ret = new StringBuilder(0xff);
                    firstPass = false;
                    IntPtr hHash = IntPtr.Zero;
                    // A failed CryptCreateHash continues before the try block, so there is no hash
                    // to destroy in that case.
                    if (!Crypt32.CryptCreateHash(pp.Handle, pp.AlgID, IntPtr.Zero, 0, ref hHash))
                        ret = new StringBuilder(Crypt32.getLastError());
                    if (ret.ToString() != "") continue;
                    try
                    {
                        if (!Crypt32.CryptSetHashParam(hHash, Defin.HP_HASHVAL, block, 0))
                            ret = new StringBuilder(Crypt32.getLastError());
                        if (ret.ToString() != "") continue;

                        int cbSignature = 0;
                        bool bSign = true;
                        // Size query with a null buffer, using key spec 2 first and 1 as fallback;
                        // bSign remembers which one worked so the real signature uses the same
                        // key.
                        if (!Crypt32.CryptSignHash(hHash, 2, null, 0, null, ref cbSignature))
                        {
                            if (!Crypt32.CryptSignHash(hHash, 1, null, 0, null, ref cbSignature))
                                ret = new StringBuilder(Crypt32.getLastError());
                            else
                                bSign = false;
                        }
                        if (ret.ToString() != "") continue;
                        // ds is replaced only after a size was obtained, so an early failure
                        // leaves the caller's array unchanged.
                        ds = new byte[cbSignature];

                        if (bSign)
                        {
                            if (!Crypt32.CryptSignHash(hHash, 2, null, 0, ds, ref cbSignature))
                                ret = new StringBuilder(Crypt32.getLastError());
                        }
                        else
                        {
                            if (!Crypt32.CryptSignHash(hHash, 1, null, 0, ds, ref cbSignature))
                                ret = new StringBuilder(Crypt32.getLastError());
                        }
                        if (ret.ToString() != "") continue;
                        // Leaving the loop with ret empty returns string.Empty; each continue
                        // inside the try still runs the finally that destroys the hash.
                        break;
                    }
                    finally
                    {
                        // Errors while destroying the hash are swallowed so that they cannot
                        // replace the signing result.
                        try
                        {
                            Crypt32.CryptDestroyHash(hHash);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            // Reached only through the break, and ret is empty at that point.
            return ret.ToString();
        }


        /// <summary>
        /// Same retry and key-spec fallback as SignHash, except that the raw data in block is
        /// hashed with CryptHashData instead of a precomputed hash value being installed.
        /// </summary>
        public string SignData(object connectParam, byte[] block, ref byte[] ds)
        {
            StringBuilder ret = new StringBuilder(0xff);
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;
            try
            {
                bool pinRetry = true;
                bool firstPass = true;
                for (; ; )
                {
                    if (!firstPass)
                    {
                        if (pinRetry && (pp.PIN != string.Empty))
                        {
                            pinRetry = false;
                            if (!Crypt32.CryptSetProvParam(pp.Handle, 32, System.Text.Encoding.ASCII.GetBytes(pp.PIN + "\0"), 0))
                                pp.PIN = string.Empty;
                        }
                        else return ret.ToString();
                    }
                    ret = new StringBuilder(0xff);
                    firstPass = false;
                    IntPtr hHash = IntPtr.Zero;
                    if (!Crypt32.CryptCreateHash(pp.Handle, pp.AlgID, IntPtr.Zero, 0, ref hHash))
                        ret = new StringBuilder(Crypt32.getLastError());
                    // A hash-creation failure skips the try, so no CryptDestroyHash runs for a
                    // handle that was never created.
                    if (ret.ToString() != "") continue;
                    try
                    {
                        // Просчитать хеш-код буфера....
                        if (!Crypt32.CryptHashData(hHash, block, block.Length, 0))
                            ret = new StringBuilder(Crypt32.getLastError());
                        if (ret.ToString() != "") continue;

                        int cbSignature = 0;
                        bool bSign = true;
                        // Key spec 2 is tried before 1 for the size query, and bSign keeps the
                        // choice for the signing call below.
                        if (!Crypt32.CryptSignHash(hHash, 2, null, 0, null, ref cbSignature))
                        {
                            if (!Crypt32.CryptSignHash(hHash, 1, null, 0, null, ref cbSignature))
                                ret = new StringBuilder(Crypt32.getLastError());
                            else
                                bSign = false;
                        }
                        if (ret.ToString() != "") continue;
                        // The signature buffer gets exactly the length the size query reported.
                        ds = new byte[cbSignature];

                        if (bSign)
                        {
                            if (!Crypt32.CryptSignHash(hHash, 2, null, 0, ds, ref cbSignature))
                                ret = new StringBuilder(Crypt32.getLastError());
                        }
                        else
                        {
                            if (!Crypt32.CryptSignHash(hHash, 1, null, 0, ds, ref cbSignature))
                                ret = new StringBuilder(Crypt32.getLastError());
                        }
                        if (ret.ToString() != "") continue;
                        break;
                    }
                    finally
                    {
                        try
                        {
                            Crypt32.CryptDestroyHash(hHash);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return ret.ToString();
        }

        /// <summary>
        /// Forwards only the hash to SignHash; keyid and tr are not used.
        /// </summary>
        public string SignCAReq(object connectParam, byte[] hash, int keyid, ref byte[] ds, ref byte[] tr)
        {
            return(SignHash(connectParam, hash, ref ds));
        }

        public string CreateFutureKey(object connectParam)
        {
            return "CreateFutureKey: Функция не поддерживается";
        }

        /// <summary>
        /// Reports success without doing anything.
        /// </summary>
        public string ActivateFutureKey(object connectParam)
        {
            return string.Empty; // NotSupport
        }

        public string GetFutureKey(object connectParam, ref byte[] qkey, bool shrinked)
        {
            return "GetFutureKey: Функция не поддерживается";
        }

        /// <summary>
        /// Reads the certificate stored on the container's key, spec 2 or else 1, with a size query
        /// followed by the real read.
        /// </summary>
        public string GetCert(object connectParam, int indx, ref byte[] buf)
        {
            // Values above 1 are rejected; any other indx is otherwise ignored, so each accepted
            // index returns the same certificate.
            if (indx > 1)return "Выход за пределы возможных значений";
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;
            IntPtr hKey = IntPtr.Zero;
			if (!Crypt32.CryptGetUserKey(pp.Handle, 2, ref hKey))
			{
				if (!Crypt32.CryptGetUserKey(pp.Handle, 1, ref hKey)) 
                    return (Crypt32.getLastError());
            }
            int pcbData = 0;
            try
            {
                if (!Crypt32.CryptGetKeyParam(hKey, Defin.KP_CERTIFICATE, null, ref pcbData, 0))
                    return (Crypt32.getLastError());
                buf = new byte[pcbData];
                if (!Crypt32.CryptGetKeyParam(hKey, Defin.KP_CERTIFICATE, buf, ref pcbData, 0))
                    return (Crypt32.getLastError());
            }
            finally
            {
                // The key handle is destroyed in finally, including after a failed read.
                Crypt32.CryptDestroyKey(hKey);
            }
            return string.Empty;
        }

        public string GetCACert(object connectParam, ref byte[] buf)
        {
            return "GetCACert: Функция не поддерживается";
        }

        /// <summary>
        /// Stores buf as the certificate property of the container key, preferring key spec 2 and
        /// falling back to 1.
        /// </summary>
        public string SetCert(object connectParam, byte[] buf)
        {
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;
            IntPtr hKey = IntPtr.Zero;
			if (!Crypt32.CryptGetUserKey(pp.Handle, 2, ref hKey))
            {
				if (!Crypt32.CryptGetUserKey(pp.Handle, 1, ref hKey))
                    return (Crypt32.getLastError());
            }
            try
            {
                if (!Crypt32.CryptSetKeyParam(hKey, Defin.KP_CERTIFICATE, buf, 0))
                    return (Crypt32.getLastError());
            }
            finally
            {
                Crypt32.CryptDestroyKey(hKey);
            }
            return string.Empty;
        }

        public string DelCert(object connectParam, byte indx)
        {
			// нельзя удалять сертификат - он являатеся частью контейнера
            return string.Empty;
        }

        public string SetCACert(object connectParam, byte[] buf)
        {
            return "SetCACert: Функция не поддерживается";
        }

        /// <summary>
        /// Resolves a container name to a full path "\\.\reader\container"; a non-empty deviceName
        /// on input is the reader to search, and an empty one searches the default location and
        /// then every reader.
        /// </summary>
        public string GetDeviceNameFromCardUID(object connectParam, string oxUID, ref string deviceName)
        {
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;

            IntPtr Handle = System.IntPtr.Zero;
            string readername = null;
            // With an empty deviceName, readername stays null, so the acquire below enumerates
            // without a reader prefix.
            if (deviceName != string.Empty)
                readername = @"\\.\" + deviceName + @"\";
         
            // dwFlags is used for the enumeration context and dwFlags1 for opening the matched
            // container; both gain 0x40 for PROV_RSA_FULL.
            int dwFlags = unchecked((int)0xF0000020);
            int dwFlags1 = 0x20;
            if (pp.ProviderType == Defin.PROV_RSA_FULL)
            {
                dwFlags |= 0x40;
                dwFlags1 |= 0x40;
            }

            if (!Crypt32.CryptAcquireContext( ref Handle, 
                readername, 
                pp.ProviderName,
                pp.ProviderType, dwFlags))
                return (Crypt32.getLastError());

            int pcbData = Defin.MAX_PATH + 8;

            StringBuilder pbData = new StringBuilder(pcbData);
            bool fSuccess = Crypt32.CryptGetProvParam( Handle, Defin.PP_CONTAINER, pbData, ref pcbData, Crypt32.CRYPT_FIRST );
            while (fSuccess)
            {
                // Container names are compared by exact, case-sensitive string equality with
                // oxUID.
                if (oxUID == pbData.ToString())
                {
                    if(deviceName != string.Empty)
                        deviceName = readername + oxUID;
                    else
                    {
                        // In the default-location case the reader is not known, so provider
                        // parameter 43 is read from a context on the matched container; for
                        // example "cont01" on reader "R1" gives "\\.\R1\cont01", and if that read
                        // fails the bare name is returned.
                        deviceName = oxUID;                        
                        int len = Defin.MAX_PATH + 8;
                        StringBuilder str = new StringBuilder(len);
                        IntPtr Handle1 = System.IntPtr.Zero;
                        if(Crypt32.CryptAcquireContext(ref Handle1, deviceName, pp.ProviderName,
                            pp.ProviderType, dwFlags1))
                        {
                            if(Crypt32.CryptGetProvParam(Handle1, 43, str, ref len, 0))
                                deviceName = @"\\.\" + str.ToString() + @"\" + deviceName;
                            Crypt32.CryptReleaseContext(Handle1, 0);
                        }
                    }
                    Crypt32.CryptReleaseContext(Handle, 0);

                    return string.Empty;
                }

                pcbData = Defin.MAX_PATH + 8;
                pbData = new StringBuilder(pcbData);
                fSuccess = Crypt32.CryptGetProvParam( Handle, Defin.PP_CONTAINER, pbData, ref pcbData, 0 );
            }
            Crypt32.CryptReleaseContext(Handle, 0);
            
            // Both search paths leave deviceName as it was when nothing matches, and that is what
            // the per-reader recursion below relies on.
            if (deviceName == string.Empty)
            {
                string[] readerList = new string[0];
                WinSCard.GetDeviceList(ref readerList, true);
                foreach (string dev in readerList)
                {
                    string dev1 = dev;
                    // Each recursive call gets a non-empty reader name, so it searches only that
                    // reader and does not recurse further.
                    if (this.GetDeviceNameFromCardUID(connectParam, oxUID, ref dev1) == string.Empty)
                    {
                        // A changed dev1 means the container was found on this reader; an
                        // unchanged one means the next reader is tried.
                        if (dev1 != dev)
                        {
                            deviceName = dev1;
                            return string.Empty;
                        }
                    }
                }
            }
            // Not finding the container also returns string.Empty, so callers must check whether
            // deviceName changed.
            return string.Empty;
        }

        /// <summary>
        /// The reader name is read from a context of DeviceName's own (the shared one may be closed
        /// or on another card) and passed to WinSCard.
        /// </summary>
        public string WaitChangeCardStatus(object connectParam, string DeviceName, ref int NewStatus)
        {
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;

            // NewStatus is zeroed here and not set again; the outcome of the wait comes back as
            // the returned string.
            NewStatus = 0;

            int pcbData = Defin.MAX_PATH + 8;
            StringBuilder pbData = new StringBuilder(pcbData);

            IntPtr handle = IntPtr.Zero;
            if (!Crypt32.CryptAcquireContext(ref handle, DeviceName, pp.ProviderName, pp.ProviderType, 0x60))
                return (Crypt32.getLastError());
            // The error text is captured before the context is released, so the release cannot
            // change the error being reported.
            bool read = Crypt32.CryptGetProvParam( handle, 43, pbData, ref pcbData, 0 );
            string error = read ? string.Empty : Crypt32.getLastError();
            Crypt32.CryptReleaseContext(handle, 0);
            if (!read)
                return error;

            return WinSCard.WaitChangeCardStatus( pbData.ToString() );
        }

        public string SetSessionKeyMac(object connectParam, ref byte[] sessionkey, int keyix, byte[] pInputToken)
        {
            return "SetSessionKeyMac: Функция не поддерживается"; // NotSupport
        }

        public string ChangePin(object connectParam, string pin, string newpin, byte typeChange)
        {
            return "ChangePin: Функция не поддерживается"; // NotSupport
        }

        /// <summary>
        /// Answers an authentication challenge by signing 16 fresh random bytes followed by
        /// AuthData, and returns both the random bytes and the signature.
        /// </summary>
        public string  DoAuthentification (object connectParam, byte[] AuthData, ref byte[] j16, ref byte[] ds)
        {
            TalvivioProviderConnectParams pp = (TalvivioProviderConnectParams)connectParam;

            j16 = new byte[16];
	        if (!Crypt32.CryptGenRandom( pp.Handle, 16, j16 )) return ( Crypt32.getLastError() );

            // For example, 32 bytes of AuthData give a 48-byte buffer: bytes 0 to 15 are j16 and
            // bytes 16 to 47 are AuthData.
            byte [] buf = new byte[AuthData.Length + 16];
            Array.Copy(j16, buf, j16.Length);
            Array.Copy(AuthData, 0, buf, j16.Length, AuthData.Length);
            string e = this.SignData(connectParam, buf, ref ds);
            if (e != string.Empty) return e;
            // The signature is returned with its byte order reversed from what CryptSignHash
            // produced.
            Array.Reverse(ds);

            return string.Empty;
        }


        #endregion

        #region IAuthNKIRemoting Members

        /// <summary>
        /// The RSA-specific members are not provided and throw.
        /// </summary>
        public string GetOwnerPublicKeyRsa(object connectParam, ref byte[] E, ref byte[] N)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetFutureKeyRsa(object connectParam, ref byte[] E, ref byte[] N)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string SignHashRsa(object connectParam, byte[] hash, int hashLen, int hashType, ref byte[] ds)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string SignCAReqRsa(object connectParam, int keyId, byte[] hash, int hashLen, int hashType, ref byte[] ds, ref byte[] tr)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Gives the same fixed device type as GetDeviceType, without looking at the handle.
        /// </summary>
        public string GetDeviceTypeByHandle(object connectParam, ref int devtype)
        {
            devtype = 0xf0; // SDT_PKI...
            return string.Empty;
        }
        #endregion
    }
}
