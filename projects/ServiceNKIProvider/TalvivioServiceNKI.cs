/*
 * Wraps a native smart-card library (nkidll) behind the EvdeLia IAuthNKIRemoting interface. Each
 * method reads the session handle from the caller's TalvivioServiceNKIConnectParams, calls one or
 * more native functions, and turns a nonzero return code into message text through
 * nkiErrorMsgLang. The class keeps no state of its own: the handle and the last verified PIN live
 * in the params object. GetAppIdent, OpenSession or CheckPin must therefore run before
 * handle-based calls. CheckPin stores the PIN, and the signing methods reuse it to re-verify once
 * when a signing attempt fails. Variable-size outputs are usually sized by first asking the
 * library for a length, then allocating and calling again.
 */
using System;
using EvdeLia;
using System.Text;

namespace ServiceNKIProvider
{
	/// <summary>
	/// Every public method expects connectParam to be a TalvivioServiceNKIConnectParams and reports
	/// failure as a non-empty message string, with an empty string meaning success.
	/// </summary>
	internal class TalvivioServiceNKI: EvdeLia.IAuthNKIRemoting
	{
		/// <summary>
		/// Single shared instance returned by TalvivioServiceNKIConnectParams.Func. It holds no
		/// per-connection data, so one instance serves every params object.
		/// </summary>
		internal static TalvivioServiceNKI ModNki = new TalvivioServiceNKI();

		public string GetAppIdent(ref object connectParam, string AppString)
		{			
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			// Any session already recorded on this params object is closed first. Exceptions from
			// the close are swallowed, so a stale handle cannot block reopening.
			if(Handle != -1)
			{
				try
				{
					nkidll.nkiCloseSessionEx(ref Handle);
				}
				catch{;}
			}			
            // A failed open returns the error message for its return code.
            int ret = nkidll.nkiOpenSessionEx(ref Handle, null, "pMarker=" + AppString + ";PriorityMarker=1;AskPin=0");
			((TalvivioServiceNKIConnectParams)connectParam).Handle = Handle;
			// The handle is written back before the return code is checked, so the params object
			// holds whatever the library left in Handle even when opening fails. This open passes
			// no device name.
			if (ret != 0)
			{
				// The 255-character buffer receives the message text for ret, and that text
				// becomes the non-empty failure result.
				StringBuilder Error = new StringBuilder(255);
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
				return Error.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Opens on the named device without closing any existing session first, unlike GetAppIdent
		/// and CheckPin. The handle is stored back even on failure.
		/// </summary>
		public string OpenSession(ref object connectParam, string DeviceName)
		{
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;			
            int ret = nkidll.nkiOpenSessionEx(ref Handle, DeviceName, "AskPin=0");
			((TalvivioServiceNKIConnectParams)connectParam).Handle = Handle;
			if (ret != 0)
			{
				StringBuilder Error = new StringBuilder(255);
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
				return Error.ToString();
			}
			return string.Empty;
		}

		public void CloseSession(ref object connectParam)
		{
			// Closes only when a session is recorded and ignores close errors. Handle is then
			// copied back, so the stored value is whatever nkiCloseSessionEx left in it.
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			if(Handle != -1)
			{
				try
				{
					nkidll.nkiCloseSessionEx(ref Handle);
				}
				catch{;}
			}
			((TalvivioServiceNKIConnectParams)connectParam).Handle = Handle;	
		}

		/// <summary>
		/// Reopens a fresh session on DeviceName tagged with AppString, then verifies pin. On
		/// success the PIN is kept in the params object, where SignHash, SignData and SignCAReq
		/// read it for their single re-verification.
		/// </summary>
		public string CheckPin(ref object connectParam, string DeviceName,string pin, string AppString)
		{
			StringBuilder Error = new StringBuilder(255);
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			int ret;

			if(Handle != -1)
			{
				try
				{
					nkidll.nkiCloseSessionEx(ref Handle);
				}
				catch{;}
			}
            ret = nkidll.nkiOpenSessionEx(ref Handle, DeviceName, "pMarker=" + AppString + ";PriorityMarker=1;AskPin=0");
			// If opening fails, the method returns before writing the handle back, so the params
			// object keeps its previous Handle value.
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
				return Error.ToString();
			}
			((TalvivioServiceNKIConnectParams)connectParam).PIN = string.Empty;
			// The stored PIN was cleared just above, so a failed check leaves no stored PIN and
			// the signing retry loops will not re-verify with a rejected one.
			ret = nkidll.nkiCheckPINEx(Handle, pin, pin.Length);

			((TalvivioServiceNKIConnectParams)connectParam).Handle = Handle;

			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
				return Error.ToString();
			}

			((TalvivioServiceNKIConnectParams)connectParam).PIN = pin;
           
			// Error was never written on this path, so this returns an empty string, meaning
			// success.
			return Error.ToString();
		}

		/// <summary>
		/// Probes whether the card will sign by signing the single byte 0x01, opening a session
		/// first if none is recorded. Because connectParam refers to the shared params object, the
		/// handle OpenSession stores stays there. Any exception yields false, and the signature
		/// itself is discarded.
		/// </summary>
		public bool IsCheckPin(object connectParam, string DeviceName)
		{
			byte[] ds = new byte[0];
			if(((TalvivioServiceNKIConnectParams)connectParam).Handle == -1) OpenSession(ref connectParam, DeviceName);
			try
			{
				return (SignData(connectParam, new byte[]{0x01}, ref ds) == string.Empty);
			}
			catch{return false;}
		}

		public string GetDeviceList(object connectParam, ref string[] s ,bool onlywithCard)
		{
            // The result array is reset to empty, so names from an earlier call never remain.
            Array.Resize(ref s, 0);
			StringBuilder Error = new StringBuilder(255);
            StringBuilder DeviceName = new StringBuilder(75);
            
			// Enumeration starts at index 1 and stops at the first nonzero return, growing the
			// array by one per device. For example, three devices succeed at indices 1, 2 and 3,
			// index 4 fails, and s ends with length 3. The name buffer is reused on each pass.
			int indx = 1;
            while (nkidll.nkiEnumDevices(indx,  onlywithCard, DeviceName) == 0)
			{
                Array.Resize(ref s, s.Length + 1);
                s[s.Length - 1] = DeviceName.ToString();
				indx++;
			}
			// Error is never filled here, so the result is always empty, even when no device is
			// found.
			return Error.ToString();
		}

		public string GetnkiUID(object connectParam, string DeviceName, ref string UID)
		{
			StringBuilder Error = new StringBuilder(255);
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			long uid = 0;
			
			// Looks the UID up by device name without using the session. UID is set from whatever
			// uid holds afterwards, even when the lookup failed.
			int ret = nkidll.nkiGetCardUIDFromDeviceName(DeviceName, ref uid);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			UID = EvdeLia.HexEncoding.ToString(uid);
			return Error.ToString();
		}
		
		public string GetnkiUID(object connectParam, ref long uid)
		{
			StringBuilder Error = new StringBuilder(255);
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			
			// Reads the UID through the open session handle instead of a device name.
			int ret = nkidll.nkiGetUID(Handle, ref uid);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}
		
		public string GetDeviceType(object connectParam, string DeviceName, ref int devtype)
		{
			StringBuilder Error = new StringBuilder(255);
			// Queries by device name, so no open session is needed.
			int ret = nkidll.nkiGetDeviceType(DeviceName, ref devtype);
			if (ret != 0) 
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string GetPublicKeyInfo(object connectParam, ref CERT_PUBLIC_KEY_INFO pkinfo)
		{
			// Returns a fixed message without calling the library; being non-empty, it reads as a
			// failure to callers.
			return "GetPublicKeyInfo: Функция не поддерживается"; 
		}

		public string GetOwnerPublicKey(object connectParam, ref byte[] qkey, bool shrinked)
		{
			StringBuilder Error = new StringBuilder(255);
			int size = 0;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			// A null buffer asks only for the size of crypto parameter 2.
			int ret = nkidll.nkiGetCryptoParams(Handle, 2, null, ref size);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
				return Error.ToString();
			}
			// The full key takes twice the reported size, while the shrinked form takes the
			// reported size as is. For example, a reported 32 gives a 64-byte qkey unless
			// shrinked.
			if(!shrinked)
			{
				size *= 2;
			}
			qkey = new byte[size];
			ret = nkidll.nkiGetOwnerPublicKey(Handle, qkey, shrinked);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string GetCryptoParamsData(object connectParam, int indx, ref byte[] param)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int size = 0;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			// Two-call pattern: the first call with a null buffer reports the size, and the second
			// fills an array of exactly that size.
			int ret = nkidll.nkiGetCryptoParams(Handle, (byte)indx, null, ref size);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
				return Error.ToString();
			}
			param = new byte[size];
			ret = nkidll.nkiGetCryptoParams(Handle, (byte)indx, param, ref size);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string GetCryptoParamsSize(object connectParam,int indx, ref int size)
		{
			StringBuilder Error = new StringBuilder(255) ;
			
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			// Performs only the size query of the two-call pattern, filling size through ref.
			int ret = nkidll.nkiGetCryptoParams(Handle, (byte)indx, null, ref size);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string InitDS(object connectParam)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			// The signing methods make this same call at the start of every attempt.
			int ret = nkidll.nkiInitDS(Handle, null);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string BlockUpdate(object connectParam, byte[] block)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public string DoFinal(object connectParam, ref byte[] output)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Makes at most two signing attempts. The first uses the session as is; if any step fails
		/// and a PIN is stored, the PIN is re-verified once and the whole sequence reruns,
		/// otherwise the last error is returned. For example, a signing failure with an empty
		/// stored PIN returns its message after one attempt.
		/// </summary>
		public string SignHash(object connectParam, byte[] block, ref byte[] ds)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int size = 0;
			int ret = 0;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			bool first = true;
			bool repeat = true;
			while(true)
			{
				// Reached only after a failed attempt. repeat allows a single re-verification, so
				// the loop always ends.
				if (!first)
				{
					string pin = ((TalvivioServiceNKIConnectParams)connectParam).PIN;
					if (repeat && pin != string.Empty)
					{
						repeat = false;
						ret = nkidll.nkiCheckPINEx(Handle, pin, pin.Length);
					}
					else
					{
						return Error.ToString();
					}
				}
				// Error is replaced each attempt, so the returned message comes from the most
				// recent failing step.
				Error = new StringBuilder(255);
				first = false;
				ret = nkidll.nkiInitDS(Handle, null);
				if (ret != 0)
				{
					nkidll.nkiErrorMsgLang(ret, 1049, Error);
					continue;
				}
				ret = nkidll.nkiGetCryptoParams(Handle, 3, null, ref size);
				if (ret != 0)
				{
					nkidll.nkiErrorMsgLang(ret, 1049, Error);
					continue;
				}
				// The signature buffer is twice the size reported for crypto parameter 3; for
				// example, 32 gives a 64-byte ds.
				size *= 2; 
				ds = new byte[size];

				ret = nkidll.nkiSignHash(Handle, block, ds);
				if (ret == 0)
				{
					break;
				}
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		/// <summary>
		/// Uses the same two-attempt sequence as SignHash, but signs the raw block and passes its
		/// length to the library.
		/// </summary>
		public string SignData(object connectParam, byte[] block, ref byte[] ds)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int size = 0;
			int ret = 0;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			bool first = true;
			bool repeat = true;
			while(true)
			{
				if (!first)
				{
					string pin = ((TalvivioServiceNKIConnectParams)connectParam).PIN;
					if (repeat && pin != string.Empty)
					{
						repeat = false;
						ret = nkidll.nkiCheckPINEx(Handle, pin, pin.Length);
					}
					else
					{
						return Error.ToString();
					}
				}
				Error = new StringBuilder(255);
				first = false;
				ret = nkidll.nkiInitDS(Handle, null);
				if (ret != 0)
				{
					nkidll.nkiErrorMsgLang(ret, 1049, Error);
					continue;
				}
				ret = nkidll.nkiGetCryptoParams(Handle, 3, null, ref size);
				if (ret != 0)
				{
					nkidll.nkiErrorMsgLang(ret, 1049, Error);
					continue;
				}
				size *= 2; 
				ds = new byte[size];

				ret = nkidll.nkiSignData(Handle, block, block.Length, ds);
				if (ret == 0)
				{
					break;
				}
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		/// <summary>
		/// Uses the same two-attempt sequence as SignHash, passing keyid through to the library and
		/// receiving a second output in tr.
		/// </summary>
		public string SignCAReq(object connectParam, byte[] hash, int keyid, ref byte[] ds, ref byte[] tr)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int size = 0;
			int ret = 0;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			bool first = true;
			bool repeat = true;
			while(true)
			{
				if (!first)
				{
					string pin = ((TalvivioServiceNKIConnectParams)connectParam).PIN;
					if (repeat && pin != string.Empty)
					{
						repeat = false;
						ret = nkidll.nkiCheckPINEx(Handle, pin, pin.Length);
					}
					else
					{
						return Error.ToString();
					}
				}
				Error = new StringBuilder(255);
				first = false;
				ret = nkidll.nkiInitDS(Handle, null);
				if (ret != 0)
				{
					nkidll.nkiErrorMsgLang(ret, 1049, Error);
					continue;
				}
				ret = nkidll.nkiGetCryptoParams(Handle, 3, null, ref size);
				if (ret != 0)
				{
					nkidll.nkiErrorMsgLang(ret, 1049, Error);
					continue;
				}
				size *= 2; 
				ds = new byte[size];
				// tr is reallocated at 16 bytes on every attempt, alongside ds.
				tr = new byte[16];
				ret = nkidll.nkiSignCAReq(Handle, hash, keyid, ds, tr);
				if (ret == 0)
				{
					break;
				}
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string CreateFutureKey(object connectParam)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			// Acts on the open session handle; the returned message is empty on success.
			int ret = nkidll.nkiCreateFutureKey(Handle);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}			
			return Error.ToString();
		}

		public string ActivateFutureKey(object connectParam)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			int ret = nkidll.nkiActivateFutureKey(Handle);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}			
			return Error.ToString();
		}

		public string GetFutureKey(object connectParam, ref byte[] qkey, bool shrinked)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int size = 0;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			// Sized like GetOwnerPublicKey: parameter 2's size, doubled unless shrinked.
			int ret = nkidll.nkiGetCryptoParams(Handle, 2, null, ref size);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
				return Error.ToString();
			}
			if(!shrinked)
			{
				size *= 2;
			}
			qkey = new byte[size];
			ret = nkidll.nkiGetFutureKey(Handle, qkey, shrinked);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string GetCert(object connectParam, int indx, ref byte[] buf)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int size = 0;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;

			// The certificate index is narrowed to a byte for both calls. The size query comes
			// first so that buf matches exactly.
			int ret = nkidll.nkiGetCertSize(Handle, (byte)indx, ref size);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
				return Error.ToString(); 
			}
			buf = new byte[size];
			ret = nkidll.nkiGetCert(Handle, (byte)indx, buf);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string GetCACert(object connectParam, ref byte[] buf)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int size = 0;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			int ret = nkidll.nkiGetCACert(Handle, null, ref size);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}

			// buf is allocated from whatever size holds after the query, then filled in a second
			// call.
			buf = new byte[size];
			ret = nkidll.nkiGetCACert(Handle, buf, ref size);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string SetCert(object connectParam, byte[] buf)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			int ret = nkidll.nkiSetCert(Handle, buf, buf.Length);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string DelCert(object connectParam, byte indx)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			int ret = nkidll.nkiDelCert(Handle, indx);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string SetCACert(object connectParam, byte[] buf)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			int ret = nkidll.nkiSetCACert(Handle, buf, buf.Length);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string GetDeviceNameFromCardUID(object connectParam, string oxUID, ref string deviceName)
		{
			StringBuilder Error = new StringBuilder(255) ;
			StringBuilder tmp = new StringBuilder(72);
			// oxUID is parsed as base-16 text, so "1A" becomes 26. Convert.ToInt64 throws on
			// non-hex input, and nothing here catches it.
			long uid = Convert.ToInt64(oxUID, 16);
			int ret = nkidll.nkiGetDeviceNameFromCardUID(tmp, uid);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			deviceName = tmp.ToString();
			// A lookup failure returns the error message; deviceName is still set from the buffer.
			return Error.ToString();
		}

		public string WaitChangeCardStatus(object connectParam, string DeviceName, ref int NewStatus)
		{
			StringBuilder Error = new StringBuilder(255) ;

			// Works by device name and fills NewStatus through ref.
			int ret = nkidll.nkiWaitChangeCardStatus(DeviceName, ref NewStatus);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string SetSessionKeyMac(object connectParam, ref byte[] sessionkey, int keyix, byte[] pInputToken)
		{
			StringBuilder Error = new StringBuilder(255) ;
			// The library writes into a fresh 32-byte array, so any array the caller passed in is
			// replaced.
			sessionkey = new byte[32];
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			int ret = nkidll.nkiSetSessionKeyMac(Handle, sessionkey, keyix, pInputToken);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string ChangePin(object connectParam, string pin, string newpin, byte typeChange)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			int ret = nkidll.nkiChangePIN(Handle, pin, newpin, typeChange);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}

		public string DoAuthentification(object connectParam, byte[] AuthData, ref byte[] j16, ref byte[] ds)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int size = 0;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			int ret = nkidll.nkiGetCryptoParams(Handle, 3, null, ref size);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
				return Error.ToString();
			}

			size *= 2;
			// The library returns a 16-byte part followed by the signature in one buffer of 16 + 2
			// × (parameter 3 size) bytes.
			byte[] result = new byte[16+size];
			ret = nkidll.nkiDoAuthentification(Handle, AuthData, result);
			if (ret != 0)
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
				return Error.ToString();
			}
			j16 = new byte[16];
			ds = new byte[2+size];
			Array.Copy(result, j16, 16);
			// ds gets a two-byte header, 0x04 followed by the signature length, before the
			// signature bytes. For example, a reported size of 32 doubles to 64 and gives an
			// 80-byte result; j16 takes bytes 0 to 15, and ds is 66 bytes starting 0x04, 64.
			ds[0] = 0x04;
			ds[1] = (byte)size;
			Array.Copy(result, 16, ds, 2, size);

			// j16 and ds are only assigned on this success path; both failure returns leave them
			// untouched.
			return string.Empty;
		}

		/// <summary>
		/// This and the other RSA variants below return a fixed non-empty message without calling
		/// the library, so callers see a failure.
		/// </summary>
		public string GetOwnerPublicKeyRsa(object connectParam, ref byte[] E, ref byte[] N)
		{
			return "Функция не поддерживается";
		}

		public string GetFutureKeyRsa(object connectParam, ref byte[] E, ref byte[] N)
		{
			return"Функция не поддерживается";
		}
		public string SignHashRsa(object connectParam, byte[] hash, int hashLen, int hashType, ref byte[] ds)
		{
			return "Функция не поддерживается";
		}

		public string SignCAReqRsa(object connectParam, int keyId, byte[] hash, int hashLen, int hashType, ref byte[] ds, ref byte[] tr)
		{
			return "Функция не поддерживается";
		}

		public string GetDeviceTypeByHandle(object connectParam, ref int devtype)
		{
			StringBuilder Error = new StringBuilder(255) ;
			int Handle = ((TalvivioServiceNKIConnectParams)connectParam).Handle;
			// Same device-type query as GetDeviceType, but through the open session handle instead
			// of a device name.
			int ret = nkidll.nkiGetDeviceTypeByHandle(Handle, ref devtype);

			if (ret != 0) 
			{
				nkidll.nkiErrorMsgLang(ret, 1049, Error);
			}
			return Error.ToString();
		}
	}
}
