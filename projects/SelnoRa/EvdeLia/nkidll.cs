/*
 * Declares the entry points of nkiserviceuse.dll for managed callers and adds text helpers: a
 * device-type code to name mapper, and a distinguished-name normaliser built on a quoted-value
 * splitter. DNSort hands the name to separate, which calls ReadPrefixedValue repeatedly. Each call
 * reads one value from the front of the remaining string and reports how many characters to cut.
 * DNSort then trims, sorts and rejoins the parts, moves a cn= part to the front and reworks
 * backslashes. The helpers keep no state between calls.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace EvdeLia
{
	/// <summary>
	/// Except NkiServiceIsOpenSession and NkiServiceIsCheckPin, which answer through a ref bool,
	/// every import passes a StringBuilder res last for the native side to write into. That
	/// StringBuilder needs enough capacity before the call.
	/// </summary>
	internal class nkidll
	{
		#region NKIService.h' functions import

		//-------------------------------- NKIService.h's functions import ---------------------------

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetAppIdent", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetAppIdent(ref int Handle, string AppString, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetDefaultDevice", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetDefaultDevice(Int32 Handle, System.Text.StringBuilder DeviceName, System.Text.StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetDefaultNKIUID", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetDefaultNKIUID(Int32 Handle, ref Int64 SN, System.Text.StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceIsOpenSession", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceIsOpenSession(Int32 Handle, string DeviceName, ref bool res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceCheckPin", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceCheckPin(Int32 Handle, string pin, System.Text.StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceOpenSessionFile", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceOpenSessionFile(Int32 Handle, string DeviceName, string pData, System.Text.StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceOpenSession", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceOpenSession(Int32 Handle, string DeviceName, System.Text.StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceChangePin", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceChangePin(Int32 Handle, string pin, string newpin, byte typeChange, System.Text.StringBuilder res);
		
		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceChangePassword", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceChangePassword(Int32 Handle, string password, System.Text.StringBuilder res);
		
		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetDeviceList", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetDeviceList(System.Text.StringBuilder s0, System.Text.StringBuilder s1, System.Text.StringBuilder s2, System.Text.StringBuilder s3, System.Text.StringBuilder s4, System.Text.StringBuilder s5, System.Text.StringBuilder s6, bool onlywithCard, System.Text.StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetnkiUID", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetnkiUID(Int32 Handle, string DeviceName, ref Int64 uid, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceInitDS", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceInitDS(Int32 Handle, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceDSLoadData", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceDSLoadData(Int32 Handle, byte[] block, Int32 size, StringBuilder res);

		/// <summary>
		/// Byte arrays marked [In, Out] are copied back after the call, so native writes into them
		/// reach the caller, and a ref Int32 size is passed both ways.
		/// </summary>
		[DllImport("nkiserviceuse.dll", EntryPoint = "EvdeLiaignFinal", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void EvdeLiaignFinal(Int32 Handle, [In, Out]byte[] ds, ref Int32 size, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetCACert", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetCACert(Int32 Handle, [In, Out]byte[] buf, ref Int32 size, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetCert", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetCert(Int32 Handle, Int32 indx, [In, Out]byte[] buf, ref Int32 size, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetCertSize", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetCertSize(Int32 Handle, Int32 indx, ref Int32 size, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetCryptoParams", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetCryptoParams(Int32 Handle, Int32 indx, [In, Out]byte[] param, ref Int32 size, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetCryptoParamSize", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetCryptoParamSize(Int32 Handle, Int32 indx, ref Int32 size, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetOwnerPublicKey", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetOwnerPublicKey(Int32 Handle, [In, Out]byte[] qkey, bool shrinked, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "EvdeLiaignHash", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void EvdeLiaignHash(Int32 Handle, byte[] hash, int szhash, [In, Out]byte[] ds, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetDeviceType", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetDeviceType(string DeviceName, ref Int32 devtype, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetFutureKey", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetFutureKey(Int32 Handle, [In, Out]byte[] fqkey, bool shrinked, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetCardStatus", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetCardStatus(string DeviceName, ref Int32 Status, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceWaitChangeCardStatus", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceWaitChangeCardStatus(string DeviceName, ref Int32 NewStatus, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGetRandomBlock", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGetRandomBlock(Int32 Handle, [In, Out]byte[] block, int size, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceCreateFutureKey", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceCreateFutureKey(Int32 Handle, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceGenerateOwnerKeyPair", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceGenerateOwnerKeyPair(Int32 Handle, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceDelCert", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceDelCert(Int32 Handle, byte no, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "EvdeLiaetCert", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void EvdeLiaetCert(Int32 Handle, byte[] cert, Int32 size, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "EvdeLiaetCACert", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void EvdeLiaetCACert(Int32 Handle, byte[] cacert, Int32 size, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceActivateFutureKey", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceActivateFutureKey(Int32 Handle, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "EvdeLiaignData", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void EvdeLiaignData(Int32 Handle, byte[] block, int size, [In, Out]byte[] ds, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceVerifyData", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceVerifyData(Int32 Handle, byte[] block, int size, byte[] q, Int32 sizeq, byte[] ds, Int32 sizeds, bool shrinked, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "EvdeLiaignCAReq", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void EvdeLiaignCAReq(Int32 Handle, byte[] hash, int szhash, int keyid, [In, Out]byte[] ds, [In, Out]byte[] tr, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceDoAuthentification", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceDoAuthentification(Int32 Handle, byte[] AuthData, int szAuthData, [In, Out]byte[] AuthResp, int szAuthResp, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NkiServiceIsCheckPin", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NkiServiceIsCheckPin(Int32 Handle, string DeviceName, ref bool res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NKIServiceGetDeviceNameFromCardUID", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NKIServiceGetDeviceNameFromCardUID(System.Text.StringBuilder DeviceName, Int64 SN, System.Text.StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "EvdeLiaetSessionKeyMac", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void EvdeLiaetSessionKeyMac(Int32 Handle, [In, Out]byte[] sessionkey, int keyix, byte[] pInputToken, int pInputTokenSize, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NKIServiceGetOwnerPublicKeyRsa", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NKIServiceGetOwnerPublicKeyRsa(Int32 Handle, [In, Out]byte[] E, [In, Out]byte[] N, StringBuilder res);
		
		[DllImport("nkiserviceuse.dll", EntryPoint = "NKIServiceGetFutureKeyRsa", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NKIServiceGetFutureKeyRsa(Int32 Handle, [In, Out]byte[] E, [In, Out]byte[] N, StringBuilder res);
		
		[DllImport("nkiserviceuse.dll", EntryPoint = "EvdeLiaignHashRsa", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void EvdeLiaignHashRsa(Int32 Handle, byte[] hash, int hashLen, int hashType, [In, Out]byte[] ds, StringBuilder res);
		
		[DllImport("nkiserviceuse.dll", EntryPoint = "EvdeLiaignCAReqRsa", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void EvdeLiaignCAReqRsa(Int32 Handle, Int32 keyId, byte[] hash, int hashLen, int hashType, [In, Out]byte[] ds, [In, Out]byte[] tr, StringBuilder res);

		[DllImport("nkiserviceuse.dll", EntryPoint = "NKIServiceGetDeviceTypeByHandle", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern void NKIServiceGetDeviceTypeByHandle(Int32 Handle, ref Int32 devtype, System.Text.StringBuilder res);

		#endregion
			
		/// <summary>
		/// Values outside the listed cases, such as 0 or 1, fall to the default text.
		/// </summary>
		public static string GetTypeString(int devtype)
		{
			// Only the low byte is compared, so 0x1F06 becomes 0x06 and maps to RSA_2, and 0x1F0
			// becomes 0xF0.
			devtype &= 0xFF;
				
			switch(devtype)
			{
				case 0x2:
					return "Пассивный";
				case 0x3:
					return "Активный";
				case 0x4:
					return "HSM";
				case 0x05:
					return "DSTU_2";
				case 0x06:
					return "RSA_2";
				case 0xF0:
					return "Криптопровайдер";
				default:
					return "Неизвестный";
			}
		}

	/// <summary>
	/// Reads one value from the start of CsValues and sets valueLength to the count of original
	/// characters before the delimiter that ends it, so the caller can cut there. A value that
	/// begins with a quote is read in quoted mode: delimiters inside it are content, a doubled
	/// quote stands for one quote, and the next lone quote ends it. Anywhere else a quote is copied
	/// as-is and protects nothing, so in O="a,b" the comma still splits. Returns false for an
	/// all-blank string or an unclosed quoted value.
	/// </summary>
	static bool ReadPrefixedValue(string CsValues, char delimeter, ref string Value, ref int valueLength)
	{
		Value = string.Empty;
		// leadingLength counts the blanks TrimStart removes, so valueLength is still measured
		// against the untrimmed input.
		int leadingLength = CsValues.Length;
		CsValues = CsValues.TrimStart();
		leadingLength -= CsValues.Length;

		if(CsValues == string.Empty) return false;

		bool needToSkipQut = CsValues[0] == '\"';
		if(needToSkipQut)
			CsValues = CsValues.Substring(1);

		bool exitOnNextDelimeter = false;
		int i = 0;
		do
		{
			// Running out of characters ends the loop without setting exitOnNextDelimeter; for a
			// quoted value this means no closing quote was found.
			if(i > CsValues.Length - 1)
				break;

			if(CsValues[i] == delimeter)
			{
				if(needToSkipQut) // Metadata uses "value,",
				{
					Value = Value + CsValues[i];
					i++;
				}
				else
				{
					// In unquoted mode i is not advanced, so it stays on the delimiter that ends
					// the value.
					exitOnNextDelimeter = true;
				}
			}
			else if(CsValues[i] == '\"')
			{
				if(!needToSkipQut)
				{
					Value = Value + CsValues[i];
					i++;
					continue;
				}

				// After the opening quote, a""b" is read as a, then the doubled quote adds one
				// quote and moves i by two, then b, and the lone quote ends the value as a"b.
				if(i != CsValues.Length - 1 && CsValues[i + 1] == '\"')
				{
					Value = Value + '\"';
					i = i + 2;
				}
				else
				{
					// i stays on the closing quote; the step after the loop moves past it.
					exitOnNextDelimeter = true;
				}
			}
			else
			{
				Value = Value + CsValues[i];
				i++;
			}
		}
		while(!exitOnNextDelimeter);

		// Value keeps whatever was read so far when false is returned here.
		if(needToSkipQut && !exitOnNextDelimeter)
			return false;

		// i counts the characters read, a doubled quote as two; a quoted value also skips its
		// closing quote and anything after it up to the delimiter.
		if(needToSkipQut) i = i + 1;
		// Characters between a closing quote and the delimiter are counted but not added to Value.
		while((i < CsValues.Length) && (CsValues[i] != delimeter))
		{
			i = i + 1;
		}
		CsValues = CsValues.Substring(1);
		// For the input  "a""b",c with a leading space, leadingLength is 1 and i ends at 5 on the
		// comma, so valueLength becomes 5 + 1 + 1 = 7, the comma's index in the input.
		valueLength = i + leadingLength;

		// The extra 1 is added to the length of a quoted value for its opening quote, which i
		// does not count. The caller uses valueLength to move past it.
		if(needToSkipQut) valueLength += 1; 

		return true;
	}

/// <summary>
/// Returns every value of s, calling ReadPrefixedValue until it returns false and cutting
/// valueLength characters plus the delimiter after each one. Adjacent delimiters give an empty
/// value, so a,,b yields a, an empty value and b, but a trailing delimiter adds none, so a, yields
/// only a. Values after an unclosed quoted value are not returned.
/// </summary>
static System.Collections.Generic.List<string> separate(string s, char delimeter)
{
	string Value = string.Empty;
	int valueLength = 0;

	System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>();

	while(ReadPrefixedValue(s, delimeter, ref Value, ref valueLength))
	{
		values.Add(Value);
		s = s.Substring(valueLength);

		// The check keeps Substring from throwing when the last value ran to the end of s.
		if(s.Length > 0)
			s = s.Substring(1); // skip delimeter
	}

	return values;
}


/// <summary>
/// Trims and sorts the comma-separated parts, moves the first part starting with cn= (any case) to
/// the front, rejoins them with ", " and reworks backslashes. For example, O=Org, L=City, CN=Name
/// becomes CN=Name, L=City, O=Org.
/// </summary>
public static string DNSort(string dn)
{
    string newDN = string.Empty;

	System.Collections.Generic.List<string> list = separate(dn, ',');

	for (int pos = 0; pos < list.Count; pos++)
	{
		list[pos] = list[pos].Trim();
	}

	// List.Sort uses the default string comparer, which is culture-sensitive, so the order of
	// parts can depend on the current culture.
	list.Sort();

	foreach (string s in list)
	{
		if (s.TrimStart().ToLower().StartsWith("cn="))
		{
			// The break is required because changing the list inside foreach makes the enumerator
			// throw on its next step; only the first cn= part in sorted order moves.
			list.Remove(s);
			list.Insert(0, s);
			break;
		}
	}

	foreach (string s in list)
	{
		newDN = newDN + ", " + s.Trim();
	}

	// Every part was prefixed with ", ", so the first two characters are dropped; an empty list
	// leaves newDN empty.
	if (newDN.Length > 2)
		newDN = newDN.Substring(2);

	// The name is split on double backslashes, every single backslash inside each piece is
	// dropped, and the pieces are joined with one backslash, so x\\y becomes x\y and a\,b becomes
	// a,b.
	string newDN_SSL = string.Empty;
	string[] ar1 = newDN.Split(new string[] { @"\\" }, StringSplitOptions.None);
	for (int i = 0; i < ar1.Length; i++)
	{
		string temp = ar1[i];
		string[] ar2 = temp.Split(new Char[] { '\\' });

		for (int j = 0; j < ar2.Length; j++)
		{
			string temp2 = ar2[j];
			newDN_SSL = newDN_SSL + temp2;
		}

		newDN_SSL = newDN_SSL + @"\";
	}

	// A backslash is appended after every piece, so the last one is removed here; when newDN has
	// no backslashes the result equals newDN.
	if (newDN_SSL.Length > 1)
		newDN_SSL = newDN_SSL.Substring(0, newDN_SSL.Length - 1);

	newDN = newDN_SSL;

	return newDN;
}
	}
}
