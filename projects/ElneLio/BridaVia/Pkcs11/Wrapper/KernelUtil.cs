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

		/// <summary>
		/// Releases memory from AllocHGlobal in this class and returns zero on success.
		/// </summary>
		internal static IntPtr FreeHGlobal(IntPtr hMem)
		{
			Marshal.FreeHGlobal(hMem);
			return IntPtr.Zero;
		}

		internal static IntPtr AllocHGlobal(int count)
		{ 
			// Zero-filled, as LocalAlloc with LMEM_ZEROINIT gave it: Mono on Linux has no kernel32, so
			// the memory comes from Marshal's allocator (LocalAlloc on Windows).
			IntPtr memory = Marshal.AllocHGlobal(count);
			Marshal.Copy(new byte[count], 0, memory, count);
			return memory;
		}
	}
}
