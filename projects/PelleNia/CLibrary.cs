/*
 * Exposes a library facade whose six notifications are static events, so every CLibrary instance
 * shares one handler list per event. Subscriptions are combined into private static delegate
 * fields under a lock. Both the protected raise_ methods and the internal raise methods read a
 * field once and run its handlers synchronously on the calling thread. The instance methods shut
 * down native callbacks, or pass certificate loading and encryption to CCertificate and CSession
 * after null checks. Dispose does no cleanup of its own and does not call DeInitialize.
 */
namespace PelleNia {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    /// <summary>
    /// Raised with the status-check server, proxy and the certificate's issuer and serial; error
    /// carries an OblaNoErrorCode value as an int.
    /// </summary>
    public delegate void dOCSPRequest(int error, string ocspServ, string proxyServ, string proxyUser, string issuer, string serial);
    
    /// <summary>
    /// The time argument is typed System.ValueType, so a struct value arrives boxed and a handler
    /// must unbox it to its exact type.
    /// </summary>
    public delegate void dTSPRequest(int error, string tspServ, string proxyServ, string proxyUser, System.ValueType time);
    
    public delegate void dCRLsDownload(int error, string proxyServ, string proxyUser, string crlPath1, string crlPath2);
    
    /// <summary>
    /// errorData is a raw byte array, and errorDataType travels beside it as an int that this class
    /// never interprets.
    /// </summary>
    public delegate void dErrorLog(int errorRegion, int error, int errorDataType, byte[] errorData);
    
    public delegate void dActiveState(string activeState);
    
    public delegate void dCryptoTransformType(string activeState);

    public class CLibrary : IDisposable {
        
        /// <summary>
        /// Backing field for OnOCSPRequest. It is null while nobody is subscribed, and being static
        /// it is shared by all instances.
        /// </summary>
        private static dOCSPRequest _OnOCSPRequestEvent;
        
        private static dTSPRequest _OnTSPRequestEvent;
        
        private static dCRLsDownload _OnCRLsDownloadEvent;
        
        private static dErrorLog _OnErrorLogEvent;
        
        private static dActiveState _OnActiveStateEvent;
        
        private static dCryptoTransformType _OnCryptoTransformTypeEvent;  
        
        public CLibrary() {
        }
        
        public static event dOCSPRequest OnOCSPRequest {
            // Synchronized on a static accessor locks on the CLibrary type object. All twelve
            // accessors therefore serialise against one another, even across different events.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                // Delegate.Combine treats a null field as empty, so the first subscriber simply
                // becomes the field. Adding the same handler twice makes it run twice per raise.
                _OnOCSPRequestEvent = ((dOCSPRequest)(System.Delegate.Combine(_OnOCSPRequestEvent, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                // Delegate.Remove drops the last matching occurrence and yields null once the list
                // is empty. Removing a handler that was never added leaves the field unchanged.
                _OnOCSPRequestEvent = ((dOCSPRequest)(System.Delegate.Remove(_OnOCSPRequestEvent, value)));
            }
        }
        
        [SpecialName()]
        protected static void raise_OnOCSPRequest(int value0, string value1, string value2, string value3, string value4, string value5) {
            dOCSPRequest tmp0_delegate;
            // The field is copied into a local before the null check. If another thread removes
            // the last handler between the check and the call, the local still holds the snapshot
            // and cannot become null underneath it.
            tmp0_delegate = _OnOCSPRequestEvent;
            if ((tmp0_delegate != null)) {
                // Handlers run in subscription order. If one throws, the exception reaches the
                // raiser and the remaining handlers are skipped.
                tmp0_delegate(value0, value1, value2, value3, value4, value5);
            }
        }
        
        public static event dTSPRequest OnTSPRequest {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _OnTSPRequestEvent = ((dTSPRequest)(System.Delegate.Combine(_OnTSPRequestEvent, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _OnTSPRequestEvent = ((dTSPRequest)(System.Delegate.Remove(_OnTSPRequestEvent, value)));
            }
        }
        
        [SpecialName()]
        protected static void raise_OnTSPRequest(int value0, string value1, string value2, string value3, System.ValueType value4) {
            dTSPRequest tmp0_delegate;
            tmp0_delegate = _OnTSPRequestEvent;
            if ((tmp0_delegate != null)) {
                tmp0_delegate(value0, value1, value2, value3, value4);
            }
        }
        
        public static event dCRLsDownload OnCRLsDownload {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _OnCRLsDownloadEvent = ((dCRLsDownload)(System.Delegate.Combine(_OnCRLsDownloadEvent, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _OnCRLsDownloadEvent = ((dCRLsDownload)(System.Delegate.Remove(_OnCRLsDownloadEvent, value)));
            }
        }
        
        [SpecialName()]
        protected static void raise_OnCRLsDownload(int value0, string value1, string value2, string value3, string value4) {
            dCRLsDownload tmp0_delegate;
            tmp0_delegate = _OnCRLsDownloadEvent;
            if ((tmp0_delegate != null)) {
                tmp0_delegate(value0, value1, value2, value3, value4);
            }
        }
        
        public static event dErrorLog OnErrorLog {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _OnErrorLogEvent = ((dErrorLog)(System.Delegate.Combine(_OnErrorLogEvent, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _OnErrorLogEvent = ((dErrorLog)(System.Delegate.Remove(_OnErrorLogEvent, value)));
            }
        }
        
        [SpecialName()]
        protected static void raise_OnErrorLog(int value0, int value1, int value2, byte[] value3) {
            dErrorLog tmp0_delegate;
            tmp0_delegate = _OnErrorLogEvent;
            if ((tmp0_delegate != null)) {
                tmp0_delegate(value0, value1, value2, value3);
            }
        }
        
        public static event dActiveState OnActiveState {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _OnActiveStateEvent = ((dActiveState)(System.Delegate.Combine(_OnActiveStateEvent, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _OnActiveStateEvent = ((dActiveState)(System.Delegate.Remove(_OnActiveStateEvent, value)));
            }
        }
        
        [SpecialName()]
        protected static void raise_OnActiveState(string value0) {
            dActiveState tmp0_delegate;
            tmp0_delegate = _OnActiveStateEvent;
            if ((tmp0_delegate != null)) {
                tmp0_delegate(value0);
            }
        }
        
        public static event dCryptoTransformType OnCryptoTransformType {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _OnCryptoTransformTypeEvent = ((dCryptoTransformType)(System.Delegate.Combine(_OnCryptoTransformTypeEvent, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _OnCryptoTransformTypeEvent = ((dCryptoTransformType)(System.Delegate.Remove(_OnCryptoTransformTypeEvent, value)));
            }
        }
        
        [SpecialName()]
        protected static void raise_OnCryptoTransformType(string value0) {
            dCryptoTransformType tmp0_delegate;
            tmp0_delegate = _OnCryptoTransformTypeEvent;
            if ((tmp0_delegate != null)) {
                tmp0_delegate(value0);
            }
        }
        
        /// <summary>
        /// Returns a fixed literal; nothing is queried from the native module.
        /// </summary>
        public static string GetVersion() {
            return "2.0.2.9";
        }
        
        /// <summary>
        /// Passes 0 to the OCSP, TSP, CRL and error-log callback setters before calling PKIDeinit,
        /// so those four registrations are cleared first. The managed static events keep their
        /// subscribers, because their fields are not touched here.
        /// </summary>
        public unsafe void DeInitialize() {
            Module1.SetOCSPCallbackProc(0);
            Module1.SetTSPCallbackProc(0);
            Module1.SetCRLCallbackProc(0);
            Module1.SetErrorLogCallbackProc(0);
            Module1.PKIDeinit();
        }
        
        /// <summary>
        /// Rejects null before creating the certificate. Any exception from LoadFromBin propagates,
        /// so the caller gets either a loaded certificate or an exception.
        /// </summary>
        public CCertificate CertificateFromBin([In] byte[] binary) {
            if (binary == null) {
                throw new ArgumentNullException("binary");
            }
            CCertificate certificate = new CCertificate();
            certificate.LoadFromBin(binary);
            return certificate;
        }
        
        /// <summary>
        /// The data argument is checked before the session, so when both are null the exception
        /// names toDecrypt. The actual work is done by session.DecryptData.
        /// </summary>
        public byte[] DecryptData([In] CSession session, [In] byte[] toDecrypt) {
            if (toDecrypt == null) {
                throw new ArgumentNullException("toDecrypt");
            }
            if (session == null) {
                throw new ArgumentNullException("session");
            }
            return session.DecryptData(toDecrypt);
        }
        
        /// <summary>
        /// Mirrors DecryptData: toEncrypt is validated first, then the session, and the result is
        /// whatever session.EncryptData returns.
        /// </summary>
        public byte[] EncryptData([In] CSession session, [In] byte[] toEncrypt) {
            if (toEncrypt == null) {
                throw new ArgumentNullException("toEncrypt");
            }
            if (session == null) {
                throw new ArgumentNullException("session");
            }
            return session.EncryptData(toEncrypt);
        }
        
        /// <summary>
        /// Internal counterpart of raise_OnOCSPRequest with the same snapshot-then-invoke steps.
        /// Code anywhere in this assembly can call it, but code outside cannot.
        /// </summary>
        internal static void raiseOCSPRequest(int error, string ocspServ, string proxyServ, string proxyUser, string issuer, string serial) {
            dOCSPRequest handler = _OnOCSPRequestEvent;
            if (handler != null) {
                handler(error, ocspServ, proxyServ, proxyUser, issuer, serial);
            }
        }
        
        internal static void raiseTSPRequest(int error, string tspServ, string proxyServ, string proxyUser, System.ValueType time) {
            dTSPRequest handler = _OnTSPRequestEvent;
            if (handler != null) {
                handler(error, tspServ, proxyServ, proxyUser, time);
            }
        }
        
        internal static void raiseCRLsDownload(int error, string proxyServ, string proxyUser, string crlPath1, string crlPath2) {
            dCRLsDownload handler = _OnCRLsDownloadEvent;
            if (handler != null) {
                handler(error, proxyServ, proxyUser, crlPath1, crlPath2);
            }
        }
        
        /// <summary>
        /// Every handler receives the same errorData array reference, so a handler that modifies it
        /// changes what later handlers see.
        /// </summary>
        internal static void raiseErrorLog(int errorRegion, int error, int errorDataType, byte[] errorData) {
            dErrorLog handler = _OnErrorLogEvent;
            if (handler != null) {
                handler(errorRegion, error, errorDataType, errorData);
            }
        }
        
        internal static void raiseActiveState(string activeState) {
            dActiveState handler = _OnActiveStateEvent;
            if (handler != null) {
                handler(activeState);
            }
        }
        
        internal static void raiseCryptoTransformType(string cryptoTransformType) {
            dCryptoTransformType handler = _OnCryptoTransformTypeEvent;
            if (handler != null) {
                handler(cryptoTransformType);
            }
        }
        
        /// <summary>
        /// Empty in this class, so a derived class can override it to release its own resources.
        /// MarshalAs U1 marshals the flag as a one-byte bool.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
        }
        
        /// <summary>
        /// Calls the virtual overload with true, then GC.SuppressFinalize so the runtime will not
        /// run a finalizer for this instance afterwards.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
