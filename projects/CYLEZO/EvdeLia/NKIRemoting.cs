/*
 * Forwards smart-card and key operations to a remote IAuthNKIRemoting service over .NET Remoting,
 * with one static wrapper per remote method. Every wrapper first builds a fresh proxy through
 * reference(endPoint), then makes the call synchronously and turns any exception into a plain
 * result, so callers never see a remoting exception. String-returning wrappers report failure as
 * "NKI Remoting Fail", IsCheckPin reports it as false, and CloseSession reports nothing. No proxy,
 * session or handle is stored here: the caller holds the Handle that GetAppIdent, OpenSession or
 * CheckPin may fill through ref and passes it to the later calls.
 */
using System;
using System.Runtime.Remoting;
using System.Net;
using System.Net.Sockets;

namespace EvdeLia
{
    static class NKIRemoting
    {

        /// <summary>
        /// Builds a proxy for one call. RemotingServices.Connect only creates a transparent proxy
        /// and does not contact the server, so an unreachable endpoint fails on the first method
        /// call, which is inside each wrapper's try block.
        /// </summary>
        private static IAuthNKIRemoting reference(IPEndPoint endPoint)
        {
            string url = @"tcp://" + endPoint.ToString() + "/AuthNKIEndPoint";

            object o = RemotingServices.Connect(typeof(IAuthNKIRemoting), url);

            // If the cast gives null, the caller's method call throws NullReferenceException, and
            // the wrapper's catch turns it into the same failure result as a network error.
            return o as IAuthNKIRemoting;
        }


        /// <summary>
        /// Handle is passed by ref so the remote side can set it and hand it back to the caller. A
        /// failure caught here returns the fail string, and the caller should then treat Handle as
        /// not updated.
        /// </summary>
        public static string GetAppIdent(IPEndPoint endPoint, ref object Handle, string AppString)
        {
            try
            {
                return reference(endPoint).GetAppIdent(ref Handle, AppString);
            }
            catch (Exception)
            {
                // This literal is the only failure signal for string-returning wrappers. A caller
                // must compare against it to tell a transport failure from the remote method's own
                // result text.
                return "NKI Remoting Fail";
            }
        }

        /// <summary>
        /// Also takes Handle by ref, so it can produce the Handle that the by-value wrappers below
        /// expect.
        /// </summary>
        public static string OpenSession(IPEndPoint endPoint, ref object Handle, string DeviceName)
        {
            try
            {
                return reference(endPoint).OpenSession(ref Handle, DeviceName);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// Every exception is swallowed, so the caller gets no sign of whether the remote session
        /// was actually closed.
        /// </summary>
        public static void CloseSession(IPEndPoint endPoint, ref object Handle)
        {
            try
            {
                reference(endPoint).CloseSession(ref Handle);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Handle is by ref here as well. The PIN travels in the remoting call as an ordinary
        /// string argument.
        /// </summary>
        public static string CheckPin(IPEndPoint endPoint, ref object Handle, string DeviceName, string pin, string AppString)
        {
            try
            {
                return reference(endPoint).CheckPin(ref Handle, DeviceName, pin, AppString);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// Failure returns false, so an unreachable server cannot be told apart from a remote
        /// answer of false.
        /// </summary>
        public static bool IsCheckPin(IPEndPoint endPoint, object Handle, string DeviceName)
        {
            try
            {
                return reference(endPoint).IsCheckPin(Handle, DeviceName);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The array s is replaced through ref by the remote side. After a failure result, the
        /// caller should not rely on its contents.
        /// </summary>
        public static string GetDeviceList(IPEndPoint endPoint, object Handle, ref string[] s, bool onlywithCard)
        {
            try
            {
                return reference(endPoint).GetDeviceList(Handle, ref s, onlywithCard);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// This overload looks up the UID by device name and returns it as a string. The overload
        /// below takes only the Handle and returns the UID as a long.
        /// </summary>
        public static string GetnkiUID(IPEndPoint endPoint, object Handle, string DeviceName, ref string uid)
        {
            try
            {
                return reference(endPoint).GetnkiUID(Handle, DeviceName, ref uid);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }

        public static string GetnkiUID(IPEndPoint endPoint, object Handle, ref long uid)
        {
            try
            {
                return reference(endPoint).GetnkiUID(Handle, ref uid);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// devtype is an out value passed through ref. GetDeviceTypeByHandle below gets the same
        /// kind of value without a device name.
        /// </summary>
        public static string GetDeviceType(IPEndPoint endPoint, object Handle, string DeviceName, ref int devtype)
        {
            try
            {
                return reference(endPoint).GetDeviceType(Handle, DeviceName, ref devtype);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// CERT_PUBLIC_KEY_INFO is passed by ref, so the remote side returns a filled structure to
        /// the caller.
        /// </summary>
        public static string GetPublicKeyInfo(IPEndPoint endPoint, object Handle, ref CERT_PUBLIC_KEY_INFO pkinfo)
        {
            try
            {
                return reference(endPoint).GetPublicKeyInfo(Handle, ref pkinfo);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// The shrinked flag is forwarded unchanged. GetFutureKey uses the same pattern for the
        /// future key.
        /// </summary>
        public static string GetOwnerPublicKey(IPEndPoint endPoint, object Handle, ref byte[] qkey, bool shrinked)
        {
            try
            {
                return reference(endPoint).GetOwnerPublicKey(Handle, ref qkey, shrinked);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// GetCryptoParamsSize and GetCryptoParamsData share the indx argument, so a caller can ask
        /// for the size first and then fetch the data for the same index.
        /// </summary>
        public static string GetCryptoParamsData(IPEndPoint endPoint, object Handle, int indx, ref byte[] param)
        {
            try
            {
                return reference(endPoint).GetCryptoParamsData(Handle, indx, ref param);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        public static string GetCryptoParamsSize(IPEndPoint endPoint, object Handle, int indx, ref int size)
        {
            try
            {
                return reference(endPoint).GetCryptoParamsSize(Handle, indx, ref size);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }

        /// <summary>
        /// InitDS, BlockUpdate and DoFinal each build their own proxy. On this side, only the
        /// Handle the caller passes to all three links them as one sequence.
        /// </summary>
        public static string InitDS(IPEndPoint endPoint, object Handle)
        {
            try
            {
                return reference(endPoint).InitDS(Handle);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// Sends one block per call. A failure in any block returns the fail string, and nothing
        /// here retries or undoes earlier blocks.
        /// </summary>
        public static string BlockUpdate(IPEndPoint endPoint, object Handle, byte[] block)
        {
            try
            {
                return reference(endPoint).BlockUpdate(Handle, block);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// The result comes back in output through ref.
        /// </summary>
        public static string DoFinal(IPEndPoint endPoint, object Handle, ref byte[] output)
        {
            try
            {
                return reference(endPoint).DoFinal(Handle, ref output);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// SignHash and SignData have the same shape: an input block and a signature returned in ds
        /// through ref.
        /// </summary>
        public static string SignHash(IPEndPoint endPoint, object Handle, byte[] block, ref byte[] ds)
        {
            try
            {
                return reference(endPoint).SignHash(Handle, block, ref ds);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        public static string SignData(IPEndPoint endPoint, object Handle, byte[] block, ref byte[] ds)
        {
            try
            {
                return reference(endPoint).SignData(Handle, block, ref ds);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// Returns two buffers through ref, ds and tr, both filled by the remote side. keyid is
        /// forwarded unchanged.
        /// </summary>
        public static string SignCAReq(IPEndPoint endPoint, object Handle, byte[] hash, int keyid, ref byte[] ds, ref byte[] tr)
        {
            try
            {
                return reference(endPoint).SignCAReq(Handle, hash, keyid, ref ds, ref tr);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// CreateFutureKey, ActivateFutureKey and GetFutureKey are independent remote calls tied
        /// together only by the Handle. This class does not check the order in which they are
        /// called.
        /// </summary>
        public static string CreateFutureKey(IPEndPoint endPoint, object Handle)
        {
            try
            {
                return reference(endPoint).CreateFutureKey(Handle);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        public static string ActivateFutureKey(IPEndPoint endPoint, object Handle)
        {
            try
            {
                return reference(endPoint).ActivateFutureKey(Handle);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        public static string GetFutureKey(IPEndPoint endPoint, object Handle, ref byte[] qkey, bool shrinked)
        {
            try
            {
                return reference(endPoint).GetFutureKey(Handle, ref qkey, shrinked);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// GetCert takes an int index, while DelCert below takes a byte.
        /// </summary>
        public static string GetCert(IPEndPoint endPoint, object Handle, int indx, ref byte[] buf)
        {
            try
            {
                return reference(endPoint).GetCert(Handle, indx, ref buf);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        public static string GetCACert(IPEndPoint endPoint, object Handle, ref byte[] buf)
        {
            try
            {
                return reference(endPoint).GetCACert(Handle, ref buf);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// Writes buf to the remote side. The result string is the only report of success or
        /// failure.
        /// </summary>
        public static string SetCert(IPEndPoint endPoint, object Handle, byte[] buf)
        {
            try
            {
                return reference(endPoint).SetCert(Handle, buf);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        public static string DelCert(IPEndPoint endPoint, object Handle, byte indx)
        {
            try
            {
                return reference(endPoint).DelCert(Handle, indx);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        public static string SetCACert(IPEndPoint endPoint, object Handle, byte[] buf)
        {
            try
            {
                return reference(endPoint).SetCACert(Handle, buf);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        
        /// <summary>
        /// deviceName is filled through ref from the given oxUID.
        /// </summary>
        public static string GetDeviceNameFromCardUID(IPEndPoint endPoint, object Handle, string oxUID, ref string deviceName)
        {
            try
            {
                return reference(endPoint).GetDeviceNameFromCardUID(Handle, oxUID, ref deviceName);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }

        /// <summary>
        /// Like every wrapper here, this call is synchronous: the caller's thread waits until the
        /// remote method returns or the call throws, and NewStatus is filled through ref.
        /// </summary>
        public static string WaitChangeCardStatus(IPEndPoint endPoint, object Handle, string DeviceName, ref int NewStatus)
        {
            try
            {
                return reference(endPoint).WaitChangeCardStatus(Handle, DeviceName, ref NewStatus);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }

        /// <summary>
        /// sessionkey is both input and output through ref, while keyix and pInputToken are
        /// forwarded unchanged.
        /// </summary>
        public static string SetSessionKeyMac(IPEndPoint endPoint, object Handle, ref byte[] sessionkey, int keyix, byte[] pInputToken)
        {
            try
            {
                return reference(endPoint).SetSessionKeyMac(Handle, ref sessionkey, keyix, pInputToken);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// typeChange is forwarded unchanged as a byte, and both PIN strings are sent in the same
        /// call.
        /// </summary>
        public static string ChangePin(IPEndPoint endPoint, object Handle, string pin, string newpin, byte typeChange)
        {
            try
            {
                return reference(endPoint).ChangePin(Handle, pin, newpin, typeChange);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// Returns two buffers, j16 and ds, through ref from a single AuthData input.
        /// </summary>
        public static string DoAuthentification(IPEndPoint endPoint, object Handle, byte[] AuthData, ref byte[] j16, ref byte[] ds)
        {
            try
            {
                return reference(endPoint).DoAuthentification(Handle, AuthData, ref j16, ref ds);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// Returns the RSA public key as two separate arrays, E and N, instead of the single qkey
        /// buffer used by GetOwnerPublicKey.
        /// </summary>
        public static string GetOwnerPublicKeyRsa(IPEndPoint endPoint, object Handle, ref byte[] E, ref byte[] N)
        {
            try
            {
                return reference(endPoint).GetOwnerPublicKeyRsa(Handle, ref E, ref N);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        public static string GetFutureKeyRsa(IPEndPoint endPoint, object Handle, ref byte[] E, ref byte[] N)
        {
            try
            {
                return reference(endPoint).GetFutureKeyRsa(Handle, ref E, ref N);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// hashLen is passed separately from the hash array, and this wrapper does not check that
        /// it matches hash.Length.
        /// </summary>
        public static string SignHashRsa(IPEndPoint endPoint, object Handle, byte[] hash, int hashLen, int hashType, ref byte[] ds)
        {
            try
            {
                return reference(endPoint).SignHashRsa(Handle, hash, hashLen, hashType, ref ds);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }
        /// <summary>
        /// The argument order differs from SignCAReq: keyId comes before hash here, followed by
        /// hashLen and hashType.
        /// </summary>
        public static string SignCAReqRsa(IPEndPoint endPoint, object Handle, int keyId, byte[] hash, int hashLen, int hashType, ref byte[] ds, ref byte[] tr)
        {
            try
            {
                return reference(endPoint).SignCAReqRsa(Handle, keyId, hash, hashLen, hashType, ref ds, ref tr);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }

        /// <summary>
        /// Needs only the Handle, unlike GetDeviceType, which also takes a device name.
        /// </summary>
        public static string GetDeviceTypeByHandle(IPEndPoint endPoint, object Handle, ref int devtype)
        {
            try
            {
                return reference(endPoint).GetDeviceTypeByHandle(Handle, ref devtype);
            }
            catch (Exception)
            {
                return "NKI Remoting Fail";
            }
        }

    }
}
