/*
 * Duplex proxy to the main service: the server can call back into the IContractCallback object
 * held by its instance context while the channel is open. Every operation takes the same three
 * steps: open an OperationContextScope on the duplex channel, store the client's current session
 * id in GenericContext<string>.Current, then call the channel. The class is used directly rather
 * than through a static wrapper. The caller therefore keeps the proxy alive for as long as it
 * needs callbacks and disposes it itself.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Configuration;

using CYLEZO.BussinesService;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Implements IMainServiceInstance itself, so it can stand wherever that interface is expected.
    /// </summary>
    public class MainInstanceClient : DuplexClientBase<IMainServiceInstance, IContractCallback>, IMainServiceInstance
    {
        #region Constructors
        /// <summary>
        /// Takes its address from the "CYLEZO.ServerHost" connection string with
        /// "/MainBussinesService" appended. This differs from the parameterless constructor, which
        /// uses the AdressServices table.
        /// </summary>
        public MainInstanceClient(InstanceContext<IContractCallback> callbackInstanceContext)
            : base(callbackInstanceContext, new NetTcpBinding("NormalBinding"),
            new EndpointAddress(ConfigurationManager.ConnectionStrings["CYLEZO.ServerHost"].ConnectionString + "/MainBussinesService")) { }

        /// <summary>
        /// Creates its own CallbackClient, so notifications go to a fresh callback object and are
        /// not shared with other proxies.
        /// </summary>
        public MainInstanceClient()
            : base(new InstanceContext<IContractCallback>(new CallbackClient()), new NetTcpBinding("NormalBinding"),
            new EndpointAddress(HighUsageServerVariable.AdressServices["MainBussinesService"])) { }
        #endregion

        #region Public methods
        //# IMainServiceInstance.GetComponent
        public Dictionary<string, string> GetComponent()
        {
            // The scope makes a fresh OperationContext current for InnerDuplexChannel until it is
            // disposed. Anything attached inside it travels with this call only, and the previous
            // context is restored afterwards.
            using (new OperationContextScope(InnerDuplexChannel))
            {
                // Set after the scope opens so the session id belongs to this call's context. It
                // is read from HighUsageClientVariable.CurrentSessionId on every call, so a
                // session obtained after the proxy was built is still used.
                GenericContext<string>.Current = new GenericContext<string>(HighUsageClientVariable.CurrentSessionId);
                return Channel.GetComponent();
            }
        }

        //# IMainServiceInstance.GetTransportChannels
        public Dictionary<string, string> GetTransportChannels()
        {
            using (new OperationContextScope(InnerDuplexChannel))
            {
                GenericContext<string>.Current = new GenericContext<string>(HighUsageClientVariable.CurrentSessionId);
                return Channel.GetTransportChannels();
            }
        }

        //# IMainServiceInstance.GetCryptoProviderParams
        public CryptoProviderParams GetCryptoProviderParams()
        {
            using (new OperationContextScope(InnerDuplexChannel))
            {
                GenericContext<string>.Current = new GenericContext<string>(HighUsageClientVariable.CurrentSessionId);
                return Channel.GetCryptoProviderParams();
            }
        }

        //# IMainServiceInstance.GetSubscribedServices
        public List<NameService> GetSubscribedServices(string sessionId)
        {
            using (new OperationContextScope(InnerDuplexChannel))
            {
                GenericContext<string>.Current = new GenericContext<string>(HighUsageClientVariable.CurrentSessionId);
                // The sessionId argument is sent separately from the session id placed in the
                // context, so the two may name different sessions.
                return Channel.GetSubscribedServices(sessionId);
            }
        }

        //# IMainServiceInstance.GenerateInstanceId
        public string GenerateInstanceId()
        {
            using (new OperationContextScope(InnerDuplexChannel))
            {
                GenericContext<string>.Current = new GenericContext<string>(HighUsageClientVariable.CurrentSessionId);
                // Returns the server's string unchanged; nothing is cached, so each call asks the
                // server again.
                return Channel.GenerateInstanceId();
            }
        }

        //# IMainServiceInstance.SubsribeClientToServiceEvent
        public void SubsribeClientToServiceEvent(NameService nameService, string userSessionId)
        {
            using (new OperationContextScope(InnerDuplexChannel))
            {
                GenericContext<string>.Current = new GenericContext<string>(HighUsageClientVariable.CurrentSessionId);
                // userSessionId is forwarded as an argument alongside the context session id.
                Channel.SubsribeClientToServiceEvent(nameService, userSessionId);
            }
        }

        //# IMainServiceInstance.UnSubsribeClientToServiceEvent
        public void UnSubsribeClientToServiceEvent(NameService nameService)
        {
            using (new OperationContextScope(InnerDuplexChannel))
            {
                GenericContext<string>.Current = new GenericContext<string>(HighUsageClientVariable.CurrentSessionId);
                Channel.UnSubsribeClientToServiceEvent(nameService);
            }
        }

        //# IMainServiceInstance.UnSubsribeClientToServiceEvents
        public void UnSubsribeClientToServiceEvents(string sessionId)
        {
            using (new OperationContextScope(InnerDuplexChannel))
            {
                GenericContext<string>.Current = new GenericContext<string>(HighUsageClientVariable.CurrentSessionId);
                // As with GetSubscribedServices, the argument and the context session id are
                // independent values.
                Channel.UnSubsribeClientToServiceEvents(sessionId);
            }
        }

        //# IMainServiceInstance.DataIsChenge
        public void DataIsChenge(NameService nameService, ModeModification modeModification, int id, int userId, List<int> idTargetEmployees)
        {
            using (new OperationContextScope(InnerDuplexChannel))
            {
                GenericContext<string>.Current = new GenericContext<string>(HighUsageClientVariable.CurrentSessionId);
                // All five arguments, including a null idTargetEmployees list, are forwarded as
                // given.
                Channel.DataIsChenge(nameService, modeModification, id, userId, idTargetEmployees);
            }
        }
        #endregion
    }
}
