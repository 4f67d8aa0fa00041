/*
 * Drives a PKCS#11 token through the BridaVia wrapper to serve the remote authentication
 * interface: it lists keys on all slots, opens a session on the slot holding a chosen key, logs in
 * with a PIN, reads the matching certificate and signs data or hashes with the matching private
 * key. GetDeviceList turns each matching public key into a name string, and OpenSession turns such
 * a name back into search bytes. OpenSession then stores that key's CKA_ID in own_ID_arr and the
 * open session handle in the connection parameters. GetCert, SignData, SignHash and
 * DoAuthentification all rely on that stored handle and ID, so OpenSession (directly or via
 * CheckPin) must succeed first. Most members report failure by returning the caught exception's
 * message and success by returning an empty string.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using EvdeLia;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Asn1.Pkcs;
using BridaVia.Pkcs11.Wrapper;
using System.Collections.Generic;

namespace ElneLio
{
      
    /// <summary>
    /// Keeps no instance fields, so every piece of per-connection state lives in the
    /// PKCS11ProviderConnectionParams object passed in as connectParam.
    /// </summary>
    public class PKCS11Provider: EvdeLia.IAuthNKIRemoting
    {
        /// <summary>
        /// Single shared instance created when the type is first used; sharing it is possible
        /// because all state travels in connectParam.
        /// </summary>
        internal static PKCS11Provider ModNki = new PKCS11Provider();
               

        #region	PRIVATE FUNCTIONS
        /// <summary>
        /// Stores the session handle on the connection parameters; the cast throws
        /// InvalidCastException if connectParam is any other type. A handle of 0 is what this class
        /// uses to mean no open session.
        /// </summary>
        private static void setHS(object connectParam, UInt32 _hs)
        {
            PKCS11ProviderConnectionParams p = (PKCS11ProviderConnectionParams)connectParam;
            p.SessionHandle = _hs;                     
        }

        /// <summary>
        /// Reads back the handle that setHS or OpenSession stored; 0 when no session has been
        /// opened or CloseSession ran last.
        /// </summary>
        private static UInt32 getHS(object connectParam)
        {
            PKCS11ProviderConnectionParams p = (PKCS11ProviderConnectionParams)connectParam;
            return p.SessionHandle;
        }              
        #endregion

        #region IAuthNKIRemoting Members

        public string ActivateFutureKey(object connectParam)
        {
            throw new NotImplementedException();
        }

        public string ChangePin(object connectParam, string pin, string newpin, byte typeChange)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// With a non-empty DeviceName it drops any current session, clears the stored PIN and
        /// reopens on the named key; with an empty name it reuses the session already held. Login
        /// is only sent when the session is not yet in the read/write user state, so repeating
        /// CheckPin on a logged-in session does not log in twice.
        /// </summary>
        public string CheckPin(ref object connectParam, string DeviceName, string pin, string AppString)
        {
            try
            {
                if(!string.IsNullOrEmpty(DeviceName))
                {
                    // Only close when a session exists, since 0 marks none.
                    if(getHS(connectParam) != 0)
                        CloseSession(ref connectParam);
                    ((PKCS11ProviderConnectionParams)connectParam).PIN=String.Empty;
                    
                    // OpenSession also refreshes own_ID_arr, which later certificate and key
                    // lookups use.
                    string result=OpenSession(ref connectParam, DeviceName);
                    // OpenSession returns an empty string on success, so any other value is its
                    // error text and is passed straight back.
                    if(result != String.Empty)  return result;
                }
                UInt32 hSession=getHS(connectParam);
                CK_SESSION_INFO si= 
                    ((PKCS11ProviderConnectionParams)connectParam).module.GetSessionInfo(hSession);
                // Skipping Login here avoids a second login on a session that is already logged
                // in.
                if(si.state!=(uint)CKS.RW_USER_FUNCTIONS)
                    ((PKCS11ProviderConnectionParams)connectParam).module.Login(hSession, CKU.USER, pin);                
            }
            catch(Exception e)
            {
                // Returning here leaves PIN empty when a device name was given, because it was
                // cleared before the reopen.
                return e.Message;
            }   
            ((PKCS11ProviderConnectionParams)connectParam).PIN = pin;
            // The PIN is kept only after the session and login steps have all succeeded.
            return String.Empty;
        }

        /// <summary>
        /// Unlike most members this has no try block, so a failure in the module's CloseSession
        /// reaches the caller as an exception and the handle is then not reset.
        /// </summary>
        public void CloseSession(ref object connectParam)
        {
            UInt32 hSession = getHS(connectParam);
            ((PKCS11ProviderConnectionParams)connectParam).module.CloseSession(hSession);
            // Resetting to 0 keeps the != 0 check in CheckPin from closing the same handle twice.
            setHS(connectParam, 0);
        }

        public string CreateFutureKey(object connectParam)
        {
            throw new NotImplementedException();
        }

        public string DelCert(object connectParam, byte indx)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Signs a 16-byte random challenge from the token followed by AuthData, using the current
        /// session; j16 returns the random part so the caller can rebuild the signed block.
        /// Example: 20 bytes of AuthData give a 36-byte Dst with the random bytes at 0..15 and
        /// AuthData at 16..35.
        /// </summary>
        public string DoAuthentification(object connectParam, byte[] AuthData, ref byte[] j16, ref byte[] ds)
        {
            // Uses whatever session OpenSession or CheckPin left in connectParam.
            UInt32 hSession=getHS(connectParam);
            //get random
            j16 = new byte[16];
            ((PKCS11ProviderConnectionParams)connectParam).module.GenerateRandom(hSession, j16);
            // The random prefix comes first, then the caller's data; SignData hashes this whole
            // block on the token.
            byte[] Dst=new byte[AuthData.Length + 16];
            Array.Copy(j16, Dst, j16.Length);
            Array.Copy(AuthData, 0, Dst, j16.Length, AuthData.Length);

            // If signing fails, j16 has already been filled but ds is left as it was.
            string result=SignData(connectParam, Dst, ref ds);
            if(result!=String.Empty) return result;

            //systems C->big endians, windows -> little endians (C# follows windows)
            Array.Reverse(ds);                      
            // SignData already reverses its output, so this second reversal restores token order
            // for key types other than 1, and for key type 1 it yields the 0x04, length, signature
            // layout that SignWrapper built before its reversal.
            return String.Empty;
        }

        public string GetAppIdent(ref object connectParam, string AppString)
        {
            throw new NotImplementedException();
        }

        public string GetCACert(object connectParam, ref byte[] buf)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Finds the certificate object whose CKA_ID equals own_ID_arr, as set by OpenSession, and
        /// copies its CKA_VALUE bytes into buf; GetPublicKeyInfo parses those bytes as an X.509
        /// certificate.
        /// </summary>
        public string GetCert(object connectParam, int indx, ref byte[] buf)
        {
            CK_ATTRIBUTE[] attributes = null;
            CK_ATTRIBUTE[] certIdAttributes = null;           
            UTF8Encoding encoding=new UTF8Encoding(); 
            try
            {
                //first get correct ID
                CKA _searchWith=((PKCS11ProviderConnectionParams)connectParam).searchWith;
                // Template matches certificate-class objects only, so the public and private keys
                // that share the same CKA_ID are not returned.
                attributes=new CK_ATTRIBUTE[]
                {                      
                    AttributeUtil.CreateClassAttribute(CKO.CERTIFICATE),
                    AttributeUtil.createAttribute(CKA.ID,((PKCS11ProviderConnectionParams)connectParam).own_ID_arr),
                };
                uint hSession=getHS(connectParam);
                ((PKCS11ProviderConnectionParams)connectParam).module.FindObjectsInit(hSession, attributes);
                // Asks for at most one handle; when none matches, objs[0] throws and the catch
                // returns that message.
                uint[] objs=((PKCS11ProviderConnectionParams)connectParam).module.FindObjects(hSession, 1);
                ((PKCS11ProviderConnectionParams)connectParam).module.FindObjectsFinal(hSession);

                //now get cert
                certIdAttributes = new CK_ATTRIBUTE[]
                {
                    AttributeUtil.createAttribute(CKA.VALUE)                        
                };                        
                ((PKCS11ProviderConnectionParams)connectParam).module.GetAttributeValue(hSession, objs[0], certIdAttributes);               
                // ulValueLen reports the byte length filled by GetAttributeValue; Marshal.Copy
                // then copies that many bytes out of unmanaged memory.
                buf=new byte[certIdAttributes[0].ulValueLen];
                Marshal.Copy(certIdAttributes[0].pValue, buf,0, buf.Length);                               
            }
            catch(Exception e)
            {
                return e.Message;
            }
            finally
            {
                    // Runs on success and failure alike, releasing the pValue buffer of every
                    // template attribute built above.
                    if(attributes!=null)
                    {
                        for(int i = 0; i < attributes.Length; i++)
                        {
                            KernelUtil.FreeHGlobal(attributes[i].pValue);
                        }
                    }
                    // Stays null if the search failed before the value template was built, and
                    // that case is skipped.
                    if(certIdAttributes!=null)
                    {
                        for(int i = 0; i < certIdAttributes.Length; i++)
                        {
                            KernelUtil.FreeHGlobal(certIdAttributes[i].pValue);
                        }
                    }
            }
            return String.Empty;
        }

        public string GetCryptoParamsData(object connectParam, int indx, ref byte[] param)
        {
            throw new NotImplementedException();
        }

        public string GetCryptoParamsSize(object connectParam, int indx, ref int size)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Rebuilds s from empty with one name per public key found on any slot, in slot order and
        /// then object order. Each name is the key's searchWith attribute: LABEL as UTF-8 text, ID
        /// prefixed with '#', EC_POINT and VALUE with '$', anything else with '?'. OpenSession
        /// accepts these names back and strips that first character for every kind except LABEL.
        /// </summary>
        public string GetDeviceList(object connectParam, ref string[] s, bool onlywithCard)
        {
            // Clears any earlier contents so a failed listing never mixes in names from a previous
            // call.
            Array.Resize(ref s, 0);
            CK_ATTRIBUTE[] attributes = null;
            CK_ATTRIBUTE[] certIdAttributes = null;
            
            UTF8Encoding encoding=new UTF8Encoding();

            try
            {
                //1 find devices
                List<UInt32> slots = ((PKCS11ProviderConnectionParams)connectParam).module.GetSlotList(false);
                // Index of the next free slot in s; it equals s.Length just before each append,
                // because s grows by exactly one per accepted object.
                int cntr=0;                
                // GetSlotList(false) asks for all slots, not only those with a token, so empty
                // readers are handled by the session check below.
                foreach(UInt32 slot in slots)
                {
                    //2. open session
                    uint hSession=0;
                    try
                    {
                        // Each slot gets its own short-lived session that is closed at the end of
                        // the loop body.
                        hSession = ((PKCS11ProviderConnectionParams)connectParam).module.OpenSession(slot, (uint)(CKF.SERIAL_SESSION|CKF.RW_SESSION),false);                        
                    }
                    catch(Exception ex)
                    {
                        // Slots whose open fails with a TOKEN_NOT_PRESENT message are skipped
                        // silently.
                        if(ex.Message.Contains("TOKEN_NOT_PRESENT"))
                            continue;
                    }
                    // The public-key template depends on keyType: 1 uses the fixed KEY_TYPE value
                    // shown, while 2 and 3 use identical templates with 0. BitConverter writes
                    // these values in the machine's byte order.
                    if(((PKCS11ProviderConnectionParams)connectParam).keyType==1)
                        attributes=new CK_ATTRIBUTE[]
                        {
                    AttributeUtil.CreateClassAttribute(CKO.PUBLIC_KEY),
                    AttributeUtil.createAttribute(CKA.TOKEN,new byte[]{1}),
                    AttributeUtil.createAttribute(CKA.KEY_TYPE,BitConverter.GetBytes(0x80420131u))
                         };
                    else if(((PKCS11ProviderConnectionParams)connectParam).keyType==2)
                        attributes=new CK_ATTRIBUTE[]
                        {
                    AttributeUtil.CreateClassAttribute(CKO.PUBLIC_KEY),
                    AttributeUtil.createAttribute(CKA.TOKEN,new byte[]{1}),
                    AttributeUtil.createAttribute(CKA.KEY_TYPE,BitConverter.GetBytes(0))
                        };
                    else if(((PKCS11ProviderConnectionParams)connectParam).keyType==3)
                        attributes=new CK_ATTRIBUTE[]
                        {
                    AttributeUtil.CreateClassAttribute(CKO.PUBLIC_KEY),
                    AttributeUtil.createAttribute(CKA.TOKEN,new byte[]{1}),
                    AttributeUtil.createAttribute(CKA.KEY_TYPE,BitConverter.GetBytes(0))
                        };
                    try
                    {                   
                    //2a. init operation for finding
                    ((PKCS11ProviderConnectionParams)connectParam).module.FindObjectsInit(hSession, attributes);
                        
                    //2b. find objects for matchig
                    uint[] objs=((PKCS11ProviderConnectionParams)connectParam).module.FindObjects(hSession, 100);
                    // The attribute chosen here decides both what is read from each key and which
                    // prefix its name gets.
                    CKA _searchWith = ((PKCS11ProviderConnectionParams)connectParam).searchWith;
                    // Up to 100 matching keys per slot are considered, each one on its own.
                    foreach(uint obj in objs)
                    {
                        // A fresh one-attribute template per object, so the inner finally frees
                        // exactly the buffer this object used.
                        certIdAttributes = new CK_ATTRIBUTE[]
                        {
                            AttributeUtil.createAttribute(_searchWith)
                        };
                        try
                        {
                        CK_ATTRIBUTE r=new CK_ATTRIBUTE();
                        try
                        {
                            // Objects that cannot report the attribute are skipped; the continue
                            // still passes through the finally below, which frees the buffer.
                            r=((PKCS11ProviderConnectionParams)connectParam).module.GetAttributeValue(hSession, obj, certIdAttributes)[0];
                        }
                        catch(Exception)
                        {
                            continue;
                        }
                        // A zero-length value would give an empty name, so such objects are left
                        // out.
                        if(r.ulValueLen==0) continue;
                        // certID holds the raw attribute bytes, used in the name either as text or
                        // through HexEncoding.
                        byte[] certID=new byte[r.ulValueLen];
                        Marshal.Copy(r.pValue, certID,0, (int)r.ulValueLen);                                                                                 
                        // Grow by one before writing s[cntr], keeping cntr equal to the old
                        // length.
                        Array.Resize(ref s, s.Length+1);
                        switch (_searchWith)
                        {
                            // LABEL names carry no prefix, which is why OpenSession decodes them
                            // whole as UTF-8.
                            case CKA.LABEL:
                                s[cntr]=encoding.GetString(certID);
                                break;
                            case CKA.ID:
                                // '#' marks an ID-based name; OpenSession drops this first
                                // character before hex decoding.
                                s[cntr]="#"+EvdeLia.HexEncoding.ToString(certID) ;
                                break;
                            case CKA.EC_POINT:
                                // EC_POINT and VALUE share the '$' prefix, so the name alone does
                                // not tell these two apart; the searchWith setting decides.
                                s[cntr] = "$" + EvdeLia.HexEncoding.ToString(certID);
                                break;
                            case CKA.VALUE:
                                s[cntr] = "$" + EvdeLia.HexEncoding.ToString(certID);
                                break;
                            default:
                                 // Any other attribute gets '?', also removed by OpenSession's
                                 // default branch.
                                 s[cntr]="?"+EvdeLia.HexEncoding.ToString(certID) ;
                                break;
                        }
                        
                        // Advanced only after a name has actually been stored.
                        cntr++;
                        }
                        finally
                        {
                        for(int i = 0; i < certIdAttributes.Length; i++)
                        {
                            KernelUtil.FreeHGlobal(certIdAttributes[i].pValue);
                        }
                        }
                    }                                                      
                    }
                    finally
                    {
                        // Frees this slot's search template whether or not the search threw.
                        if(attributes!=null)
                        {
                            for(int i = 0; i < attributes.Length; i++)
                            {
                                KernelUtil.FreeHGlobal(attributes[i].pValue);
                            }
                        }
                    }
                    //2c. stop finding
                    ((PKCS11ProviderConnectionParams)connectParam).module.FindObjectsFinal(hSession);
                    //3. here we have list
                    //4. close session
                    ((PKCS11ProviderConnectionParams)connectParam).module.CloseSession(hSession);                                                      
                }                    
            }
            catch(Exception ex)
            {
                    // Any uncaught failure stops the whole listing; s keeps the names gathered
                    // before it.
                    return ex.Message;
            }
            
            return String.Empty;
        }

        /// <summary>
        /// Lists every device and returns the first name that contains oxUID as an ordinal,
        /// case-sensitive substring. Example: a name "#00A1B2" matches oxUID "A1B2". If nothing
        /// matches, deviceName stays empty and the result is still an empty string, so callers must
        /// check deviceName.
        /// </summary>
        public string GetDeviceNameFromCardUID(object connectParam, string oxUID, ref string deviceName)
        {
            deviceName = "";
            string[] devlist = null;
            string res = GetDeviceList(connectParam, ref devlist, true);
            // A listing error is passed back and deviceName stays empty.
            if (!string.IsNullOrEmpty(res)) return res;
            foreach (string l in devlist)
            {
                if (l.Contains(oxUID))
                {
                    deviceName = l;
                    break;
                }
            }
            return String.Empty;
        }

        public string GetDeviceType(object connectParam, string DeviceName, ref int devtype)
        {
            // Reports the same fixed type for any device name.
            devtype = 241;
            return String.Empty;
        }

        public string GetDeviceTypeByHandle(object connectParam, ref int devtype)
        {
            throw new NotImplementedException();
        }

        public string GetFutureKey(object connectParam, ref byte[] qkey, bool shrinked)
        {
            throw new NotImplementedException();
        }

        public string GetFutureKeyRsa(object connectParam, ref byte[] E, ref byte[] N)
        {
            throw new NotImplementedException();
        }

        public string GetOwnerPublicKey(object connectParam, ref byte[] qkey, bool shrinked)
        {
            throw new NotImplementedException();
        }

        public string GetOwnerPublicKeyRsa(object connectParam, ref byte[] E, ref byte[] N)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads the certificate selected by own_ID_arr through GetCert, parses it with
        /// X509Certificate2 and copies its algorithm OID, encoded parameters and encoded key bits
        /// into pkinfo. Only GetCert's errors come back as a string; parsing failures here leave as
        /// exceptions.
        /// </summary>
        public string GetPublicKeyInfo(object connectParam, ref CERT_PUBLIC_KEY_INFO pkinfo)
        {
            byte[] buf=new byte[0];
            string result=GetCert(connectParam, 0, ref buf);
            // A failed certificate read returns before pkinfo is touched.
            if(!string.IsNullOrEmpty(result)) return result;
            X509Certificate2 s=new X509Certificate2(buf);
            System.Security.Cryptography.X509Certificates.PublicKey pk=s.PublicKey;
            DerObjectIdentifier oid=new DerObjectIdentifier(pk.Oid.Value);
            DerBitString key=new DerBitString(pk.EncodedKeyValue.RawData);
            DerSequence first=new DerSequence(oid,Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(pk.EncodedParameters.RawData));
            DerSequence data = new DerSequence(first, key);
                        
            // The algorithm part gets the OID string and a copy of the DER-encoded parameters,
            // with cbData set to the copied length.
            CERT_PUBLIC_KEY_INFO.CRYPT_ALGORITHM_IDENTIFIER special=new CERT_PUBLIC_KEY_INFO.CRYPT_ALGORITHM_IDENTIFIER();
            special.pszObjId=pk.Oid.Value;
            // Array.Resize on a null array allocates a new one of that size.
            Array.Resize(ref special.Parameters.pbData,pk.EncodedParameters.RawData.Length);
            Array.Copy(pk.EncodedParameters.RawData, special.Parameters.pbData, pk.EncodedParameters.RawData.Length);
            special.Parameters.cbData = special.Parameters.pbData.Length;
            pkinfo.Algorithm=special;

            // The key part is the raw encoded public key value, with cbData matching its length.
            CERT_PUBLIC_KEY_INFO.CRYPT_BIT_BLOB boll=new CERT_PUBLIC_KEY_INFO.CRYPT_BIT_BLOB();
            Array.Resize(ref boll.pbData,pk.EncodedKeyValue.RawData.Length);
            Array.Copy(pk.EncodedKeyValue.RawData, boll.pbData, pk.EncodedKeyValue.RawData.Length);
            boll.cbData=boll.pbData.Length;
            pkinfo.PublicKey=boll;

            return String.Empty;
        }

        public string GetnkiUID(object connectParam, ref long uid)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The device name is used directly as the identifier.
        /// </summary>
        public string GetnkiUID(object connectParam, string DeviceName, ref string uid)
        {
            uid = DeviceName;
            return String.Empty;
        }

        /// <summary>
        /// There is nothing to prepare before signing, so it always reports success.
        /// </summary>
        public string InitDS(object connectParam)
        {
            return String.Empty;
        }

        /// <summary>
        /// True only when the current session is in the read/write user state, meaning a login has
        /// succeeded on it. Any failure, such as asking about handle 0, counts as not logged in.
        /// </summary>
        public bool IsCheckPin(object connectParam, string DeviceName)
        {
            try
            {
                UInt32 hSession=getHS(connectParam);
                CK_SESSION_INFO si= 
                    ((PKCS11ProviderConnectionParams)connectParam).module.GetSessionInfo(hSession);
                if(si.state==(uint)CKS.RW_USER_FUNCTIONS)
                    return true;
                else 
                    return false;
            }
            catch
            {
                return false;
            }            
        }

        /// <summary>
        /// Finds the slot whose token holds a public key whose searchWith attribute equals the
        /// bytes encoded in DeviceName. On the first match it copies that key's CKA_ID into
        /// own_ID_arr and keeps the session open as the current one. Returns "Given key was not
        /// found" when no slot matches.
        /// </summary>
        public string OpenSession(ref object connectParam, string DeviceName)
        {                   
            CK_ATTRIBUTE[] attributes=null;
            bool found = false;            
            UInt32 session=0;
            // The same setting GetDeviceList used, so names must come from a listing made with the
            // same searchWith.
            CKA _searchWith=((PKCS11ProviderConnectionParams)connectParam).searchWith;
            byte[] certID = null;
            CK_ATTRIBUTE[] certIdAttributes = null;         
            try
            {          
            UTF8Encoding encoding = new UTF8Encoding();
            // Reverses GetDeviceList's naming: the one-character prefix is removed and the rest
            // goes to HexEncoding.GetBytes. LABEL is the only kind taken whole as UTF-8. Example:
            // "#0A1B" becomes the bytes HexEncoding.GetBytes makes of "0A1B".
            switch (_searchWith)
            {
                case CKA.ID:
                    // An empty DeviceName makes Substring(1) throw, which the catch returns as its
                    // message.
                    DeviceName = DeviceName.Substring(1);
                    certID = EvdeLia.HexEncoding.GetBytes(DeviceName);
                    break;
                case CKA.VALUE:
                    DeviceName = DeviceName.Substring(1);
                    certID = EvdeLia.HexEncoding.GetBytes(DeviceName);
                    break;
                case CKA.EC_POINT:
                    DeviceName = DeviceName.Substring(1);
                    certID = EvdeLia.HexEncoding.GetBytes(DeviceName);
                    break;
                // Labels were listed without a prefix, so nothing is stripped.
                case CKA.LABEL:
                    certID = encoding.GetBytes(DeviceName);
                    break;
                default:
                    DeviceName = DeviceName.Substring(1);
                    certID = EvdeLia.HexEncoding.GetBytes(DeviceName);
                    break;
            }
                //1find devices
                List<UInt32> slots = ((PKCS11ProviderConnectionParams)connectParam).module.GetSlotList(false);
                //2 for each device open session
                foreach(UInt32 slot in slots)
                {
                    //2. open session
                    try
                    {
                        // Opened read/write and serial, like the sessions GetDeviceList uses.
                        session = ((PKCS11ProviderConnectionParams)connectParam).module.OpenSession(slot, (uint)(CKF.SERIAL_SESSION|CKF.RW_SESSION),false);                        
                    }
                    catch(Exception e)
                    {
                        // A slot with no token is skipped; the next slot is tried.
                        if(e.Message.Contains("TOKEN_NOT_PRESENT"))
                            continue;
                    }
                    //2a. init operation for finding
                    attributes=new CK_ATTRIBUTE[]
                    {
                        AttributeUtil.CreateClassAttribute(CKO.PUBLIC_KEY),                    
                        AttributeUtil.createAttribute(_searchWith,certID)
                    };
                    ((PKCS11ProviderConnectionParams)connectParam).module.FindObjectsInit(session, attributes);
                    
                    //2b. find objects for matchig
                    uint[] objs=((PKCS11ProviderConnectionParams)connectParam).module.FindObjects(session, 1);
                    ((PKCS11ProviderConnectionParams)connectParam).module.FindObjectsFinal(session);
                    // Exactly one match is required before the key is taken from this slot.
                    if(objs.Length!=1) continue;
                    
                    // The CKA_ID read here is what GetCert, SignData and SignHash later search by.
                    certIdAttributes = new CK_ATTRIBUTE[]
                    {
                        AttributeUtil.createAttribute(CKA.ID)
                    };
                    ((PKCS11ProviderConnectionParams)connectParam).module.GetAttributeValue(session, objs[0], certIdAttributes);
                    // Resizing to the reported length before the copy lets the ID bytes fill the
                    // array exactly.
                    Array.Resize(ref ((PKCS11ProviderConnectionParams)connectParam).own_ID_arr,(int)certIdAttributes[0].ulValueLen);
                    Marshal.Copy(certIdAttributes[0].pValue, ((PKCS11ProviderConnectionParams)connectParam).own_ID_arr,0, (int)certIdAttributes[0].ulValueLen);
                    // Stops at the first matching slot, so later slots with the same key are never
                    // examined.
                    found = true;
                    // Frees the ID buffer once its bytes are in own_ID_arr.
                    KernelUtil.FreeHGlobal(certIdAttributes[0].pValue);
                    //object is found. leav session open. bye.
                    break;                                       
                }               
                // The handle is stored only on success, so a miss leaves the previous handle value
                // in place.
                if(found==true)
                    setHS(connectParam, session);
                else 
                    return "Given key was not found";
            }
            catch(Exception ex)
            {
                // Exception text from decoding, the slot list or the search is returned as the
                // error.
                return ex.Message;
            }
            finally
            {
                    // Releases the search template's buffers after the loop ends, whichever way it
                    // ended.
                    if(attributes!=null)
                    {
                        for(int i = 0; i < attributes.Length; i++)
                        {
                            KernelUtil.FreeHGlobal(attributes[i].pValue);
                        }
                    }                    
            }
            return String.Empty;
        }

        public string SetCACert(object connectParam, byte[] buf)
        {
            throw new NotImplementedException();
        }

        public string SetCert(object connectParam, byte[] certValue)
        {
            throw new NotImplementedException();
        }

        public string SetSessionKeyMac(object connectParam, ref byte[] sessionkey, int keyix, byte[] pInputToken)
        {
            throw new NotImplementedException();
        }        

        /// <summary>
        /// Treats the hash like any other and signs it with the current key through SignHash.
        /// </summary>
        public string SignCAReq(object connectParam, byte[] hash, int keyid, ref byte[] ds, ref byte[] tr)
        {
            
            return SignHash(connectParam, hash, ref ds);
            
        }

        public string SignCAReqRsa(object connectParam, int keyId, byte[] hash, int hashLen, int hashType, ref byte[] ds, ref byte[] tr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Wraps a signature as an ASN.1 OCTET STRING: tag 0x04, a BER length, then the signature
        /// bytes, and finally reverses the whole array. Example: a 64-byte signature gives 04 40
        /// followed by the 64 bytes, 66 bytes in all, which after reversal ends with 40 04.
        /// </summary>
        private byte[] SignWrapper(byte[] sign)
        {
            byte[] prefix=null;            
            // Short form: lengths below 128 fit in a single length byte.
            if(sign.Length<128) 
            {
                prefix=new byte[]{(byte)sign.Length};
            }                
            else if(sign.Length<255)
            {
                // 0x81 says one length byte follows. Example: 200 bytes gives 04 81 C8 before the
                // signature.
                prefix= new byte[]
                {
                    0x81,
                    (byte)sign.Length
                };
            }
            else if(sign.Length<(0xFFFF))
            {
                // 0x82 says two length bytes follow, high byte first; on a little-endian machine
                // BitConverter puts the high byte at index 1. Example: 255 bytes gives 04 82 00
                // FF.
                prefix= new byte[]
                {
                    0x82,
                    BitConverter.GetBytes(sign.Length)[1],
                    BitConverter.GetBytes(sign.Length)[0],
                };
            }
            else if(sign.Length<(0xFFFFFF))
            {
                prefix= new byte[]
                {
                    0x83,
                    BitConverter.GetBytes(sign.Length)[3],
                    BitConverter.GetBytes(sign.Length)[1],
                    BitConverter.GetBytes(sign.Length)[0],
                };
            }

            // One byte for the tag, then the prefix, then the signature.
            byte[] r=new byte[1+prefix.Length+sign.Length];
            r[0]=0x04;
            Array.Copy(prefix, 0, r, 1, prefix.Length);
            Array.Copy(sign,0,r,1+prefix.Length,sign.Length);

            // The reversal puts the wrapped value in reverse byte order, matching the reversed
            // output of the other key types in SignData and SignHash.
            Array.Reverse(r);
            return r;
        }

        /// <summary>
        /// Hashes block on the token with mechHash, finds the private key whose CKA_ID is
        /// own_ID_arr, and signs with mechSign. Key type 2 gets DigestWrapper's fixed prefix before
        /// the digest is signed; key type 1 gets its signature wrapped by SignWrapper, and every
        /// other type is returned byte-reversed. It runs in the stored session, so OpenSession must
        /// have set the handle and ID, and CheckPin is the step that logs that session in.
        /// </summary>
        public string SignData(object connectParam, byte[] block, ref byte[] ds)
        {
            CK_ATTRIBUTE[] attributes = null;
            CKA _searchWith=((PKCS11ProviderConnectionParams)connectParam).searchWith;     

            UTF8Encoding encoding = new UTF8Encoding();
            try
            {
                //0. get session
                uint hSession = getHS(connectParam);

                //0a. hash data
                CK_MECHANISM hashMech = new CK_MECHANISM();
                // DigestInit and Digest run as one single-part operation on the same session.
                hashMech.mechanism = ((PKCS11ProviderConnectionParams)connectParam).mechHash;
                ((PKCS11ProviderConnectionParams)connectParam).module.DigestInit(hSession,hashMech);
                // The digest is computed on the token, not in managed code.
                byte[] dh = ((PKCS11ProviderConnectionParams)connectParam).module.Digest(hSession,block);

                byte[] hash=null;
                // Only key type 2 gets the prefix; other key types sign the bare digest.
                if(((PKCS11ProviderConnectionParams)connectParam).keyType==2)                
                    hash=DigestWrapper(dh);
                else hash = dh;
                //1. prepare data for sign
                //1a. prepare mechanism for sign
                CK_MECHANISM signMech = new CK_MECHANISM();
                // The signing mechanism comes from the connection parameters, so it has to suit
                // the key found below.
                signMech.mechanism = ((PKCS11ProviderConnectionParams)connectParam).mechSign;
                
                //1b. find private key
                attributes = new CK_ATTRIBUTE[]
                {
                    AttributeUtil.CreateClassAttribute(CKO.PRIVATE_KEY),                    
                    AttributeUtil.createAttribute(CKA.ID,((PKCS11ProviderConnectionParams)connectParam).own_ID_arr)
                };
                ((PKCS11ProviderConnectionParams)connectParam).module.FindObjectsInit(hSession, attributes);
                // At most one key is taken; if none matches, objs[0] throws and the catch returns
                // the message.
                uint[] objs=((PKCS11ProviderConnectionParams)connectParam).module.FindObjects(hSession, 1);
                
                ((PKCS11ProviderConnectionParams)connectParam).module.FindObjectsFinal(hSession);
                
                //2. sign data
                ((PKCS11ProviderConnectionParams)connectParam).module.SignInit(hSession,signMech,objs[0]);
                // Sign signs the prepared bytes in one step after SignInit.
                byte[] sign=((PKCS11ProviderConnectionParams)connectParam).module.Sign(hSession,hash);
                if(((PKCS11ProviderConnectionParams)connectParam).keyType==1)
                    ds=SignWrapper(sign);
                else
                {
                    // Copy first, then reverse, so sign itself is left unchanged. Example: sign
                    // {01,02,03} gives ds {03,02,01}.
                    ds=new byte[sign.Length];
                    Array.Copy(sign, ds,sign.Length);
                    Array.Reverse(ds);
                }                                                         
            }
            catch (Exception ex)
            {                
                return ex.Message;
            }
            finally
            {
                // The key template's buffers are freed however the method exits.
                if(attributes!=null)
                {
                    for(int i = 0; i < attributes.Length; i++)
                    {
                        KernelUtil.FreeHGlobal(attributes[i].pValue);
                    }                    
                }

            }
            return String.Empty;
        }
        /// <summary>
        /// Returns a fixed byte prefix followed by block. Array.Resize keeps the prefix at the
        /// start, and the copy fills the added tail with the digest.
        /// </summary>
        private byte[] DigestWrapper(byte[] block)
        {
            byte[] hash=EvdeLia.HexEncoding.GetBytes("3021300906052B0E03021A05000414");
            Array.Resize(ref hash, hash.Length + block.Length);
            Array.Copy(block, 0, hash, hash.Length - block.Length, block.Length);
            return hash;
        }

        /// <summary>
        /// Same key lookup and output handling as SignData, but block is already a digest, so
        /// nothing is hashed on the token. Key type 2 still gets the DigestWrapper prefix.
        /// </summary>
        public string SignHash(object connectParam, byte[] block, ref byte[] ds)
        {
            CK_ATTRIBUTE[] attributes = null;
            CKA _searchWith=((PKCS11ProviderConnectionParams)connectParam).searchWith;
            
            
            UTF8Encoding encoding = new UTF8Encoding();
            try
            {

                //0. get session
                uint hSession = getHS(connectParam);


                //1. prepare data for sign
                //1a. prepare mechanism for sign
                CK_MECHANISM signMech = new CK_MECHANISM();
                // The same mechSign as SignData; no mechHash is used on this path.
                signMech.mechanism = ((PKCS11ProviderConnectionParams)connectParam).mechSign;                

                //1b. find private key
                attributes = new CK_ATTRIBUTE[]
                {
                    AttributeUtil.CreateClassAttribute(CKO.PRIVATE_KEY),                    
                    AttributeUtil.createAttribute(CKA.ID,((PKCS11ProviderConnectionParams)connectParam).own_ID_arr)
                };
                ((PKCS11ProviderConnectionParams)connectParam).module.FindObjectsInit(hSession, attributes);
                // At most one private key with the stored ID is taken; an empty result throws at
                // objs[0].
                uint[] objs=((PKCS11ProviderConnectionParams)connectParam).module.FindObjects(hSession, 1);
                
                ((PKCS11ProviderConnectionParams)connectParam).module.FindObjectsFinal(hSession);
                
                //2. sign data
                ((PKCS11ProviderConnectionParams)connectParam).module.SignInit(hSession,signMech,objs[0]);
                // Building the signing input after SignInit is fine, because the wrapping happens
                // only in managed memory.
                byte[] hash = null;
                if (((PKCS11ProviderConnectionParams)connectParam).keyType == 2)
                    hash = DigestWrapper(block);
                else hash = block;
                byte[] sign=((PKCS11ProviderConnectionParams)connectParam).module.Sign(hSession,hash);
                // Key type 1 gets the reversed OCTET STRING form; other types get the plain
                // signature reversed.
                if(((PKCS11ProviderConnectionParams)connectParam).keyType==1)
                    ds=SignWrapper(sign);
                else
                {
                    ds=new byte[sign.Length];
                    Array.Copy(sign, ds,sign.Length);
                    Array.Reverse(ds);
                }                
            }
            catch (Exception ex)
            {                
                return ex.Message;
            }
            finally
            {
                if(attributes!=null)
                {
                    for(int i = 0; i < attributes.Length; i++)
                    {
                        KernelUtil.FreeHGlobal(attributes[i].pValue);
                    }
                }
            }
            return String.Empty;
        } 

        public string SignHashRsa(object connectParam, byte[] hash, int hashLen, int hashType, ref byte[] ds)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Blocks or returns according to the module's WaitForSlotEvent with argument false. Only
        /// an exception changes the outcome; otherwise the result is always an empty string.
        /// </summary>
        public string WaitChangeCardStatus(object connectParam, string DeviceName, ref int NewStatus)
        {            
            try
            {
                //find out which slots has cards
                ((PKCS11ProviderConnectionParams)connectParam).module.WaitForSlotEvent(false);                
            }
            catch(Exception ex)
            {
                return ex.Message;
            }
            return String.Empty;
        }

        public string BlockUpdate(object connectParam, byte[] block)
        {
            throw new NotImplementedException();
        }

        public string DoFinal(object connectParam, ref byte[] output)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
