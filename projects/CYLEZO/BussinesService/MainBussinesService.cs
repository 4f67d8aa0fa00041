/*
 * Keeps a process-wide registry of client sessions subscribed to change events per service, and
 * pushes each reported change back to them through WCF duplex callbacks. Subscribing stores the
 * caller's OperationContext with its service and session id. DataIsChenge later picks the matching
 * entries, narrows log journal events to target employees and invokes OnCallback on each stored
 * channel. Every access to the shared static list goes through SyncObject, using Monitor.Enter
 * with a lockTaken flag so the finally block releases only a lock that was actually acquired. The
 * constructor and the getters hand out configuration from HighUsageServerVariable.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CYLEZO.ClientService;
using CYLEZO.GeneralUseLibrary;
using System;

namespace CYLEZO.BussinesService
{
    [SessionShutdownBehaviour]
    [ErrorHandler(WriteErrorToWindowsLog = true, LogMessageType = TypeLogMessage.Critical)]
    public class MainBussinesService : IMainServiceInstance
    {
        #region Fields

        /// <summary>
        /// Static, so all service instances share one registry. Add never checks for an existing
        /// entry, so repeated subscribes of a session to the same service produce duplicate
        /// entries.
        /// </summary>
        private static readonly List<SubscribeClient> SubscribeClients = new List<SubscribeClient>();
        private static readonly object SyncObject = new object();
        /// <summary>
        /// Set by the first constructed instance, so later instances skip reloading
        /// bussinesComponents.
        /// </summary>
        private static bool isStart;
        private static Dictionary<string, string> bussinesComponents;

        #endregion

        internal static List<SubscribeClient> SubscribedClients
        {
            get { return SubscribeClients; }
        }



        public MainBussinesService()
        {
            if (isStart)
                return;
            bussinesComponents = HighUsageServerVariable.AdressServices;
            isStart = true;
        }
        #region IMainServiceInstance Members

        public Dictionary<string, string> GetComponent()
        {
            return bussinesComponents;
        }

        public Dictionary<string, string> GetTransportChannels()
        {
            return HighUsageServerVariable.TransportChannels;
        }
        public CryptoProviderParams GetCryptoProviderParams()
        {
            return HighUsageServerVariable.ProviderParams;
        }

        List<NameService> IMainServiceInstance.GetSubscribedServices(string sessionId)
        {
            // Builds a new list under the lock, so the caller gets a snapshot that later
            // subscriptions do not change.
            lock (SyncObject)
                return new List<NameService>(
                    SubscribeClients.Where(client => client.UserSessionId == sessionId).Select(client => client.Service));
        }

        public string GenerateInstanceId()
        {
            return SessionId.GenerateSessionId();
        }

        void IMainServiceInstance.SubsribeClientToServiceEvent(NameService nameService, string userSessionId)
        {
            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(SyncObject, ref lockTaken);
                // OperationContext.Current is captured here because DataIsChenge runs in some
                // other caller's context and needs this client's own callback channel.
                SubscribeClients.Add(new SubscribeClient(nameService, OperationContext.Current, userSessionId));
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(SyncObject);
            }
        }

        void IMainServiceInstance.UnSubsribeClientToServiceEvent(NameService nameService)
        {
            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(SyncObject, ref lockTaken);
                // The session id comes from GenericContext<string>.Current.Value rather than from
                // a parameter. Only this service's entries for the session are removed; its other
                // subscriptions stay.
                var sessiondId = GenericContext<string>.Current.Value;
                SubscribeClients.RemoveAll(client => client.Service == nameService && client.UserSessionId == sessiondId);
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(SyncObject);
            }
        }


        void IMainServiceInstance.UnSubsribeClientToServiceEvents(string sessionId)
        {
            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(SyncObject, ref lockTaken);
                SubscribeClients.RemoveAll(client => client.UserSessionId == sessionId);
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(SyncObject);
            }
        }

        void IMainServiceInstance.DataIsChenge(NameService nameService, ModeModification modeModification, int objectId,
                                               int userId, List<int> idTargetEmployees)
        {
            // With no explicit targets, the change is aimed at the acting user alone. For example,
            // userId 7 gives the targets {7}.
            if (idTargetEmployees == null)
                idTargetEmployees = new List<int> { userId };
            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(SyncObject, ref lockTaken);
                // ToList copies the matches, so entries removed from SubscribeClients inside the
                // loop below do not disturb the iteration.
                var lists =
                    SubscribeClients.Where(client => client.Service == nameService).ToList();
                // Only log journal events are filtered by recipient. If userId is 0, every
                // LogMagazines subscriber is notified; otherwise a subscriber is kept only when
                // the user id resolved from its session is in idTargetEmployees. For example,
                // userId 7 with null targets notifies only sessions of user 7. Other services
                // notify all their subscribers and ignore the targets.
                if (nameService == NameService.LogMagazines)
                    lists =
                        lists.Where(
                            client => client.Service == nameService && (userId == 0 || idTargetEmployees.Contains(VerificationClient.GetUserIdBySessionId(client.UserSessionId))))
                             .ToList();
                foreach (var client in lists)
                {
                    try
                    {
                        // An entry stored without a context falls back to the callback channel of
                        // the current call.
                        var callback = client.CurrentContext == null
                                     ? OperationContext.Current.GetCallbackChannel<IContractCallback>()
                                     : client.CurrentContext.GetCallbackChannel<IContractCallback>();
                        callback.OnCallback(nameService, modeModification, objectId, userId);
                    }
                    catch (Exception)
                    {
                        // A failing callback removes all of that session's entries for this
                        // service, so the broken client is not called again on later changes.
                        SubscribeClients.RemoveAll(cl => cl.Service == nameService && cl.UserSessionId == client.UserSessionId); 
                       
                    }

                }
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(SyncObject);
            }
        }

        #endregion
    }

    /// <summary>
    /// Registry entry that pairs a service with the subscriber's session id and with the
    /// OperationContext whose callback channel receives notifications. The setters are private, so
    /// the values are fixed after construction.
    /// </summary>
    class SubscribeClient
    {
        private NameService service;
        private OperationContext currentContext;
        private string userSessionId;

        public SubscribeClient(NameService service, OperationContext currentcontext, string userSessionId)
        {
            Service = service;
            CurrentContext = currentcontext;
            UserSessionId = userSessionId;
        }

        public NameService Service
        {
            get { return service; }
            private set { service = value; }
        }

        public OperationContext CurrentContext
        {
            get { return currentContext; }
            private set { currentContext = value; }
        }

        public string UserSessionId
        {
            get { return userSessionId; }
            private set { userSessionId = value; }
        }
    }
}
