/*
 * Defines calls to a remote service for devices, keys, signatures and certificates. Almost every
 * method returns a string and passes its real results out through ref parameters. Only IsCheckPin
 * returns a bool and only CloseSession returns nothing. Four calls take connectParam by ref, so
 * the implementation can hand the caller a replaced connection object; all the other calls only
 * read it.
 */
namespace EvdeLia
{
	/// <summary>
	/// Схема. (Сервер - приложение NKIRemotingServer)
	/// </summary>
	public interface IAuthNKIRemoting
	{
		/// <summary>
		/// The ref connection parameter can be replaced by the implementation and seen by the
		/// caller.
		/// </summary>
		string GetAppIdent(ref object connectParam, string AppString);
		string OpenSession(ref object connectParam, string DeviceName);
		void CloseSession(ref object connectParam);
		string CheckPin(ref object connectParam, string DeviceName, string pin, string AppString);
		bool IsCheckPin(object connectParam, string DeviceName);
		/// <summary>
		/// Because s is ref, the implementation may hand back a new array, not just fill the given
		/// one.
		/// </summary>
		string GetDeviceList(object connectParam, ref string[] s, bool onlywithCard);
		string GetnkiUID(object connectParam, string DeviceName, ref string uid);
		/// <summary>
		/// This overload uses no device name and returns the identifier as a long rather than a
		/// string.
		/// </summary>
		string GetnkiUID(object connectParam, ref long uid);
		string GetDeviceType(object connectParam, string DeviceName, ref int devtype);
		string GetPublicKeyInfo(object connectParam, ref CERT_PUBLIC_KEY_INFO pkinfo);
		string GetOwnerPublicKey(object connectParam, ref byte[] qkey, bool shrinked);
		/// <summary>
		/// Pairs with GetCryptoParamsSize, which reports the size for the same index.
		/// </summary>
		string GetCryptoParamsData(object connectParam, int indx, ref byte[] param);
		string GetCryptoParamsSize(object connectParam, int indx, ref int size);
		string InitDS(object connectParam);
		string BlockUpdate(object connectParam, byte[] block);
		/// <summary>
		/// Input arrives by value in BlockUpdate, while the final output comes back through a ref
		/// array.
		/// </summary>
		string DoFinal(object connectParam, ref byte[] output);
		string SignHash(object connectParam, byte[] block, ref byte[] ds);
		string SignData(object connectParam, byte[] block, ref byte[] ds);
		/// <summary>
		/// Two separate ref arrays, ds and tr, are filled by one call.
		/// </summary>
		string SignCAReq(object connectParam, byte[] hash, int keyid, ref byte[] ds, ref byte[] tr);
		string CreateFutureKey(object connectParam);
		string ActivateFutureKey(object connectParam);
		string GetFutureKey(object connectParam, ref byte[] qkey, bool shrinked);
		string GetCert(object connectParam, int indx, ref byte[] buf);
		string GetCACert(object connectParam, ref byte[] buf);
		string SetCert(object connectParam, byte[] buf);
		/// <summary>
		/// The index here is a byte, while GetCert takes an int.
		/// </summary>
		string DelCert(object connectParam, byte indx);
		string SetCACert(object connectParam, byte[] buf);
		string GetDeviceNameFromCardUID(object connectParam, string oxUID, ref string deviceName);
		string WaitChangeCardStatus(object connectParam, string DeviceName, ref int NewStatus);
		string SetSessionKeyMac(object connectParam, ref byte[] sessionkey, int keyix, byte[] pInputToken);
		string ChangePin(object connectParam, string pin, string newpin, byte typeChange);
		string DoAuthentification(object connectParam, byte[] AuthData, ref byte[] j16, ref byte[] ds);
		string GetOwnerPublicKeyRsa(object connectParam, ref byte[] E, ref byte[] N);
		string GetFutureKeyRsa(object connectParam, ref byte[] E, ref byte[] N);
		/// <summary>
		/// The hash length is passed apart from the array, so it need not equal the array's length.
		/// </summary>
		string SignHashRsa(object connectParam, byte[] hash, int hashLen, int hashType, ref byte[] ds);
		string SignCAReqRsa(object connectParam, int keyId, byte[] hash, int hashLen, int hashType, ref byte[] ds, ref byte[] tr);
		string GetDeviceTypeByHandle(object connectParam, ref int devtype);
	}
}
