/*
 * Calls winscard.dll directly to watch and list smart card readers. WaitChangeCardStatus blocks
 * until a named reader's card state changes, and GetDeviceList returns reader names, optionally
 * only those whose state has bit 0x20 set. Each method opens its own context and passes one
 * reader-state record through unmanaged memory. It writes the record with StructureToPtr before
 * every SCardGetStatusChange call and reads it back with PtrToStructure afterwards, because the
 * call does not update the managed copy.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace EvdeLia
{
	class WinSCard
	{
        /// <summary>
        /// The field order and the fixed 36-byte inline ATR array must match the native record,
        /// because Marshal.SizeOf of this struct sizes the unmanaged buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SCARD_READERSTATE
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public string szReader;
            public IntPtr pvUserData;
            public Int32 dwCurrentState;
            public Int32 dwEventState;
            public Int32 cbAtr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
            public byte[] rgbAtr;
        }

		[DllImport("winscard.dll")]
		private static extern int SCardEstablishContext(int dwScope, System.IntPtr pvReserved1, System.IntPtr pvReserved2, out IntPtr phContext);
		[DllImport("winscard.dll", CharSet = CharSet.Auto)]
		private static extern int SCardGetStatusChange(IntPtr hContext, int dwTimeout, 
			[In, Out] System.IntPtr rgReaderStates, int cReaders);
		[DllImport("winscard.dll")]
		private static extern int SCardReleaseContext(IntPtr hContext);
		/// <summary>
		/// Called twice: with a null buffer it reports the needed length in pcchReaders, then it
		/// fills a buffer of that length with NUL-terminated reader names followed by one extra
		/// NUL.
		/// </summary>
		[DllImport("winscard.dll", CharSet = CharSet.Ansi)] 
		private static extern int SCardListReadersA(IntPtr hContext,	byte[] mszGroups, byte[] mszReaders, ref int pcchReaders);

		/// <summary>
		/// Returns string.Empty after the card state of DeviceName has changed, or the error text
		/// if the context cannot be opened or released.
		/// </summary>
		static public string WaitChangeCardStatus(string DeviceName)
		{
			IntPtr hContext=IntPtr.Zero;

			// Open scard context
			if (SCardEstablishContext(0,System.IntPtr.Zero,System.IntPtr.Zero,out hContext)!=0)
				return "Ошибка общения со смарт-картой";

			SCARD_READERSTATE rs;

			// Get just information about state of card in smart device
			rs = new SCARD_READERSTATE();
			rs.szReader = DeviceName;
			rs.pvUserData = System.IntPtr.Zero;
			IntPtr ptr1;
			ptr1 = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(rs));

			// Each pass first polls with a 1 ms timeout and current state 0 to learn the present
			// state.
			while (true)
			{
				rs.cbAtr = 0;
				rs.dwCurrentState = 0;
				rs.dwEventState = 0;
				System.Runtime.InteropServices.Marshal.StructureToPtr(rs, ptr1, false);

				SCardGetStatusChange(hContext, 1, ptr1, 1);

				rs = (SCARD_READERSTATE) System.Runtime.InteropServices.Marshal.PtrToStructure(ptr1, typeof(SCARD_READERSTATE));
				// Storing the event state as the current state makes the following int.MaxValue
				// wait last until the reader reports something different.
				rs.dwCurrentState = rs.dwEventState;
				rs.cbAtr = 0;
				System.Runtime.InteropServices.Marshal.StructureToPtr(rs, ptr1, false);

				// Waiting for status change
				if (SCardGetStatusChange(hContext, int.MaxValue, ptr1, 1)!=0)
					System.Threading.Thread.Sleep(200);
				// Get status of card in smart device
 
				rs =  (SCARD_READERSTATE) System.Runtime.InteropServices.Marshal.PtrToStructure(ptr1, typeof(SCARD_READERSTATE));
				// The loop ends when bit 0x20 is clear either before or after the wait, and
				// repeats only while both states have it set.
				if (((rs.dwCurrentState & 0x0020) == 0) || ((rs.dwEventState & 0x0020) == 0))
				{
					break;
				}
				else
				{
					continue;
				}
			}

			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr1);
			// Close scard context
			if (SCardReleaseContext(hContext)!=0)
				return "Ошибка общения со смарт-картой";
			return string.Empty;
		}

        /// <summary>
        /// When onlywithCard is true, only readers whose event state has bit 0x20 set are kept. If
        /// opening the context or either listing call fails, s is left as it was passed in.
        /// </summary>
        static public void GetDeviceList(ref string[] s, bool onlywithCard)
		{
			char  cNull = (char) 0;
			int dwChar=-1;
			IntPtr hContext=IntPtr.Zero;

			// Build device list
			System.Collections.ArrayList ReadersList = new System.Collections.ArrayList();

			// Open scard context
			if (SCardEstablishContext(0,System.IntPtr.Zero,System.IntPtr.Zero,out hContext)!=0)
				return;

			int pcchReaders = 0;
			byte[] str;

			// Get number of initialized smart devices
			if (SCardListReadersA(hContext,null,null,ref pcchReaders)!=0)
				return;
			
			// Allocate memory for array of device names
			str = new byte[pcchReaders];

			// Get init devices names to allocated array
			if (SCardListReadersA(hContext,null,str,ref pcchReaders)!=0)
				return;

			// For the bytes A\0B\0\0 with pcchReaders 5, the first pass takes A, cuts tLen to 3
			// and leaves B\0\0. The second takes B, cuts tLen to 1 and leaves \0, which ends the
			// loop.
			string dev = new System.Text.ASCIIEncoding().GetString(str);
			int tLen = pcchReaders;
			// Parse array of smart device list.
			while (dev[0] != cNull)
			{
				dwChar = dev.IndexOf(cNull);
				string szTmp = dev.Substring(0,dwChar);
				ReadersList.Add(szTmp);
				tLen = tLen - (szTmp.Length + 1);
				dev = dev.Substring(dwChar + 1, tLen);
			}

			s = new string[0];

			foreach (string card in ReadersList)
			{
				SCARD_READERSTATE rs;

				// Get just information about state of card in smart device
				rs = new SCARD_READERSTATE();
				rs.szReader = card;
				rs.pvUserData = System.IntPtr.Zero;
				IntPtr ptr1;
				ptr1 = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(rs));
				rs.cbAtr = 0;
				rs.dwCurrentState = 0;
				rs.dwEventState = 0;
				System.Runtime.InteropServices.Marshal.StructureToPtr(rs, ptr1, false);

				// Timeout 0 with current state 0 returns the present state at once.
				SCardGetStatusChange(hContext, 0, ptr1, 1);

				rs = (SCARD_READERSTATE) System.Runtime.InteropServices.Marshal.PtrToStructure(ptr1, typeof(SCARD_READERSTATE));

				// Check if device available
				if ((rs.dwEventState & 0x0004)==0)
				{
					if ((!onlywithCard) || ((rs.dwEventState & 0x0020)!=0)) 
					{
						// The array grows by one per accepted reader, so s is empty, not null,
						// when no reader qualifies.
						System.Array.Resize(ref s,s.Length+1);
						s[s.Length-1] = card;
					}
				}
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr1);
			}

			// Close scard context
			SCardReleaseContext(hContext);
			return;
		}

	}
}
