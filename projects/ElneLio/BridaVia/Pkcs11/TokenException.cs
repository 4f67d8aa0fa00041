/*
 * Exception carrying a CKR code whose ToString becomes the message; the parameterless constructor
 * leaves ErrorCode at the enum's default value.
 */
using System;

using BridaVia.Pkcs11.Wrapper;

namespace BridaVia.Pkcs11
{
	public class TokenException : Exception
	{
		private CKR errorCode;

		public TokenException() : base()
		{
		}

		public TokenException(CKR errorCode) : base(errorCode.ToString())
		{
			this.errorCode = errorCode;
		}

		public CKR ErrorCode
		{
			get { return errorCode; }
		}
	}
}
