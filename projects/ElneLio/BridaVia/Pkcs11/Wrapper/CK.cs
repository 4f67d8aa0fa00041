using System;

namespace BridaVia.Pkcs11.Wrapper
{
	/// <summary>
	/// One attribute of a template: type, a pointer to the value and its length in bytes. The
	/// caller frees the values that Pkcs11Module.GetAttributeValue returns with
	/// KernelUtil.FreeHGlobal.
	/// </summary>
	public struct CK_ATTRIBUTE
	{
		public uint type;
		public IntPtr pValue;
		public uint ulValueLen;
	}

	public struct CK_MECHANISM
	{
		public uint mechanism;
	}

	public struct CK_SESSION_INFO
	{
		public uint state;
	}

	// The standard PKCS#11 values of the names the provider uses.

	public enum CKA : uint
	{
		CLASS = 0x0,
		TOKEN = 0x1,
		LABEL = 0x3,
		VALUE = 0x11,
		KEY_TYPE = 0x100,
		ID = 0x102,
		EC_POINT = 0x181
	}

	public enum CKO : uint
	{
		CERTIFICATE = 0x1,
		PUBLIC_KEY = 0x2,
		PRIVATE_KEY = 0x3
	}

	[Flags]
	public enum CKF : uint
	{
		RW_SESSION = 0x2,
		SERIAL_SESSION = 0x4
	}

	public enum CKS : uint
	{
		RW_USER_FUNCTIONS = 0x3
	}

	public enum CKU : uint
	{
		USER = 0x1
	}

	/// <summary>
	/// Return value of a Cryptoki function. Pkcs11Module reports failures as Pkcs11Interop's
	/// Pkcs11Exception, whose message names the CKR_ code (e.g. CKR_TOKEN_NOT_PRESENT).
	/// </summary>
	public enum CKR : uint
	{
		OK = 0x0
	}
}
