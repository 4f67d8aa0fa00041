/*
 * Copies a native public-key record from unmanaged memory into managed structures. The constructor
 * reads a flat layout of pointers and ints, then copies the algorithm identifier string and both
 * byte buffers into new managed arrays. After that, the value no longer refers to the native
 * block. When a buffer pointer is zero, its array is still allocated at the stated length and
 * stays zero-filled.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace EvdeLia
{
	/// <summary>
	/// Структура CERT_PUBLIC_KEY_INFO
	/// </summary>
	[Serializable]
	public struct CERT_PUBLIC_KEY_INFO
	{


		public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
		public CRYPT_BIT_BLOB PublicKey;

		public CERT_PUBLIC_KEY_INFO(IntPtr data) 
		{
			
			// The pointer must address memory laid out exactly like CERT_PUBLIC_KEY_INFO_BIN,
			// since its fields are read in their declared order.
			CERT_PUBLIC_KEY_INFO_BIN tempInfo = (CERT_PUBLIC_KEY_INFO_BIN) Marshal.PtrToStructure(data, typeof(CERT_PUBLIC_KEY_INFO_BIN));
			CERT_PUBLIC_KEY_INFO info = new CERT_PUBLIC_KEY_INFO();
			info.Algorithm.pszObjId = Marshal.PtrToStringAnsi(tempInfo.SubjPKIAlgpszObjId);
			info.Algorithm.Parameters.cbData = tempInfo.SubjPKIAlgParameterscbData;
			// A negative cbData makes this allocation throw; a zero one gives an empty array.
			info.Algorithm.Parameters.pbData = new byte[info.Algorithm.Parameters.cbData];
			if (tempInfo.SubjPKIAlgParameterspbData != IntPtr.Zero)
				Marshal.Copy(tempInfo.SubjPKIAlgParameterspbData, info.Algorithm.Parameters.pbData, 0, info.Algorithm.Parameters.cbData);
			info.PublicKey.cbData = tempInfo.PublicKeycbData;
			info.PublicKey.pbData = new byte[info.PublicKey.cbData];
			if (tempInfo.PublicKeypbData != IntPtr.Zero) 
				Marshal.Copy(tempInfo.PublicKeypbData, info.PublicKey.pbData, 0, info.PublicKey.cbData);
			info.PublicKey.cUnusedBits = tempInfo.PublicKeycUnusedBits;
			// The finished copy replaces the whole struct in one assignment.
			this = info;
		}

		/// <summary>
		/// Nested blobs are flattened here into single pointer and length fields, so changing the
		/// field order breaks the read.
		/// </summary>
		private struct CERT_PUBLIC_KEY_INFO_BIN
		{
			public IntPtr SubjPKIAlgpszObjId;
			public int    SubjPKIAlgParameterscbData;
			public IntPtr SubjPKIAlgParameterspbData;
			public int    PublicKeycbData;
			public IntPtr PublicKeypbData;
			public int    PublicKeycUnusedBits;
		}



	  /// <summary>
	  /// Структура CRYPT_ALGORITHM_IDENTIFIER
	  /// </summary>
	  [Serializable]
	  public struct CRYPT_ALGORITHM_IDENTIFIER
	  {
	    public string pszObjId;
	    public CRYPTOAPI_BLOB Parameters;
	 }
	  
	  /// <summary>
	  /// Структывра BLOB
	  /// </summary>
	  [Serializable]
	  public struct CRYPTOAPI_BLOB
	  {
	    public int cbData;
	    public byte[] pbData;
	  }
	  
	  /// <summary>
	  /// Структывра CRYPT_BIT_BLOB
	  /// </summary>
	  [Serializable]
	  public struct CRYPT_BIT_BLOB
	  {
	    public int cbData;
	    public byte[] pbData;
	    public int cUnusedBits;
	  }
	}
}
