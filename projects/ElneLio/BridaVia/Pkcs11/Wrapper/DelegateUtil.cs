/*
 * Turns an export of a loaded native library into a delegate, finding it by the delegate type's
 * own name and throwing if no such export exists.
 */
using System;
using System.Runtime.InteropServices;

namespace BridaVia.Pkcs11.Wrapper
{
	internal static class DelegateUtil
	{
		public static Delegate GetDelegate(IntPtr hLib, Type delegateType)
		{
			IntPtr address = KernelUtil.GetProcAddress(hLib, delegateType.Name);
			if(address == IntPtr.Zero)
			{
				throw new Exception(delegateType.Name + " could not be found");
			}
			return Marshal.GetDelegateForFunctionPointer(address, delegateType);
		}
	}
}
