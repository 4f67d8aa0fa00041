/*
 * Exposes a device and key service over a key-carrier library, keeping all per-session state in
 * the NorriRoConnectParams passed as connectParam and cast back in each method. OpenSession
 * initializes the library and finds the device index by name. CheckPin opens that session, loads
 * the private key with the PIN and keeps the owner certificate. Signing then runs InitDS,
 * BlockUpdate and DoFinal in that order, which SignData, IsCheckPin and DoAuthentification chain.
 * CloseSession deinitializes the library and drops the key. Most other members return "Not
 * supported" or throw.
 */
using System;
using System.Text;
using EvdeLia;
using PelleNia;
using System.Threading;
using System.Security.Cryptography;

namespace DravaNo
{
    /// <summary>
    /// Интерфейс для NKIStorage
    /// </summary>
    internal class AuthNKINorriRo : IAuthNKIRemoting
    {
        // Для AuthNKI
        internal static AuthNKINorriRo ModNki = new AuthNKINorriRo();


        public string GetAppIdent(ref Object connectParam, string AppString)
        {
            return "Not supported";
        }

        // Cоздает сессию
        // Находим устройство по заданному имени
        public string OpenSession(ref Object connectParam, string DeviceName)
        {
            // A fresh CKeyCarriers is made per call; only connectParam carries state between
            // calls.
            CKeyCarriers c = new CKeyCarriers();
            NorriRoConnectParams aInit = (NorriRoConnectParams)connectParam;
            // Each call builds a new library and context in aInit, so the device search below runs
            // against a freshly initialized library.
            aInit.Initialize();
            int i = 0;
            string s;
            bool flag = false;
            // Devices are probed by increasing index until EnumDevices returns 16386. The matching
            // position becomes DeviceIndex, which ReadPrivateKey later uses. For example, with
            // devices "A" and "B" and DeviceName "b", the case-insensitive match stops at i = 1.
            while (c.EnumDevices(aInit.DeviceType, i, out s) != 16386)
            {
                if (DeviceName.Equals(s, StringComparison.InvariantCultureIgnoreCase)) // Игнорируем регистр
                {
                    aInit.DeviceIndex = i;
                    flag = true;
                    break;
                }
                i++; // След. устройство
            }
            // On a name miss the library set up above stays initialized; only CloseSession calls
            // DeInitialize.
            if (!flag)
                return "Неверное имя устройства: " + DeviceName;
            return String.Empty;
        }
        // Закрытие сессии
        public void CloseSession(ref Object connectParam)
        {
            NorriRoConnectParams aInit = (NorriRoConnectParams)connectParam;

            // DeInitialize also clears PrivKey, so signing fails after this until CheckPin runs
            // again; UserCertificate is kept.
            aInit.DeInitialize();
            
        }
        // Проверяет PIN и устанавливает его в connectParam, если pin верный
        public string CheckPin(ref Object connectParam, string DeviceName, string pin, string AppString)
        {
            // The session is reopened here, so callers need not call OpenSession first. A bad
            // device name is returned before any key read.
            string err = OpenSession(ref connectParam, DeviceName);
            if (err != String.Empty)
                return err;
            NorriRoConnectParams aInit = (NorriRoConnectParams)connectParam;     
            
            CKeyCarriers c = new CKeyCarriers();
            try
            {
                // The key is read from the device found by OpenSession, using its DeviceType and
                // DeviceIndex. PrivKey is what InitDS later requires.
                aInit.PrivKey = c.ReadPrivateKey(aInit.DeviceType, aInit.DeviceIndex, "", pin);
                
                // The owner certificate is stored as bytes so GetCert can return it without
                // touching the device.
                aInit.UserCertificate = aInit.PrivKey.GetOwner().SaveToBin();
            }
            catch (OblaNoException e)
            {
                // Only OblaNoException becomes a message; other exceptions reach the caller. The
                // pin string itself is not stored in PIN.
                return e.Message;
            }
            return String.Empty; // ошибку не возвращаем, т.к. следующий вызов может исправить ее
        }

        public bool IsCheckPin(Object connectParam, string DeviceName)
        {
            byte[] ds = new byte[0];
            // Signs the single byte 1 and discards the result. InitDS returns an error message
            // while PrivKey is null, so this is true only after a successful CheckPin in this
            // session. DeviceName is not consulted.
            return SignData(connectParam, new byte[] { 1 }, ref ds) == String.Empty;
        }

        // Функция для выдачи списка устройств
        // s - список выделеных nki устройств с именами и номерами
        // onlywithCard - TRUE - выдавать только устройства с карточкой,FALSE - выдавать все устройства

        public string GetDeviceList(Object connectParam, ref string[] s, bool onlywithCard)
        {
            NorriRoConnectParams aInit = (NorriRoConnectParams)connectParam;
            CKeyCarriers c = new CKeyCarriers();
            int i = 0;
            string ss;
            // Names are appended to whatever s already holds, one Array.Resize per device, so s
            // must be non-null on entry. Enumeration ends on the same 16386 result as in
            // OpenSession.
            while(c.EnumDevices(aInit.DeviceType, i, out ss) != 16386)
            {
                Array.Resize(ref s, s.Length + 1);
                s[s.Length - 1] = ss;
                i++; // След. устройство
            }
            return String.Empty;
        }

        public string GetnkiUID(Object connectParam, string DeviceName, ref string uid)
        {
            NorriRoConnectParams aInit = (NorriRoConnectParams)connectParam;
            CKeyCarriers c = new CKeyCarriers();
            // The uid comes from EnumTypes for the stored DeviceType. Any nonzero result becomes a
            // message; for example, 5 gives "Error code = 5".
            int res = c.EnumTypes(aInit.DeviceType, out uid);
            if (res != 0)
                return String.Format("Error code = {0}", res);
            return String.Empty;
        }

        public string GetnkiUID(Object connectParam, ref long uid)
        {
            return "Not supported";
        }

        public string GetDeviceType(Object connectParam, string DeviceName, ref int devtype)
        {
            NorriRoConnectParams aInit = (NorriRoConnectParams)connectParam;
            // The reported type is 208 bitwise-ORed with the stored DeviceType; for example,
            // DeviceType 1 yields 209.
            devtype = 208 |  aInit.DeviceType;
            return String.Empty;
        }

        public string GetOwnerPublicKey(Object connectParam, ref byte[] qkey, bool shrinked)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetCryptoParamsData(Object connectParam, int indx, ref byte[] param)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetCryptoParamsSize(Object connectParam, int indx, ref int size)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public string InitDS(Object connectParam)
        {
            NorriRoConnectParams aInit = (NorriRoConnectParams)connectParam;

            try
            {
                // Any exception, including the ArgumentNullException thrown when no private key is
                // loaded, is turned into its message.
                aInit.InitDS();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return String.Empty;
        }
        public string BlockUpdate(Object connectParam, byte[] block)
        {
            NorriRoConnectParams aInit = (NorriRoConnectParams)connectParam;
            // Unlike InitDS, exceptions here are not caught; calling this before InitDS throws to
            // the caller.
            aInit.BlockUpdate(block);
            return String.Empty;
        }
        public string DoFinal(Object connectParam, ref byte[] output)
        {
            NorriRoConnectParams aInit = (NorriRoConnectParams)connectParam;
            // The signature bytes are whatever ExtractDSFromCMS returns for the output of
            // GenerateDS, which ends the signer.
            output = NorriRoConnectParams.ExtractDSFromCMS(aInit.GenerateDS());            
            return String.Empty;
        }

        public string SignHash(Object connectParam, byte[] block, ref byte[] ds)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string SignData(Object connectParam, byte[] block, ref byte[] ds)
        {

            // The order InitDS, BlockUpdate, DoFinal is required, because BlockUpdate and
            // GenerateDS throw when no signer exists. The first non-empty message is returned and
            // the later steps are skipped.
            String s = InitDS(connectParam);
            if (s != String.Empty)
                return s;

            s = BlockUpdate(connectParam, block);
            if (s != String.Empty)
                return s;

            return DoFinal(connectParam, ref ds);

        }

        public string SignCAReq(Object connectParam, byte[] hash, int keyid, ref byte[] ds, ref byte[] tr)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string CreateFutureKey(Object connectParam)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string ActivateFutureKey(Object connectParam)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetFutureKey(Object connectParam, ref byte[] qkey, bool shrinked)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetCert(Object connectParam, int indx, ref byte[] buf)
        {
            NorriRoConnectParams aInit = (NorriRoConnectParams)connectParam;
            // buf is null until CheckPin has stored a certificate; indx does not select among
            // certificates.
            if (aInit.UserCertificate == null)
                buf = null;
            else buf = aInit.UserCertificate;

            return String.Empty;
        }

        public string GetCACert(Object connectParam, ref byte[] buf)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string SetCert(Object connectParam, byte[] buf)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string DelCert(Object connectParam, byte indx)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string SetCACert(Object connectParam, byte[] buf)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetDeviceNameFromCardUID(Object connectParam, String oxUID, ref String deviceName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        // Ожидание извлечения карточки
        public string WaitChangeCardStatus(Object connectParam, String DeviceName, ref int NewStatus)
        {
            // Blocks the calling thread for Int32.MaxValue milliseconds without reading the card,
            // leaving NewStatus unchanged.
            Thread.Sleep(Int32.MaxValue);
            return String.Empty;
        }

        public string SetSessionKeyMac(Object connectParam, ref byte[] sessionkey, int keyix, byte[] pInputToken)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string ChangePin(Object connectParam, string pin, string newpin, byte typeChange)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string DoAuthentification(Object connectParam, byte[] AuthData, ref byte[] j16, ref byte[] ds)
        {
            // A random 16-byte prefix is returned to the caller in j16, so the signer of the
            // combined message can be checked against it.
            j16 = new byte[16];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                rng.GetBytes(j16);
            // The signed message is j16 followed by AuthData. For example, 4 bytes of AuthData
            // give a 20-byte buffer, with j16 in positions 0 to 15 and AuthData in 16 to 19. A
            // null AuthData throws here.
            byte[] out_p = new byte[AuthData.Length + 16];
            Array.Copy(j16, out_p, j16.Length);
            Array.Copy(AuthData, 0, out_p, j16.Length, AuthData.Length);
            string ss = SignData(connectParam, out_p, ref ds);
            if (ss != String.Empty) return ss;
            return String.Empty;
        }

        public string GetOwnerPublicKeyRsa(Object connectParam, ref byte[] E, ref byte[] N)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetFutureKeyRsa(Object connectParam, ref byte[] E, ref byte[] N)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string SignHashRsa(Object connectParam, byte[] hash, int hashLen, int hashType, ref byte[] ds)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string SignCAReqRsa(Object connectParam, int keyId, byte[] hash, int hashLen, int hashType, ref byte[] ds, ref byte[] tr)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetDeviceTypeByHandle(Object connectParam, ref int devtype)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
