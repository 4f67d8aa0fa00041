using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Net.Pkcs11Interop.HighLevelAPI;
using P11 = Net.Pkcs11Interop.Common;

namespace BridaVia.Pkcs11.Wrapper
{
	/// <summary>
	/// One PKCS#11 library, called through Pkcs11Interop (which picks the CK_ULONG size of the
	/// platform). Sessions and objects are named by their Cryptoki handles. Pkcs11Interop runs an
	/// operation's C_*Init and the operation in one call, so DigestInit and SignInit keep their
	/// arguments for the session and Digest and Sign run them. Errors are Pkcs11Exceptions.
	/// </summary>
	public class Pkcs11Module
	{
		private class SessionState
		{
			internal ISession Session;
			internal IMechanism DigestMechanism;
			internal IMechanism SignMechanism;
			internal IObjectHandle SignKey;
		}

		private readonly Pkcs11InteropFactories factories = new Pkcs11InteropFactories();
		private readonly string libraryPath;
		private readonly Dictionary<uint, SessionState> sessions = new Dictionary<uint, SessionState>();
		private IPkcs11Library library;

		private Pkcs11Module(string libraryPath)
		{
			this.libraryPath = libraryPath;
		}

		/// <summary>
		/// Nothing is loaded until Initialize.
		/// </summary>
		public static Pkcs11Module GetInstance(string libraryPath)
		{
			return new Pkcs11Module(libraryPath);
		}

		/// <summary>
		/// Loads the library and calls C_Initialize. The library is finalized at the latest when the
		/// process exits, as .NET finalizes what is left at its end: Mono waits at its exit for its
		/// background threads, and one blocked in C_WaitForSlotEvent returns only once C_Finalize is
		/// called. Until then the handler also keeps the library from being finalized (without
		/// C_Finalize) before this module.
		/// </summary>
		public void Initialize()
		{
			library = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, libraryPath, P11.AppType.MultiThreaded);
			AppDomain.CurrentDomain.ProcessExit += ProcessExit;
		}

		private void ProcessExit(object sender, EventArgs e)
		{
			Finalize_();
		}

		/// <summary>
		/// Calls C_Finalize and unloads the library, once; does nothing if Initialize did not succeed.
		/// Called from a finalizer (ElneLio's connection parameters) or at the process's exit.
		/// </summary>
		public void Finalize_()
		{
			IPkcs11Library finalized = System.Threading.Interlocked.Exchange(ref library, null);
			if (finalized == null) return;
			AppDomain.CurrentDomain.ProcessExit -= ProcessExit;
			sessions.Clear();
			finalized.Dispose();
		}

		public List<uint> GetSlotList(bool tokenPresent)
		{
			List<uint> slots = new List<uint>();
			foreach (ISlot slot in library.GetSlotList(tokenPresent ? P11.SlotsType.WithTokenPresent : P11.SlotsType.WithOrWithoutTokenPresent))
				slots.Add((uint)slot.SlotId);
			return slots;
		}

		/// <summary>
		/// Opens a serial session, read/write when flags hold CKF.RW_SESSION. No notification
		/// callback is given to C_OpenSession (the callers pass false for notify).
		/// </summary>
		public uint OpenSession(uint slotId, uint flags, bool notify)
		{
			foreach (ISlot slot in library.GetSlotList(P11.SlotsType.WithOrWithoutTokenPresent))
			{
				if (slot.SlotId != slotId) continue;
				ISession session = slot.OpenSession((flags & (uint)CKF.RW_SESSION) != 0 ? P11.SessionType.ReadWrite : P11.SessionType.ReadOnly);
				sessions[(uint)session.SessionId] = new SessionState { Session = session };
				return (uint)session.SessionId;
			}
			throw new P11.Pkcs11Exception("C_OpenSession", P11.CKR.CKR_SLOT_ID_INVALID);
		}

		public void CloseSession(uint hSession)
		{
			Get(hSession, "C_CloseSession").Session.CloseSession();
			sessions.Remove(hSession);
		}

		public CK_SESSION_INFO GetSessionInfo(uint hSession)
		{
			CK_SESSION_INFO info = new CK_SESSION_INFO();
			info.state = (uint)Get(hSession, "C_GetSessionInfo").Session.GetSessionInfo().State;
			return info;
		}

		public void Login(uint hSession, CKU userType, string pin)
		{
			Get(hSession, "C_Login").Session.Login((P11.CKU)(ulong)userType, pin);
		}

		public void FindObjectsInit(uint hSession, CK_ATTRIBUTE[] template)
		{
			List<IObjectAttribute> attributes = new List<IObjectAttribute>();
			foreach (CK_ATTRIBUTE attribute in template)
			{
				byte[] value = new byte[attribute.ulValueLen];
				if (value.Length > 0) Marshal.Copy(attribute.pValue, value, 0, value.Length);
				attributes.Add(factories.ObjectAttributeFactory.Create((ulong)attribute.type, value));
			}
			Get(hSession, "C_FindObjectsInit").Session.FindObjectsInit(attributes);
		}

		public uint[] FindObjects(uint hSession, int maxCount)
		{
			List<IObjectHandle> found = Get(hSession, "C_FindObjects").Session.FindObjects(maxCount);
			return found.ConvertAll(handle => (uint)handle.ObjectId).ToArray();
		}

		public void FindObjectsFinal(uint hSession)
		{
			Get(hSession, "C_FindObjectsFinal").Session.FindObjectsFinal();
		}

		/// <summary>
		/// Reads the value of each attribute of template into new memory (pValue, ulValueLen) and
		/// returns the same array. An attribute the token does not give out throws. The memory is
		/// Marshal.AllocHGlobal's, which is LocalAlloc on Windows, so KernelUtil.FreeHGlobal frees it.
		/// </summary>
		public CK_ATTRIBUTE[] GetAttributeValue(uint hSession, uint hObject, CK_ATTRIBUTE[] template)
		{
			List<ulong> types = new List<ulong>();
			foreach (CK_ATTRIBUTE attribute in template)
				types.Add(attribute.type);
			List<IObjectAttribute> values = Get(hSession, "C_GetAttributeValue").Session.GetAttributeValue(factories.ObjectHandleFactory.Create(hObject), types);
			for (int i = 0; i < template.Length; i++)
			{
				if (values[i].CannotBeRead)
					throw new Exception(string.Format("C_GetAttributeValue: attribute 0x{0:X} cannot be read", template[i].type));
				byte[] value = values[i].GetValueAsByteArray() ?? new byte[0];
				template[i].ulValueLen = (uint)value.Length;
				template[i].pValue = IntPtr.Zero;
				if (value.Length > 0)
				{
					template[i].pValue = Marshal.AllocHGlobal(value.Length);
					Marshal.Copy(value, 0, template[i].pValue, value.Length);
				}
			}
			return template;
		}

		public void DigestInit(uint hSession, CK_MECHANISM mechanism)
		{
			Get(hSession, "C_DigestInit").DigestMechanism = factories.MechanismFactory.Create((ulong)mechanism.mechanism);
		}

		public byte[] Digest(uint hSession, byte[] data)
		{
			SessionState state = Get(hSession, "C_Digest");
			if (state.DigestMechanism == null) throw new P11.Pkcs11Exception("C_Digest", P11.CKR.CKR_OPERATION_NOT_INITIALIZED);
			IMechanism mechanism = state.DigestMechanism;
			state.DigestMechanism = null;
			return state.Session.Digest(mechanism, data);
		}

		public void SignInit(uint hSession, CK_MECHANISM mechanism, uint hKey)
		{
			SessionState state = Get(hSession, "C_SignInit");
			state.SignMechanism = factories.MechanismFactory.Create((ulong)mechanism.mechanism);
			state.SignKey = factories.ObjectHandleFactory.Create(hKey);
		}

		public byte[] Sign(uint hSession, byte[] data)
		{
			SessionState state = Get(hSession, "C_Sign");
			if (state.SignMechanism == null) throw new P11.Pkcs11Exception("C_Sign", P11.CKR.CKR_OPERATION_NOT_INITIALIZED);
			IMechanism mechanism = state.SignMechanism;
			state.SignMechanism = null;
			return state.Session.Sign(mechanism, state.SignKey, data);
		}

		/// <summary>
		/// Fills randomData with random bytes from the token.
		/// </summary>
		public void GenerateRandom(uint hSession, byte[] randomData)
		{
			byte[] random = Get(hSession, "C_GenerateRandom").Session.GenerateRandom(randomData.Length);
			Array.Copy(random, randomData, randomData.Length);
		}

		/// <summary>
		/// Waits for a slot event (unless dontBlock) and returns the slot it happened in.
		/// </summary>
		public uint WaitForSlotEvent(bool dontBlock)
		{
			bool occurred;
			ulong slotId;
			library.WaitForSlotEvent(dontBlock ? P11.WaitType.NonBlocking : P11.WaitType.Blocking, out occurred, out slotId);
			return (uint)slotId;
		}

		private SessionState Get(uint hSession, string function)
		{
			SessionState state;
			if (!sessions.TryGetValue(hSession, out state))
				throw new P11.Pkcs11Exception(function, P11.CKR.CKR_SESSION_HANDLE_INVALID);
			return state;
		}
	}
}
