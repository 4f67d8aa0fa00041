using System;
using System.Runtime.InteropServices;

namespace BridaVia.Pkcs11.Wrapper
{
	internal static class KernelUtil
	{
		[DllImport("kernel32", EntryPoint = "FreeLibrary")]
		internal static extern bool FreeLibrary(IntPtr hLibModule);

		[DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
		internal static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

		[DllImport("kernel32", EntryPoint = "LoadLibrary")]
		internal static extern IntPtr LoadLibrary(string lpLibFileName);

		[DllImport("kernel32.dll", EntryPoint="LocalAlloc")]
		private static extern IntPtr AllocHGlobal(int uFlags, uint sizetdwBytes);

		/// <summary>
		/// Releases memory from AllocHGlobal in this class and returns zero on success.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint="LocalFree")]
		internal static extern IntPtr FreeHGlobal(IntPtr hMem);

		internal static IntPtr AllocHGlobal(int count)
		{ 
			// 0x0040 is LMEM_ZEROINIT with LMEM_FIXED, so memory comes zero-filled and the pointer
			// is usable directly. A result of zero means failure.
			return AllocHGlobal(0x0040, (uint)count);
		}
	}
}
