/*
 * Holds per-connection state for the provider: the native session handle, the PIN stored after a
 * successful check, and two descriptive settings. Func returns the shared TalvivioServiceNKI
 * instance, which reads and updates this object.
 */
using System;
using EvdeLia;

namespace ServiceNKIProvider
{
	/// <summary>
	/// Connection state passed through the EvdeLia interface; Handle is the native session
	/// handle and -1 means no session is open.
	/// </summary>
	[Serializable]
	public class TalvivioServiceNKIConnectParams : EvdeLia.IProviderParams
	{
		public EvdeLia.HANDLE_TYPE Handle_Type { get { return _handle_Type; } set { _handle_Type = value; } }

		public string PIN { get { return _pin; } set { _pin = value; } }

		public string Type { get { return _type; } set { _type = value; } }

		internal int Handle = -1;

		private HANDLE_TYPE _handle_Type = HANDLE_TYPE.SESSION_DEVICE;
		private string _pin = string.Empty;
		private string _type = string.Empty;
		
		public EvdeLia.IProviderParams Clone()
		{
			// A clone starts with no session and an empty PIN, since only Handle_Type and Type are
			// copied. Two objects therefore never share a native handle through cloning.
			EvdeLia.IProviderParams tmp = new TalvivioServiceNKIConnectParams(-1);
			tmp.Handle_Type = this.Handle_Type;
			tmp.Type = this.Type;
			return tmp;
		}

		public EvdeLia.IProviderParams ASKDevicePasswordCreateKey(string[] ignoreAlias, int keyLength)
		{
			return null;
		}

		public TalvivioServiceNKIConnectParams(int handle)
		{
			Handle = handle;
		}

		public IAuthNKIRemoting Func
		{
			get { return TalvivioServiceNKI.ModNki; }
		}
	}
}
