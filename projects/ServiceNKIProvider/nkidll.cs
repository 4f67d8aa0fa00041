/*
 * P/Invoke declarations for a native NKI library covering sessions, device and card lookup, PIN
 * checks, keys, certificates and signing. nkiOpenSessionEx writes a session handle into an int.
 * Most other functions take that int as Handle, and nkiCloseSessionEx ends the session. Output
 * goes into buffers the caller allocates: [In, Out] byte arrays and StringBuilders get the native
 * results copied back, and ref parameters receive single values.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ServiceNKIProvider
{
	/// <summary>
	/// Stands in for the import declarations of the vendor NKI library (outside code, not in the
	/// repository): only the nki* functions TalvivioServiceNKI calls, with the parameter types of
	/// its calls. The DLL name is the one the other copy of these imports uses (SelnoRa's nkidll); they
	/// bind only where that DLL is installed, elsewhere the first call throws
	/// DllNotFoundException. Each returns 0 on success or an error code for nkiErrorMsgLang.
	/// </summary>
	internal static class nkidll
	{
		/// <summary>
		/// Every declaration below uses this one constant, so changing it moves all of them to
		/// another library at once. The library is loaded on the first call, not when the class
		/// loads.
		/// </summary>
		private const string Dll = "nkiserviceuse.dll";

		/// <summary>
		/// Handle is passed by ref so the native side can write the new session handle into the
		/// caller's variable. CharSet.Ansi marshals DeviceName and Params as ANSI strings.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiOpenSessionEx(ref int Handle, string DeviceName, string Params);

		/// <summary>
		/// This takes the session variable by ref rather than by value, unlike the calls that only
		/// use a session.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiCloseSessionEx(ref int Handle);

		/// <summary>
		/// The marshaler passes a native buffer the size of Msg's capacity and copies the text
		/// back. The caller must size the StringBuilder before the call.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiErrorMsgLang(int Error, int LangId, StringBuilder Msg);

		/// <summary>
		/// The PIN length goes separately from the string, so it should match Pin.Length.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiCheckPINEx(int Handle, string Pin, int PinLength);

		/// <summary>
		/// By default a C# bool crosses the boundary as a 4-byte Win32 BOOL. DeviceName needs
		/// preset capacity, as with nkiErrorMsgLang.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiEnumDevices(int Index, bool OnlyWithCard, StringBuilder DeviceName);

		/// <summary>
		/// The 64-bit card UID is written back through the ref long.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiGetCardUIDFromDeviceName(string DeviceName, ref long UID);

		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiGetUID(int Handle, ref long UID);

		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiGetDeviceType(string DeviceName, ref int DevType);

		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiGetDeviceTypeByHandle(int Handle, ref int DevType);

		/// <summary>
		/// With a null buffer only the size of parameter Index is written to Size.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiGetCryptoParams(int Handle, byte Index, [In, Out] byte[] Param, ref int Size);

		/// <summary>
		/// QKey carries no length, so the caller's array must already be big enough for the key the
		/// native side writes.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiGetOwnerPublicKey(int Handle, [In, Out] byte[] QKey, bool Shrinked);

		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiGetFutureKey(int Handle, [In, Out] byte[] QKey, bool Shrinked);

		/// <summary>
		/// The caller always passes null as the second argument.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiInitDS(int Handle, byte[] Params);

		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiSignHash(int Handle, byte[] Hash, [In, Out] byte[] DS);

		/// <summary>
		/// Size is passed apart from Block and must not exceed Block.Length.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiSignData(int Handle, byte[] Block, int Size, [In, Out] byte[] DS);

		/// <summary>
		/// DS and TR are both outputs filled in place.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiSignCAReq(int Handle, byte[] Hash, int KeyId, [In, Out] byte[] DS, [In, Out] byte[] TR);

		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiCreateFutureKey(int Handle);

		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiActivateFutureKey(int Handle);

		/// <summary>
		/// The certificate size for Index comes back through Size.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiGetCertSize(int Handle, byte Index, ref int Size);

		/// <summary>
		/// nkiGetCert takes no length, so Cert must be at least as large as the certificate
		/// written.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiGetCert(int Handle, byte Index, [In, Out] byte[] Cert);

		/// <summary>
		/// With a null buffer only the size is written to Size.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiGetCACert(int Handle, [In, Out] byte[] Cert, ref int Size);

		/// <summary>
		/// Size tells the native side how many bytes of Cert to read.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiSetCert(int Handle, byte[] Cert, int Size);

		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiSetCACert(int Handle, byte[] Cert, int Size);

		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiDelCert(int Handle, byte Index);

		/// <summary>
		/// This maps in the opposite direction to nkiGetCardUIDFromDeviceName: the UID goes in by
		/// value and the name comes back in DeviceName.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiGetDeviceNameFromCardUID(StringBuilder DeviceName, long UID);

		/// <summary>
		/// The new card status is returned through NewStatus.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiWaitChangeCardStatus(string DeviceName, ref int NewStatus);

		/// <summary>
		/// SessionKey is marshaled both ways, so its contents can change during the call.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiSetSessionKeyMac(int Handle, [In, Out] byte[] SessionKey, int KeyIndex, byte[] InputToken);

		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiChangePIN(int Handle, string Pin, string NewPin, byte TypeChange);

		/// <summary>
		/// Result is filled in place and must be allocated by the caller.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		internal static extern int nkiDoAuthentification(int Handle, byte[] AuthData, [In, Out] byte[] Result);
	}
}
