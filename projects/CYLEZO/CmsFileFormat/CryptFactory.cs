/*
 * Encrypts a byte payload to one recipient certificate as a PKCS#7 enveloped message, and decrypts
 * such a message, by calling the Windows CryptoAPI through P/Invoke. EncryptMessage opens a
 * key-less provider context, wraps the certificate bytes in a certificate context, and calls
 * CryptEncryptMessage. DecryptMessage opens a named key container, sets its PIN, and hands the
 * local machine store to CryptDecryptMessage. Both methods call the native function twice: first
 * with a null output buffer to learn the size, then with an array of that size. In both methods
 * the provider context is acquired first and released last.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace CmsFileFormat
{
    public class CryptFactory
    {
        private const int X509_ASN_ENCODING = 0x00000001;
        private const int PKCS_7_ASN_ENCODING = 0x00010000;
        /// <summary>
        /// Combined X.509 and PKCS#7 encoding flags: 0x00000001 | 0x00010000 = 0x00010001, used for
        /// both the certificate and the message.
        /// </summary>
        private const int MY_ENCODING_TYPE = (X509_ASN_ENCODING | PKCS_7_ASN_ENCODING);
        private const Int32 CERT_STORE_PROV_SYSTEM = 10;
        private const Int32 CERT_SYSTEM_STORE_SERVICES_ID = 5;
        private const Int32 CERT_SYSTEM_STORE_CURRENT_SERVICE_ID = 4;

        private const Int32 CERT_SYSTEM_STORE_LOCATION_SHIFT = 16;
        /// <summary>
        /// A store location ID is shifted into the high word of the CertOpenStore flags, so 4
        /// &lt;&lt; 16 gives 0x00040000.
        /// </summary>
        public const Int32 CERT_SYSTEM_STORE_CURRENT_SERVICE = (CERT_SYSTEM_STORE_CURRENT_SERVICE_ID << CERT_SYSTEM_STORE_LOCATION_SHIFT);
        public const Int32 CERT_SYSTEM_STORE_SERVICES = (CERT_SYSTEM_STORE_SERVICES_ID << CERT_SYSTEM_STORE_LOCATION_SHIFT);

        private const Int32 CERT_SYSTEM_STORE_LOCAL_MACHINE_ID = 2;
        /// <summary>
        /// 2 &lt;&lt; 16 = 0x00020000. DecryptMessage passes this so that the system store is
        /// opened for the local machine rather than the current user.
        /// </summary>
        private const Int32 CERT_SYSTEM_STORE_LOCAL_MACHINE = CERT_SYSTEM_STORE_LOCAL_MACHINE_ID << CERT_SYSTEM_STORE_LOCATION_SHIFT;

        private const Int32 CERT_SYSTEM_STORE_CURRENT_USER_ID = 1;
        /// <summary>
        /// 1 &lt;&lt; 16 = 0x00010000.
        /// </summary>
        public const Int32 CERT_SYSTEM_STORE_CURRENT_USER = (CERT_SYSTEM_STORE_CURRENT_USER_ID << CERT_SYSTEM_STORE_LOCATION_SHIFT);
        private const int PP_KEYEXCHANGE_PIN = 32;
        /// <summary>
        /// Lets a provider context be acquired without a key container. Encryption only needs the
        /// recipient's public key, which comes from the certificate.
        /// </summary>
        private const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
        private const int CRYPT_SILENT = 0x00000040;

        /// <summary>
        /// EncryptMessage uses this content-encryption algorithm OID when the caller passes a null
        /// or empty OID.
        /// </summary>
        private const string DefaultBKPEncryptionAlg = "1.2.804.2.1.1.1.1.1.3";


        private const int FORMAT_MESSAGE_IGNORE_INSERTS = 512;
        private const int FORMAT_MESSAGE_FROM_SYSTEM = 4096;

        [DllImport("Kernel32.dll")]
        public static extern uint GetLastError();

        [DllImport("Crypt32.dll", SetLastError = true)]
        public static extern IntPtr CertCreateCertificateContext(uint dwCertEncodingType, byte[] pbCertEncoded, uint cbCertEncoded);

        #region public structures

        /// <summary>
        /// The encrypt call below never fills Parameters (Mono cannot marshal a byte array field).
        /// </summary>
        public struct CRYPTOAPI_BLOB
        {
            /// <summary>
            /// Pointer and length are kept as separate native fields, so any parameter bytes would
            /// have to live in unmanaged memory.
            /// </summary>
            public IntPtr pbData;
            public uint cbData;
        };

        public struct CRYPT_ALGORITHM_IDENTIFIER
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public String pszObjId;
            /// <summary>
            /// Left zeroed by EncryptMessage, so no algorithm parameters are sent with the OID.
            /// </summary>
            public CRYPTOAPI_BLOB Parameters;
        }

        /// <summary>
        /// Field order and types must match the native CRYPT_ENCRYPT_MESSAGE_PARA layout, because
        /// the struct is passed by reference to CryptEncryptMessage.
        /// </summary>
        public struct CRYPT_ENCRYPT_MESSAGE_PARA
        {
            public uint cbSize;
            public uint dwMsgEncodingType;
            public IntPtr hCryptProv;
            public CRYPT_ALGORITHM_IDENTIFIER ContentEncryptionAlgorithm;
            public IntPtr pvEncryptionAuxInfo;
            public uint dwFlags;
            public uint dwInnerContentType;
        };

        /// <summary>
        /// rghCertStore points to an unmanaged array of store handles, and cCertStore gives how
        /// many entries it holds. DecryptMessage fills it with one handle.
        /// </summary>
        public struct CRYPT_DECRYPT_MESSAGE_PARA
        {
            public uint cbSize;
            public uint dwMsgAndCertEncodingType;
            public uint cCertStore;
            public IntPtr rghCertStore;
            public uint dwFlags;
        };

        #endregion

        [DllImport("Crypt32.dll", SetLastError = true)]
        public static extern bool CryptEncryptMessage(ref CRYPT_ENCRYPT_MESSAGE_PARA pEncryptPara,
            uint cRecipientCert,
            IntPtr[] rgpRecipientCert,
            [In] byte[] pbToBeEncrypted,
            uint cbToBeEncrypted,
            [Out] byte[] pbEncryptedBlob,
            out uint pcbEncryptedBlob);

        [DllImport("Crypt32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool CryptDecryptMessage(
            ref CRYPT_DECRYPT_MESSAGE_PARA pDecryptPara,
            [In] byte[] pbEncryptedBlob,
            uint cbEncryptedBlob,
            byte[] pbDecrypted,
            ref uint pcbDecrypted,
            IntPtr ppXchgCert);

        [DllImport("Crypt32.dll", SetLastError = true)]
        public static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        [DllImport("Crypt32.dll", SetLastError = true)]
        public static extern IntPtr CertOpenSystemStore(IntPtr hprov, [MarshalAs(UnmanagedType.LPStr)] string szSubsystemProtocol);

        [DllImport("Crypt32.dll", SetLastError = true)]
        public static extern IntPtr CertOpenStore(IntPtr lpszStoreProvider, uint dwMsgAndCertEncodingType, IntPtr hCryptProv, uint dwFlags, [In] byte[] pvPara);

        [DllImport("Crypt32.dll", SetLastError = true)]
        public static extern bool CertCloseStore(IntPtr store, uint dwFlags);

        [DllImport("Crypt32.dll", SetLastError = true)]
        public static extern int CertEnumCertificatesInStore(IntPtr hCertStore, int pPrevCertContext);

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern bool CryptAcquireContext(ref IntPtr phProv, [MarshalAs(UnmanagedType.LPStr)] string pszContainer, [MarshalAs(UnmanagedType.LPStr)] string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern bool CryptSetProvParam(IntPtr hProv, uint dwParam, [MarshalAs(UnmanagedType.LPStr)] string pbData, uint dwFlags);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern uint FormatMessage(uint dwFlags, IntPtr lpSource,
           uint dwMessageId, uint dwLanguageId, [Out] byte[] lpBuffer, uint nSize,
           byte[] Arguments);

        /// <summary>
        /// Шифрування повідомлення 
        /// </summary>
        /// <param name="providerType">Підтримуваний тип криптопровайдера</param>
        /// <param name="data">Байти зашифровуваних даних</param>
        /// <param name="certForEncryption">Байти даних сертифікату, з технологічним ключем для шифрування</param>
        /// <param name="encAlgOiD">Oid алгоритму схеми узгодження ключів</param>
        /// <returns>Зашифровані байти даних</returns>
        public static byte[] EncryptMessage(uint providerType, byte[] data, byte[] certForEncryption, string encAlgOiD)
        {
            IntPtr hCryptProv = IntPtr.Zero;

            // Acquires the context with CRYPT_SILENT, so the provider must not show UI. A null
            // container name works here together with CRYPT_VERIFYCONTEXT.
            if (!CryptAcquireContext(ref hCryptProv, null, null, providerType, CRYPT_VERIFYCONTEXT | (uint)CRYPT_SILENT))
                throw new Exception(String.Format("Помилка при шифруванні! Помилка відкриття контексту криптопровайдера {0}: Error {1:X}", providerType, (uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error()));

            // The certificate bytes must be DER-encoded. The context created here is the one freed
            // at the end of the method.
            IntPtr pCertContext = CertCreateCertificateContext(MY_ENCODING_TYPE, certForEncryption, (uint)certForEncryption.Length);

            CRYPT_ALGORITHM_IDENTIFIER encryptAlgorithm = new CRYPT_ALGORITHM_IDENTIFIER();
            // Sets the algorithm used to encrypt the message content.
            encryptAlgorithm.pszObjId = String.IsNullOrEmpty(encAlgOiD) ? DefaultBKPEncryptionAlg : encAlgOiD;

            CRYPT_ENCRYPT_MESSAGE_PARA encodingPara = new CRYPT_ENCRYPT_MESSAGE_PARA();
            // The native API reads cbSize to tell which struct layout it was given, so cbSize is
            // taken from the marshalled size, not the managed size.
            encodingPara.cbSize = (uint)Marshal.SizeOf(encodingPara);
            encodingPara.ContentEncryptionAlgorithm = encryptAlgorithm;
            encodingPara.dwFlags = CRYPT_SILENT;           
            encodingPara.dwMsgEncodingType = MY_ENCODING_TYPE;
            encodingPara.hCryptProv = hCryptProv;

            // The array holds exactly one recipient, which matches the count of 1 passed to both
            // CryptEncryptMessage calls.
            var rgpRecipientCert = new IntPtr[1];
            rgpRecipientCert[0] = pCertContext;

            uint cbEncryptedBlob;
            // Size query: with a null output buffer the call only writes the required length into
            // cbEncryptedBlob.
            if (!CryptEncryptMessage(ref encodingPara, 1, rgpRecipientCert, data, (uint)data.Length, null, out cbEncryptedBlob))
            {
                var err = (uint)Marshal.GetLastWin32Error();
                // FormatMessage text longer than 512 bytes is cut off, and unused bytes decode as
                // trailing NUL characters.
                var psOut = new byte[512];
                // Asks the system for the text of the Win32 error code. Language 0 lets the system
                // pick the language, and IGNORE_INSERTS leaves placeholders unexpanded because no
                // arguments are passed.
                FormatMessage(FORMAT_MESSAGE_IGNORE_INSERTS | FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, err, 0, psOut, (uint)psOut.Length, null);
                var enc = new UTF8Encoding();
                var e = enc.GetString(psOut);
                throw new Exception(String.Format("Помилка при шифруванні! Неможливо отримати довжину шифр-тексту: Error {0:X} ", err) + e);
            }

            // Sized from the first call. The second call writes the encrypted message into this
            // buffer.
            var pbEncryptedBlob = new byte[cbEncryptedBlob];

            if (!CryptEncryptMessage(ref encodingPara, 1, rgpRecipientCert, data, (uint)data.Length, pbEncryptedBlob, out cbEncryptedBlob))
                throw new Exception(String.Format("Помилка при шифруванні: Error {0:X}", CryptFactory.GetLastError()));

            // Cleanup runs in reverse order of acquisition: the certificate context is freed
            // first, then the provider context.
            if (!CertFreeCertificateContext(pCertContext))
                throw new Exception(String.Format("Помилка при шифруванні! Неможливо вивільнити контекст сертифікату для шифрування: Error {0:X}", (uint)Marshal.GetLastWin32Error()));

            if (!CryptReleaseContext(hCryptProv, 0))
                throw new Exception(String.Format("Помилка при шифруванні! Неможливо вивільнити контекст криптопровайдера 805: Error {0:X}", (uint)Marshal.GetLastWin32Error()));

            return pbEncryptedBlob;
        }

        /// <summary>
        /// Розшифрування повідомлення
        /// </summary>
        /// <param name="providerType">Підтримуваний тип криптопровайдера</param>
        /// <param name="encData">Байти зашифрованих даних</param>
        /// <param name="containerName">Назва ключового контейнеру</param>
        /// <param name="pin">Пін-код до контейнеру</param>
        /// <returns>Розшифровані байти даних</returns>
        public static byte[] DecryptMessage(uint providerType, byte[] encData, string containerName, String pin)
        {
            IntPtr hCryptProv = IntPtr.Zero;

            // No CRYPT_VERIFYCONTEXT here: decryption needs the private key, so the named
            // container has to be opened.
            if (!CryptAcquireContext(ref hCryptProv, containerName, null, providerType, CRYPT_SILENT))
            throw new Exception(String.Format("Помилка при розшифруванні! Помилка відкриття контексту криптопровайдера {0}: Error {1:X}", providerType, (uint)Marshal.GetLastWin32Error()));

            // Sends the PIN as the key-exchange PIN before decrypting. If it is rejected, the
            // context is released before the exception is thrown.
            if (!CryptSetProvParam(hCryptProv, PP_KEYEXCHANGE_PIN, pin, 0))
            {
                // The error code is captured before CryptReleaseContext runs, because that call
                // could overwrite it.
                var pinErr = (uint)Marshal.GetLastWin32Error();
                CryptReleaseContext(hCryptProv, 0);
                throw new Exception(String.Format("Помилка при розшифруванні! Невірний ПІН: Error {0:X}", pinErr));
            }

            // The store name is stored as two-byte characters followed by a zero pair, the form
            // CertOpenStore reads through pvPara for the system store provider.
            var certificateStoreName = new byte[] { 0x4d, 0x00, 0x59, 0x00, 0x00, 0x00 }; //"MY"
            // CryptDecryptMessage searches these stores for a recipient certificate whose private
            // key the open context can use.
            var store = CertOpenStore((IntPtr)CERT_STORE_PROV_SYSTEM, X509_ASN_ENCODING, IntPtr.Zero, CERT_SYSTEM_STORE_LOCAL_MACHINE, certificateStoreName);

            var decPara = new CRYPT_DECRYPT_MESSAGE_PARA();
            decPara.cbSize = (uint)Marshal.SizeOf(decPara);
            decPara.cCertStore = 1;
            // Allocates one pointer-sized slot for the single store handle. It is freed on every
            // exit path after this point.
            decPara.rghCertStore = Marshal.AllocHGlobal(IntPtr.Size);
            decPara.dwFlags = CRYPT_SILENT;
            decPara.dwMsgAndCertEncodingType = MY_ENCODING_TYPE;
            // Writes the store handle into the slot, matching cCertStore = 1.
            Marshal.WriteIntPtr(decPara.rghCertStore, store);

            //here will be setted actual size of decrypted data
            uint cbDecrypted = 0;

            // Size query with a null output buffer. Passing IntPtr.Zero for ppXchgCert means the
            // matching recipient certificate is not returned.
            if (!CryptDecryptMessage(ref decPara, encData, (uint)encData.Length, null, ref cbDecrypted, IntPtr.Zero))
            {
                // On each failure path the store, the unmanaged handle array and the provider
                // context are released before throwing.
                var lenErr = (uint)Marshal.GetLastWin32Error();
                CertCloseStore(store, 0);
                Marshal.FreeHGlobal(decPara.rghCertStore);
                CryptReleaseContext(hCryptProv, 0);
                throw new Exception(String.Format("Помилка при розшифруванні! Неможливо отримати довжину тексту: Error {0:X}", lenErr));
            }

            // Sized from the first call. If the second call reports fewer bytes, the array still
            // keeps the first length.
            var pbDecrypted = new byte[cbDecrypted];

            if (!CryptDecryptMessage(ref decPara, encData, (uint)encData.Length, pbDecrypted, ref cbDecrypted, IntPtr.Zero))
            {
                var decErr = (uint)Marshal.GetLastWin32Error();
                CertCloseStore(store, 0);
                Marshal.FreeHGlobal(decPara.rghCertStore);
                CryptReleaseContext(hCryptProv, 0);
                throw new Exception(String.Format("Помилка при розшифруванні: Error {0:X}", decErr));
            }

            // The store is closed before the handle array is freed and the context released, so
            // every resource is released whether this close succeeds or fails.
            if (!CertCloseStore(store, 0))
            {
                var closeErr = (uint)Marshal.GetLastWin32Error();
                Marshal.FreeHGlobal(decPara.rghCertStore);
                CryptReleaseContext(hCryptProv, 0);
                throw new Exception(String.Format("Помилка про розшифруванні! Помилка при закритті сховища сертифікатів: Error {0:X}", closeErr));
            }

            // On success the unmanaged slot and the provider context are released last. The return
            // value of the release is not checked here.
            Marshal.FreeHGlobal(decPara.rghCertStore);
            CryptReleaseContext(hCryptProv, 0);

            return pbDecrypted;
        }
    }
}
