/*
 * Client entry points for the verification service, forwarding connect, authentication, session
 * and certificate-check calls. A private nested proxy implements IVerificationService by
 * forwarding each call to its channel. Each public static method creates one proxy, calls it once
 * and disposes it. No proxy state carries over between calls, so the caller must pass values such
 * as a session id along itself. The exception is the parameterless CloseSession, which reads
 * HighUsageClientVariable.CurrentSessionId on its own.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using CYLEZO.BussinesService;
using CYLEZO.DataAccess.Views;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// An ordinary class, but all its public members are static, so it is used without an instance.
    /// </summary>
    public class VerificationClient
    {
        /// <summary>
        /// Private, so the static methods below are the only way in; each instance lives for one
        /// using block.
        /// </summary>
        private class VerificationInstanceClient : HeaderClientBase<IVerificationService, string>, IVerificationService
        {
            #region Constructors
            /// <summary>
            /// Looks up the verification service address in AdressServices when each proxy is
            /// constructed.
            /// </summary>
            public VerificationInstanceClient() : base(new System.ServiceModel.NetTcpBinding("NormalBinding"),
                    new System.ServiceModel.EndpointAddress(HighUsageServerVariable.AdressServices["VerificationBussinesService"]))
            { }
            #endregion

            #region Public methods
            //# IVerificationService.Connect
            public byte[] Connect(string clientProductVersion)
            {
                // The version string goes to the server unchanged, and the byte array reply is
                // returned as received.
                return Channel.Connect(clientProductVersion);
            }

            //# IVerificationService.UserAuthentication
            public bool UserAuthentication(byte[] certificate, byte[] j16, byte[] ds, bool isLimitedMode)
            {
                // All four arguments are forwarded in order; the client does not inspect the byte
                // arrays.
                return Channel.UserAuthentication(certificate, j16, ds, isLimitedMode);
            }
            
            //# IVerificationService.CloseSession
            public bool CloseSession()
            {
                // This overload takes no session id: it reads the current one at call time and
                // sends it through the same remote CloseSession as the overload below.
                return Channel.CloseSession(HighUsageClientVariable.CurrentSessionId);
            }

            //# IVerificationService.CloseSession
            public bool CloseSession(string sessionId)
            {
                return Channel.CloseSession(sessionId);
            }

            //# IVerificationService.VerificationSessionId
            public bool VerificationSessionId(string sessionId)
            {
                return Channel.VerificationSessionId(sessionId);
            }

            //# IVerificationService.VerificationSessionIdForCrippledMode
            public bool VerificationSessionIdForCrippledMode(string sessionId)
            {
                return Channel.VerificationSessionIdForCrippledMode(sessionId);
            }
            
            //# IVerificationService.GetUserBySessionId
            public EmployeeView GetUserBySessionId(string sessionId)
            {
                return Channel.GetUserBySessionId(sessionId);
            }
            
            //# IVerificationService.GetUserIdBySessionId
            public int GetUserIdBySessionId(string sessionId)
            {
                // Returns the server's int as is; no value gets special handling here.
                return Channel.GetUserIdBySessionId(sessionId);
            }
            
            //# IVerificationService.UserHasActiveSession
            public bool UserHasActiveSession(int idUser)
            {
                return Channel.UserHasActiveSession(idUser);
            }

            //# IVerificationService.AbortSession
            public bool AbortSession(string clientSession)
            {
                return Channel.AbortSession(clientSession);
            }

            //# IVerificationService.CloseSessionWithClientApplication
            public bool CloseSessionWithClientApplication(int userId)
            {
                return Channel.CloseSessionWithClientApplication(userId);
            }

            //# IVerificationService.VerifyCertificate
            public void VerifyCertificate(byte[] certificate, bool checkChain, DateTime checkDate)
            {
                // checkChain and checkDate are forwarded with the certificate bytes; nothing is
                // checked locally.
                Channel.VerifyCertificate(certificate, checkChain, checkDate);
            }
            #endregion
        }
        
        #region Public methods
        //# IVerificationService.CloseSession
        public static bool CloseSession(string sessionId)
        {
            // Closes the named session, which need not be the current one.
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                return i.CloseSession(sessionId);
        }

        public static bool CloseSession()
        {
            // Closes whichever session HighUsageClientVariable.CurrentSessionId holds at the
            // moment of the call.
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                return i.CloseSession();
        }

        //# IVerificationService.AbortSession
        public static bool AbortSession(string sessionId)
        {
            // Forwards the session id to AbortSession; the only difference from CloseSession on
            // the client is which operation is called.
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                return i.AbortSession(sessionId);
        }

        //# IVerificationService.Connect
        public static byte[] Connect(string clientProductVersion)
        {
            // Each call builds a new connection, so Connect and a later UserAuthentication do not
            // share a proxy.
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                return i.Connect(clientProductVersion);
        }

        //# IVerificationService.UserAuthentication
        public static bool UserAuthentication(byte[] certificate, byte[] j16, byte[] ds, bool isLimitedMode)
        {
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                return i.UserAuthentication(certificate, j16, ds, isLimitedMode);
        }

        //# IVerificationService.VerificationSessionId
        public static bool VerificationSessionId(string sessionId)
        {
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                return i.VerificationSessionId(sessionId);
        }

        //# IVerificationService.VerificationSessionIdForCrippledMode
        public static bool VerificationSessionIdForCrippledMode(string sessionId)
        {
            // Calls the separate crippled-mode check rather than VerificationSessionId; the caller
            // chooses which one applies.
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                return i.VerificationSessionIdForCrippledMode(sessionId);
        }

        //# IVerificationService.GetUserIdBySessionId
        public static int GetUserIdBySessionId(string sessionId)
        {
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                return i.GetUserIdBySessionId(sessionId);
        }

        //# IVerificationService.GetUserBySessionId
        public static EmployeeView GetUserBySessionId(string sessionId)
        {
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                return i.GetUserBySessionId(sessionId);
        }
        
        //# IVerificationService.UserHasActiveSession
        public static bool UserHasActiveSession(int idUser)
        {
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                return i.UserHasActiveSession(idUser);
        }

        //# IVerificationService.CloseSessionWithClientApplication
        public static bool CloseSessionWithClientApplication(int userId)
        {
            // Takes a user id rather than a session id.
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                return i.CloseSessionWithClientApplication(userId);
        }

        //# IVerificationService.VerifyCertificate
        public static void VerifyCertificate(byte[] certificate, bool checkChain, DateTime checkDate)
        {
            using (VerificationInstanceClient i = new VerificationInstanceClient())
                i.VerifyCertificate(certificate, checkChain, checkDate);
        }
        #endregion
    }
}
