/*
 * Routes a set of token and key operations to a provider, either in this domain or through a
 * remote endpoint. Each dispatching method takes a connect parameter that is either an
 * NKIConnectParams wrapper or a bare handle. A wrapper with a null endPoint is unwrapped to its
 * Handle field and served locally. A wrapper with an endPoint is handed to the same-named
 * NKIRemoting static together with that endpoint. Any other object is used as the handle itself.
 * Local calls go through a private underscore twin that casts the handle to IProviderParams and
 * calls the same-named method on its Func object, and most public methods serialize on the static
 * lock1.
 */
using System;
using System.Runtime.Remoting;

namespace EvdeLia
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets an instance be reached through a proxy across
    /// application domain or remoting boundaries; calls made through such a proxy run in the domain
    /// that created the object, so lock1 and the handles cast below are those of that domain.
    /// </summary>
    public class ModNki : MarshalByRefObject,  IAuthNKIRemoting
   {
        static void AddLog(string mess) 
        {
        }
     /// <summary>
     /// Reads the handle kind without lock1 and without contacting any endpoint: even a wrapper
     /// that carries an endPoint is answered from the Handle it holds locally. A null parameter, or
     /// a handle that is not IProviderParams, gives HANDLE_TYPE.Unknown instead of throwing, unlike
     /// the dispatching methods below, whose casts would fail on such a handle.
     /// </summary>
     public HANDLE_TYPE GetHandleType(object connectParam)
     {
			if(connectParam==null)
                    return HANDLE_TYPE.Unknown;


			 // Starting from the parameter itself lets a bare handle fall straight through to the
			 // IProviderParams test; only a wrapper is replaced by the Handle it carries.
			 object Handle=connectParam;
			 if(connectParam is NKIConnectParams)
				 Handle=((NKIConnectParams)connectParam).Handle;

			 // An is test rather than a cast, so a wrapper whose Handle is null, or holds some
			 // unrelated object, ends at Unknown instead of raising an exception.
			 if(Handle is IProviderParams)
				return ((IProviderParams)Handle).Handle_Type;

            return HANDLE_TYPE.Unknown;
     }


		/// <summary>
		/// Same unwrapping and endpoint-blind behaviour as GetHandleType, but it returns the
		/// provider's Type text. The fallback is the literal string Unknown rather than an enum
		/// value.
		/// </summary>
		public string GetHandleType2(object connectParam)
        {
			if(connectParam==null)
                    return "Unknown";


			 object Handle=connectParam;
			 if(connectParam is NKIConnectParams)
				 Handle=((NKIConnectParams)connectParam).Handle;

			if(Handle is IProviderParams)
				return ((IProviderParams)Handle).Type;
          return "Unknown";
        }

     /// <summary>
     /// Static, so a single lock is shared by every ModNki instance, DO included, and all locked
     /// methods run one at a time within this domain. The lock is held for the whole forwarded
     /// call, remote calls through NKIRemoting included, so a slow endpoint or provider delays
     /// every other locked call. The C# lock statement releases it when the body throws.
     /// </summary>
     static object lock1 = new object();
     /// <summary>
     /// Every underscore method below follows this shape: cast the handle to IProviderParams and
     /// call the same-named method on its Func. A handle that does not implement IProviderParams
     /// makes the cast throw InvalidCastException. Handle is passed on by ref, so if the provider
     /// assigns a new object, the caller's variable or the wrapper's Handle field receives it.
     /// </summary>
     private string _GetAppIdent(ref object Handle, string AppString)
	 {
		  return ((IProviderParams)Handle).Func.GetAppIdent(ref Handle,AppString);
	 }
   
     /// <summary>
     /// The null check, the three-way dispatch and the lock shown here are repeated by the locked
     /// methods below. Null gives the parameter-error message. A wrapper goes local or remote
     /// depending on endPoint, and any other object is treated as the handle itself.
     /// </summary>
     public string GetAppIdent(ref object connectParam, string AppString)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 // Handle has to be a field of the wrapper, because C# allows ref only on
                 // variables and fields. A handle replaced by the local provider or by NKIRemoting
                 // is therefore written back into the same wrapper object the caller holds.
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetAppIdent(ref ((NKIConnectParams)connectParam).Handle, AppString);
                 else
                     return NKIRemoting.GetAppIdent(((NKIConnectParams)connectParam).endPoint, ref ((NKIConnectParams)connectParam).Handle, AppString);
             }
             else
                 return _GetAppIdent(ref connectParam, AppString);


         }

     }


     /// <summary>
     /// Handle goes by ref, so the provider may leave a different object in the caller's variable
     /// or wrapper after opening a session on DeviceName.
     /// </summary>
     private string _OpenSession(ref object Handle, string DeviceName)
	 {
		  return ((IProviderParams)Handle).Func.OpenSession(ref Handle,DeviceName);
	 }

     /// <summary>
     /// Because of the by-ref handle, later calls see any replacement handle only if they pass the
     /// same wrapper or the updated variable, not a copy saved before this call.
     /// </summary>
     public string OpenSession(ref object connectParam, string DeviceName)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _OpenSession(ref ((NKIConnectParams)connectParam).Handle, DeviceName);
                 else
                     return NKIRemoting.OpenSession(((NKIConnectParams)connectParam).endPoint, ref ((NKIConnectParams)connectParam).Handle, DeviceName);
             }
             else
                 return _OpenSession(ref connectParam, DeviceName);


         }
     }
     /// <summary>
     /// Forwards to the provider's CloseSession with the handle by ref; the provider returns
     /// nothing, so this twin has no result to pass back.
     /// </summary>
     private void _CloseSession(ref object Handle)
	 {
		 ((IProviderParams)Handle).Func.CloseSession(ref Handle);

	 }

     /// <summary>
     /// Returns void and has no null branch. A null parameter is not a wrapper, so it reaches
     /// _CloseSession, where reading Func on a null handle throws NullReferenceException. The
     /// outcome of closing is not reported to the caller.
     /// </summary>
     public void CloseSession(ref object connectParam)
     {
         lock (lock1)
         {
             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     _CloseSession(ref ((NKIConnectParams)connectParam).Handle);
                 else
                     NKIRemoting.CloseSession(((NKIConnectParams)connectParam).endPoint, ref ((NKIConnectParams)connectParam).Handle);
             }
             else
                 _CloseSession(ref connectParam);
         }
     }

     /// <summary>
     /// pin, DeviceName and AppString are passed through unchanged; this class does no checking or
     /// trimming, so any validation rests with the provider or the remote side.
     /// </summary>
     private string _CheckPin(ref object Handle, string DeviceName, string pin, string AppString)
	 {
		 return ((IProviderParams)Handle).Func.CheckPin(ref Handle, DeviceName, pin, AppString);

	 }

     /// <summary>
     /// Handle travels by ref as in OpenSession, so a PIN check can also replace the stored handle.
     /// </summary>
     public string CheckPin(ref object connectParam, string DeviceName, string pin, string AppString)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _CheckPin(ref ((NKIConnectParams)connectParam).Handle, DeviceName, pin, AppString);
                 else
                     return NKIRemoting.CheckPin(((NKIConnectParams)connectParam).endPoint, ref ((NKIConnectParams)connectParam).Handle, DeviceName, pin, AppString);
             }
             else
                 return _CheckPin(ref connectParam, DeviceName, pin, AppString);
         }

     }


     /// <summary>
     /// The handle is passed by value here, so this query cannot replace the stored handle.
     /// </summary>
     private bool _IsCheckPin(object Handle, string DeviceName)
	 {
		 return ((IProviderParams)Handle).Func.IsCheckPin(Handle, DeviceName);

	 }

     /// <summary>
     /// Returns bool, so a null parameter yields false rather than the parameter-error text used
     /// elsewhere.
     /// </summary>
     public bool IsCheckPin(object connectParam, string DeviceName)
     {
         lock (lock1)
         {
             if (connectParam == null) return false;

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _IsCheckPin(((NKIConnectParams)connectParam).Handle, DeviceName);
                 else
                     return NKIRemoting.IsCheckPin(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, DeviceName);
             }
             else
                 return _IsCheckPin(connectParam, DeviceName);
         }
     }


     /// <summary>
     /// s is by ref, so the provider can hand back a new array of any length rather than fill one
     /// the caller allocated; onlywithCard is forwarded untouched.
     /// </summary>
     private string _GetDeviceList(object Handle,ref string [] s,bool onlywithCard)
	 {
		  return ((IProviderParams)Handle).Func.GetDeviceList(Handle,ref s, onlywithCard);
	 }

    
     /// <summary>
     /// Runs without lock1, so listing devices does not wait for a locked call in progress. With a
     /// null connect parameter, the parameter-error message is returned.
     /// </summary>
     public string GetDeviceList(object connectParam, ref string[] s, bool onlywithCard)
     {
         
             if (connectParam == null) return "Ошибка передачи параметров";

             // Same dispatch as the locked methods; the handle goes by value, so listing devices
             // never rewrites the wrapper's Handle.
             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetDeviceList(((NKIConnectParams)connectParam).Handle, ref s, onlywithCard);
                 else
                     return NKIRemoting.GetDeviceList(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, ref s, onlywithCard);
             }
             else
                 return _GetDeviceList(connectParam, ref s, onlywithCard);


       
     }


     /// <summary>
     /// Passes DeviceName and the by-ref UID string straight to the provider; UID keeps the
     /// caller's value unless the provider assigns it.
     /// </summary>
     private string _GetnkiUID(object Handle, string DeviceName, ref string UID)
	 {
		  return ((IProviderParams)Handle).Func.GetnkiUID(Handle, DeviceName, ref UID);

	 }

     /// <summary>
     /// This device-name overload runs without lock1, while the long overload below takes it, so
     /// the two can run at the same time.
     /// </summary>
     public string GetnkiUID(object connectParam, string DeviceName, ref string uid)
     {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetnkiUID(((NKIConnectParams)connectParam).Handle, DeviceName, ref uid);
                 else
                     return NKIRemoting.GetnkiUID(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, DeviceName, ref uid);
             }
             else
                 return _GetnkiUID(connectParam, DeviceName, ref uid);
     }

     /// <summary>
     /// Overload resolution selects this twin from the ref long argument; only the handle is
     /// needed, with no device name.
     /// </summary>
     private string _GetnkiUID(object Handle, ref long uid)
	 {
		 return ((IProviderParams)Handle).Func.GetnkiUID(Handle, ref uid);

	 }

     /// <summary>
     /// uid keeps whatever the caller put in unless the provider or NKIRemoting assigns it, so
     /// callers should look at the returned string before trusting uid.
     /// </summary>
     public string GetnkiUID(object connectParam, ref long uid)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetnkiUID(((NKIConnectParams)connectParam).Handle, ref uid);
                 else
                     return NKIRemoting.GetnkiUID(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, ref uid);
             }
             else
                 return _GetnkiUID(connectParam, ref uid);
         }
     }

     /// <summary>
     /// devtype is an int the provider writes through ref; this class attaches no meaning to its
     /// values.
     /// </summary>
     private string _GetDeviceType(object Handle, string DeviceName, ref int devtype)
	 {
		  return ((IProviderParams)Handle).Func.GetDeviceType(Handle, DeviceName,ref devtype);
	 }

     /// <summary>
     /// Runs without lock1. As in GetDeviceList, a null connect parameter returns the
     /// parameter-error message.
     /// </summary>
     public string GetDeviceType(object connectParam, string DeviceName, ref int devtype)
     {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetDeviceType(((NKIConnectParams)connectParam).Handle, DeviceName, ref devtype);
                 else
                     return NKIRemoting.GetDeviceType(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, DeviceName, ref devtype);
             }
             else
                 return _GetDeviceType(connectParam, DeviceName, ref devtype);
     }

     /// <summary>
     /// pkinfo is passed by ref, so the caller's variable receives whatever the provider assigns.
     /// </summary>
     private string _GetPublicKeyInfo(object Handle, ref CERT_PUBLIC_KEY_INFO pkinfo)
	 {
		  return ((IProviderParams)Handle).Func.GetPublicKeyInfo(Handle, ref pkinfo);

	 }

     /// <summary>
     /// Runs without lock1 and has no null-handle safeguard beyond the null-parameter check, so it
     /// can run while a locked call is in progress on the same handle.
     /// </summary>
     public string GetPublicKeyInfo(object connectParam,  ref CERT_PUBLIC_KEY_INFO pkinfo)
     {
         if (connectParam == null) return "Ошибка передачи параметров";

         if (connectParam is NKIConnectParams)
         {
             if (((NKIConnectParams)connectParam).endPoint == null)
                 return _GetPublicKeyInfo(((NKIConnectParams)connectParam).Handle, ref pkinfo);
             else
                 return NKIRemoting.GetPublicKeyInfo(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle,  ref pkinfo);
         }
         else
             return _GetPublicKeyInfo(connectParam,  ref pkinfo);

     }


     /// <summary>
     /// qkey is a ref byte array, so its length is decided by the callee; shrinked is forwarded as
     /// given.
     /// </summary>
     private string _GetOwnerPublicKey(object Handle, ref byte[] qkey, bool shrinked)
	 {
		  return ((IProviderParams)Handle).Func.GetOwnerPublicKey(Handle,ref qkey,shrinked);

	 }

     /// <summary>
     /// Locked like the signing calls; on the remote path both qkey and shrinked are handed to
     /// NKIRemoting along with the endpoint.
     /// </summary>
     public string GetOwnerPublicKey(object connectParam, ref byte[] qkey, bool shrinked)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetOwnerPublicKey(((NKIConnectParams)connectParam).Handle, ref qkey, shrinked);
                 else
                     return NKIRemoting.GetOwnerPublicKey(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, ref qkey, shrinked);
             }
             else
                 return _GetOwnerPublicKey(connectParam, ref qkey, shrinked);
         }

     }


     /// <summary>
     /// indx picks an entry on the provider side; no range check happens here, so an out-of-range
     /// value is handled, or rejected, by the provider.
     /// </summary>
     private string _GetCryptoParamsData(object Handle, int indx, ref byte[] param)
	 {
		  return ((IProviderParams)Handle).Func.GetCryptoParamsData(Handle,indx,ref param);

	 }

     /// <summary>
     /// Size and data are fetched by separate locked calls, so another thread's locked call may run
     /// between a GetCryptoParamsSize and a later GetCryptoParamsData.
     /// </summary>
     public string GetCryptoParamsData(object connectParam, int indx, ref byte[] param)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetCryptoParamsData(((NKIConnectParams)connectParam).Handle, indx, ref param);
                 else
                     return NKIRemoting.GetCryptoParamsData(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, indx, ref param);
             }
             else
                 return _GetCryptoParamsData(connectParam, indx,  ref param);
         }
     }

     /// <summary>
     /// size is written through ref by the provider; it keeps the caller's value if the provider
     /// leaves it alone.
     /// </summary>
     private string _GetCryptoParamsSize(object Handle, int indx, ref int size)
	 {
		  return ((IProviderParams)Handle).Func.GetCryptoParamsSize(Handle,indx,ref size);

	 }

     /// <summary>
     /// Same dispatch as GetCryptoParamsData, with indx forwarded unchecked.
     /// </summary>
     public string GetCryptoParamsSize(object connectParam, int indx, ref int size)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetCryptoParamsSize(((NKIConnectParams)connectParam).Handle, indx, ref size);
                 else
                     return NKIRemoting.GetCryptoParamsSize(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, indx, ref size);
             }
             else
                 return _GetCryptoParamsSize(connectParam, indx, ref size);
         }

     }
     /// <summary>
     /// Takes only the handle and returns the provider's status text.
     /// </summary>
     private string _InitDS(object Handle)
	 {
		  return ((IProviderParams)Handle).Func.InitDS(Handle);

	 }


     /// <summary>
     /// The lock covers one call only, and nothing in this class links InitDS, BlockUpdate and
     /// DoFinal. Any state carried between them lives behind the handle, and two threads using one
     /// handle can interleave these steps.
     /// </summary>
     public string InitDS(object connectParam)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _InitDS(((NKIConnectParams)connectParam).Handle);
                 else
                     return NKIRemoting.InitDS(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle);
             }
             else
                 return _InitDS(connectParam);

         }
     }

     /// <summary>
     /// block is passed by value: the provider reads it but cannot hand back a different array.
     /// </summary>
     private string _BlockUpdate(object Handle,byte[] block)
	 {
		  return ((IProviderParams)Handle).Func.BlockUpdate(Handle,block);

	 }


     /// <summary>
     /// Each call forwards exactly one buffer; no chunking, copying or length check happens here.
     /// </summary>
     public string BlockUpdate(object connectParam,byte[] block)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _BlockUpdate(((NKIConnectParams)connectParam).Handle,block);
                 else
                     return NKIRemoting.BlockUpdate(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle,block);
             }
             else
                 return _BlockUpdate(connectParam,block);

         }
     }

     /// <summary>
     /// output is by ref, so the result array is supplied by the callee rather than filled in
     /// place.
     /// </summary>
     private string _DoFinal(object Handle,ref byte[] output)
	 {
		  return ((IProviderParams)Handle).Func.DoFinal(Handle,ref output);

	 }


     /// <summary>
     /// Locked like BlockUpdate; the result reaches the caller only through output and the returned
     /// string.
     /// </summary>
     public string DoFinal(object connectParam, ref byte[] output)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _DoFinal(((NKIConnectParams)connectParam).Handle, ref output);
                 else
                     return NKIRemoting.DoFinal(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, ref output);
             }
             else
                 return _DoFinal(connectParam, ref output);

         }
     }



     /// <summary>
     /// block goes in by value and ds comes back by ref from the provider.
     /// </summary>
     private string _SignHash(object Handle,byte[] block, ref byte[] ds)
	 {
		  return ((IProviderParams)Handle).Func.SignHash(Handle,block, ref ds);

	 }

     /// <summary>
     /// Same shape as SignData below; the two differ only in which Func or NKIRemoting method they
     /// reach, and the input is handed over unchanged in both.
     /// </summary>
     public string SignHash(object connectParam,byte[] block, ref byte[] ds)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _SignHash(((NKIConnectParams)connectParam).Handle, block, ref ds);
                 else
                     return NKIRemoting.SignHash(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle,  block, ref ds);
             }
             else
                 return _SignHash(connectParam, block, ref ds);

         }
     }

     /// <summary>
     /// Forwards block unchanged; no hashing or other preparation happens in this class.
     /// </summary>
     private string _SignData(object Handle, byte[] block, ref byte[] ds)
	 {
		  return ((IProviderParams)Handle).Func.SignData(Handle, block, ref ds);

	 }


     /// <summary>
     /// Locked, so a signature cannot run while another thread is inside any locked method.
     /// </summary>
     public string SignData(object connectParam, byte[] block, ref byte[] ds)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _SignData(((NKIConnectParams)connectParam).Handle,block, ref ds);
                 else
                     return NKIRemoting.SignData(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, block, ref ds);
             }
             else
                 return _SignData(connectParam,block, ref ds);

         }
     }


     /// <summary>
     /// Two outputs, ds and tr, both by ref; keyid is forwarded unchecked.
     /// </summary>
     private string _SignCAReq(object Handle, byte[] hash, int keyid, ref byte[] ds, ref byte[] tr)
	 {
		  return ((IProviderParams)Handle).Func.SignCAReq(Handle, hash, keyid,ref ds,ref tr);

	 }

     /// <summary>
     /// Argument order here is hash then keyid, while SignCAReqRsa takes keyId first, so the two
     /// cannot be swapped without reordering the arguments.
     /// </summary>
     public string SignCAReq(object connectParam, byte[] hash, int keyid, ref byte[] ds, ref byte[] tr)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _SignCAReq(((NKIConnectParams)connectParam).Handle, hash, keyid, ref ds, ref tr);
                 else
                     return NKIRemoting.SignCAReq(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, hash, keyid, ref ds, ref tr);
             }
             else
                 return _SignCAReq(connectParam, hash, keyid, ref ds, ref tr);

         }
     }


     /// <summary>
     /// Takes only the handle; the provider's answer is the returned text.
     /// </summary>
     private string _CreateFutureKey(object Handle)
	 {
		  return ((IProviderParams)Handle).Func.CreateFutureKey(Handle);

	 }

     /// <summary>
     /// The lock does not span CreateFutureKey, GetFutureKey and ActivateFutureKey together; each
     /// is a separate serialized call.
     /// </summary>
     public string CreateFutureKey(object connectParam)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _CreateFutureKey(((NKIConnectParams)connectParam).Handle);
                 else
                     return NKIRemoting.CreateFutureKey(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle);
             }
             else
                 return _CreateFutureKey(connectParam);
         }

     }

     /// <summary>
     /// Like CreateFutureKey, the only input is the handle itself.
     /// </summary>
     private string _ActivateFutureKey(object Handle)
	 {
		  return ((IProviderParams)Handle).Func.ActivateFutureKey(Handle);

	 }

     /// <summary>
     /// Same null check and dispatch as CreateFutureKey.
     /// </summary>
     public string ActivateFutureKey(object connectParam)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _ActivateFutureKey(((NKIConnectParams)connectParam).Handle);
                 else
                     return NKIRemoting.ActivateFutureKey(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle);
             }
             else
                 return _ActivateFutureKey(connectParam);

         }

     }





     /// <summary>
     /// Mirrors _GetOwnerPublicKey: qkey is a ref array filled by the callee and shrinked is
     /// forwarded as given.
     /// </summary>
     private string _GetFutureKey(object Handle,  ref byte[] qkey,bool shrinked)
	 {
		  return ((IProviderParams)Handle).Func.GetFutureKey(Handle, ref qkey, shrinked);

	 }

     /// <summary>
     /// Locked like GetOwnerPublicKey and dispatched the same way.
     /// </summary>
     public string GetFutureKey(object connectParam,  ref byte[] qkey,bool shrinked)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetFutureKey(((NKIConnectParams)connectParam).Handle, ref qkey, shrinked);
                 else
                     return NKIRemoting.GetFutureKey(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, ref qkey, shrinked);
             }
             else
                 return _GetFutureKey(connectParam, ref qkey,shrinked);

         }
     }


     /// <summary>
     /// indx is an int here and goes through unchecked; buf is a ref array returned by the callee.
     /// </summary>
     private string _GetCert(object Handle, int indx, ref byte[] buf)
	 {
		  return ((IProviderParams)Handle).Func.GetCert(Handle,indx, ref buf);

	 }

     /// <summary>
     /// Locked read; the certificate bytes come back only through buf.
     /// </summary>
     public string GetCert(object connectParam, int indx, ref byte[] buf)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetCert(((NKIConnectParams)connectParam).Handle,indx, ref buf);
                 else
                     return NKIRemoting.GetCert(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, indx, ref buf);
             }
             else
                 return _GetCert(connectParam,indx, ref buf);

         }
     }

     /// <summary>
     /// Needs no index, only the handle and the ref buffer.
     /// </summary>
     private string _GetCACert(object Handle,ref byte[] buf)
	 {
		  return ((IProviderParams)Handle).Func.GetCACert(Handle, ref buf);

	 }

     /// <summary>
     /// Same dispatch as GetCert, without the index.
     /// </summary>
     public string GetCACert(object connectParam, ref byte[] buf)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetCACert(((NKIConnectParams)connectParam).Handle, ref buf);
                 else
                     return NKIRemoting.GetCACert(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, ref buf);
             }
             else
                 return _GetCACert(connectParam, ref buf);
         }

     }

     /// <summary>
     /// buf goes in by value, so the provider stores from the caller's array and cannot replace it.
     /// </summary>
     private string _SetCert(object Handle, byte[] buf)
	 {
		  return ((IProviderParams)Handle).Func.SetCert(Handle, buf);

	 }

     /// <summary>
     /// Locked write; it cannot overlap reads such as GetCert through this class.
     /// </summary>
     public string SetCert(object connectParam, byte[] buf)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _SetCert(((NKIConnectParams)connectParam).Handle, buf);
                 else
                     return NKIRemoting.SetCert(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, buf);
             }
             else
                 return _SetCert(connectParam, buf);
         }
     }
     /// <summary>
     /// The index is a byte here but an int in GetCert, so a value taken from there must be cast,
     /// for example (byte)3; nothing above 255 can be passed.
     /// </summary>
     private string _DelCert(object Handle, byte indx)
	 {
		  return ((IProviderParams)Handle).Func.DelCert(Handle,indx);

	 }

     /// <summary>
     /// Locked like SetCert.
     /// </summary>
     public string DelCert(object connectParam, byte indx)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _DelCert(((NKIConnectParams)connectParam).Handle, indx);
                 else
                     return NKIRemoting.DelCert(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, indx);
             }
             else
                 return _DelCert(connectParam, indx);
         }
     }

     /// <summary>
     /// Same by-value buffer as _SetCert, sent to the provider's SetCACert.
     /// </summary>
     private string _SetCACert(object Handle, byte[] buf)
	 {
		  return ((IProviderParams)Handle).Func.SetCACert(Handle, buf);

	 }

     /// <summary>
     /// Locked, and dispatched like SetCert.
     /// </summary>
     public string SetCACert(object connectParam, byte[] buf)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _SetCACert(((NKIConnectParams)connectParam).Handle, buf);
                 else
                     return NKIRemoting.SetCACert(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, buf);
             }
             else
                 return _SetCACert(connectParam, buf);
         }
     }





     /// <summary>
     /// oxUID is forwarded as given, and the result is written into deviceName through ref.
     /// </summary>
     private string _GetDeviceNameFromCardUID(object Handle, string oxUID, ref string deviceName)
	 {
		  return ((IProviderParams)Handle).Func.GetDeviceNameFromCardUID(Handle, oxUID,ref deviceName);
	 }
     /// <summary>
     /// One of the unlocked methods, so this lookup does not wait for a locked call in progress.
     /// </summary>
     public string GetDeviceNameFromCardUID(object connectParam, string oxUID, ref string deviceName)
     {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetDeviceNameFromCardUID(((NKIConnectParams)connectParam).Handle, oxUID, ref deviceName);
                 else
                     return NKIRemoting.GetDeviceNameFromCardUID(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, oxUID, ref deviceName);
             }
             else
                 return _GetDeviceNameFromCardUID(connectParam, oxUID, ref deviceName);

     }


     /// <summary>
     /// NewStatus is written through ref; DeviceName is forwarded unchanged.
     /// </summary>
     private string _WaitChangeCardStatus(object Handle, string DeviceName, ref int NewStatus)
	 {
		  return ((IProviderParams)Handle).Func.WaitChangeCardStatus(Handle, DeviceName, ref NewStatus);

	 }

     /// <summary>
     /// Runs outside lock1. If the provider call blocks until a status change, holding lock1 would
     /// stall every locked method for that time, and staying unlocked avoids that.
     /// </summary>
     public string WaitChangeCardStatus(object connectParam, string DeviceName, ref int NewStatus)
     {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _WaitChangeCardStatus(((NKIConnectParams)connectParam).Handle, DeviceName, ref NewStatus);
                 else
                     return NKIRemoting.WaitChangeCardStatus(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, DeviceName, ref NewStatus);
             }
             else
                 return _WaitChangeCardStatus(connectParam, DeviceName, ref NewStatus);

     }

     /// <summary>
     /// sessionkey is by ref, so the callee can return a different array; keyix and pInputToken go
     /// in unchanged.
     /// </summary>
     private string _SetSessionKeyMac(object Handle,ref byte[] sessionkey,int keyix, byte[] pInputToken)
	 {
		  return ((IProviderParams)Handle).Func.SetSessionKeyMac(Handle,ref sessionkey,keyix,pInputToken);

	 }

     /// <summary>
     /// Locked, and dispatched the same way as the signing calls.
     /// </summary>
     public string SetSessionKeyMac(object connectParam,  ref byte[] sessionkey, int keyix, byte[] pInputToken)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _SetSessionKeyMac(((NKIConnectParams)connectParam).Handle, ref sessionkey, keyix, pInputToken);
                 else
                     return NKIRemoting.SetSessionKeyMac(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, ref sessionkey, keyix, pInputToken);
             }
             else
                 return _SetSessionKeyMac(connectParam, ref sessionkey, keyix, pInputToken);
         }
     }

     /// <summary>
     /// pin, newpin and typeChange go to the provider as given; no comparison of pin and newpin
     /// happens here.
     /// </summary>
     private string _ChangePin(object Handle, string pin, string newpin, byte typeChange)
	 {
		  return ((IProviderParams)Handle).Func.ChangePin(Handle,pin,newpin,typeChange);

	 }

     /// <summary>
     /// Locked, so a PIN change cannot overlap another locked operation through this class.
     /// </summary>
     public string ChangePin(object connectParam, string pin, string newpin, byte typeChange)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _ChangePin(((NKIConnectParams)connectParam).Handle, pin, newpin, typeChange);
                 else
                     return NKIRemoting.ChangePin(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, pin, newpin, typeChange);
             }
             else
                 return _ChangePin(connectParam, pin, newpin, typeChange);
         }

     }
     /// <summary>
     /// AuthData goes in by value; j16 and ds are both written through ref by the callee.
     /// </summary>
     private string _DoAuthentification(object Handle, byte[] AuthData, ref byte[] j16, ref byte[] ds)
	 {
		  return ((IProviderParams)Handle).Func.DoAuthentification(Handle, AuthData, ref j16, ref ds);

	 }
     /// <summary>
     /// Locked; results reach the caller only through j16, ds and the returned string.
     /// </summary>
     public string DoAuthentification(object connectParam, byte[] AuthData, ref byte[] j16, ref byte[] ds)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _DoAuthentification(((NKIConnectParams)connectParam).Handle, AuthData, ref j16, ref ds);
                 else
                     return NKIRemoting.DoAuthentification(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, AuthData, ref j16, ref ds);
             }
             else
                 return _DoAuthentification(connectParam, AuthData, ref j16, ref ds);
         }

     }

     /// <summary>
     /// Two ref arrays, E and N, are filled by the callee; unlike _GetOwnerPublicKey there is no
     /// shrinked flag.
     /// </summary>
     private string _GetOwnerPublicKeyRsa(object Handle, ref byte[] E, ref byte[] N)
	 {
		  return ((IProviderParams)Handle).Func.GetOwnerPublicKeyRsa(Handle, ref E, ref N);

	 }

     /// <summary>
     /// Same dispatch as GetOwnerPublicKey, with the two outputs in place of qkey.
     /// </summary>
     public string GetOwnerPublicKeyRsa(object connectParam, ref byte[] E, ref byte[] N)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetOwnerPublicKeyRsa(((NKIConnectParams)connectParam).Handle, ref E, ref N);
                 else
                     return NKIRemoting.GetOwnerPublicKeyRsa(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, ref E, ref N);
             }
             else
                 return _GetOwnerPublicKeyRsa(connectParam, ref E, ref N);
         }

     }
     /// <summary>
     /// Same two-output shape as _GetOwnerPublicKeyRsa, calling the provider's GetFutureKeyRsa.
     /// </summary>
     private string _GetFutureKeyRsa(object Handle, ref byte[] E, ref byte[] N)
	 {
		  return ((IProviderParams)Handle).Func.GetFutureKeyRsa(Handle, ref E, ref N);

	 }

     /// <summary>
     /// Locked, and dispatched like GetFutureKey.
     /// </summary>
     public string GetFutureKeyRsa(object connectParam, ref byte[] E, ref byte[] N)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetFutureKeyRsa(((NKIConnectParams)connectParam).Handle, ref E, ref N);
                 else
                     return NKIRemoting.GetFutureKeyRsa(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, ref E, ref N);
             }
             else
                 return _GetFutureKeyRsa(connectParam,  ref E, ref N);
         }
     }



     /// <summary>
     /// hashLen and hashType go through next to hash and are not checked against it here; for
     /// example, a 32-byte array sent with hashLen 20 reaches the provider exactly as given.
     /// </summary>
     private string _SignHashRsa(object Handle, byte[] hash, int hashLen, int hashType, ref byte[] ds)
	 {
		  return ((IProviderParams)Handle).Func.SignHashRsa(Handle,hash,hashLen,hashType, ref ds);

	 }
     /// <summary>
     /// Locked; the signature comes back only through ds.
     /// </summary>
     public string SignHashRsa(object connectParam, byte[] hash, int hashLen, int hashType, ref byte[] ds)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _SignHashRsa(((NKIConnectParams)connectParam).Handle, hash, hashLen, hashType, ref ds);
                 else
                     return NKIRemoting.SignHashRsa(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, hash, hashLen, hashType, ref ds);
             }
             else
                 return _SignHashRsa(connectParam, hash, hashLen, hashType, ref ds);
         }

     }

     /// <summary>
     /// The provider receives keyId first, then the hash with its length and type; ds and tr are
     /// both by ref.
     /// </summary>
     private string _SignCAReqRsa(object Handle, int keyId, byte[] hash, int hashLen, int hashType, ref byte[] ds, ref byte[] tr)
	 {
		  return ((IProviderParams)Handle).Func.SignCAReqRsa(Handle, keyId, hash, hashLen, hashType, ref ds, ref tr);

	 }
     /// <summary>
     /// Argument order differs from SignCAReq, where keyid follows hash; callers moving between the
     /// two must reorder.
     /// </summary>
     public string SignCAReqRsa(object connectParam, int keyId, byte[] hash, int hashLen, int hashType, ref byte[] ds, ref byte[] tr)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _SignCAReqRsa(((NKIConnectParams)connectParam).Handle, keyId, hash, hashLen, hashType, ref ds, ref tr);
                 else
                     return NKIRemoting.SignCAReqRsa(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, keyId, hash, hashLen, hashType, ref ds, ref tr);
             }
             else
                 return _SignCAReqRsa(connectParam, keyId, hash, hashLen, hashType, ref ds, ref tr);
         }
     }
     /// <summary>
     /// Needs only the handle, with no device name, and writes devtype through ref.
     /// </summary>
     private string _GetDeviceTypeByHandle(object Handle, ref int devtype)
	 {
		   return ((IProviderParams)Handle).Func.GetDeviceTypeByHandle(Handle,ref devtype);

	 }

     /// <summary>
     /// Unlike GetDeviceType, which runs unlocked and takes a DeviceName, this variant takes lock1.
     /// </summary>
     public string GetDeviceTypeByHandle(object connectParam, ref int devtype)
     {
         lock (lock1)
         {
             if (connectParam == null) return "Ошибка передачи параметров";

             if (connectParam is NKIConnectParams)
             {
                 if (((NKIConnectParams)connectParam).endPoint == null)
                     return _GetDeviceTypeByHandle(((NKIConnectParams)connectParam).Handle,ref devtype);
                 else
                     return NKIRemoting.GetDeviceTypeByHandle(((NKIConnectParams)connectParam).endPoint, ((NKIConnectParams)connectParam).Handle, ref devtype);
             }
             else
                 return _GetDeviceTypeByHandle(connectParam, ref devtype);
         }
     }



     /// <summary>
     /// Shared instance created when the type is initialized. Because lock1 is static, calls
     /// through DO and through any other instance compete for the same lock.
     /// </summary>
     public static ModNki DO=new ModNki();
    }
}
