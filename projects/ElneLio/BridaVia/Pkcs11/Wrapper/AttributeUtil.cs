/*
 * Builds CK_ATTRIBUTE values: a non-empty value is copied into zero-filled unmanaged memory from
 * KernelUtil.AllocHGlobal, while a null or empty one gives a zero pointer and zero length, so only
 * the first kind holds memory.
 */
using System;

namespace BridaVia.Pkcs11.Wrapper
{
	public static class AttributeUtil
	{
		public static CK_ATTRIBUTE createAttribute(CKA type)
		{
			return createAttribute(type, new byte[0]);
		}

		public static CK_ATTRIBUTE createAttribute(CKA type, byte[] val)
		{
			var attr = new CK_ATTRIBUTE();
				attr.type = (uint)type;

			if(val != null && val.Length > 0)
			{
				attr.ulValueLen = (uint)val.Length;

				attr.pValue = KernelUtil.AllocHGlobal(val.Length);

				System.Runtime.InteropServices.Marshal.Copy(val, 0, attr.pValue, val.Length);
				return attr;
			}
			else
			{
				attr.ulValueLen = val == null ? 0 : (uint)val.Length;
				attr.pValue = IntPtr.Zero;
				return attr;
			}
		}

		public static CK_ATTRIBUTE createAttribute(CKA type, int size)
		{
			return createAttribute(type, new byte[size]);
		}

		public static CK_ATTRIBUTE CreateClassAttribute()
		{
			return createAttribute(CKA.CLASS, new byte[0]);
		}
		public static CK_ATTRIBUTE CreateClassAttribute(CKO objectClass)
		{
			// GetBytes yields four bytes in the machine's byte order, so an object class becomes a
			// 4-byte value attribute.
			return createAttribute(CKA.CLASS, BitConverter.GetBytes((uint)objectClass));
		}
	}
}
