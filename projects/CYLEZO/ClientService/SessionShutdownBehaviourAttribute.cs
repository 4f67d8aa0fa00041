/*
 * A contract behavior that, once applied, hooks into WCF session shutdown so that a faulted
 * channel triggers a check of every client subscribed to the main database service. Each
 * subscriber's session is checked through VerificationClient and sent a CrippledMode callback. The
 * first failure unsubscribes that subscriber's session from the main service and aborts the
 * session if it is still valid.
 */
using System;
using System.Linq;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.BussinesService;
using CYLEZO.ClientService;

namespace CYLEZO.ClientService
{
    public class SessionShutdownBehaviourAttribute : Attribute, IInputSessionShutdown, IContractBehavior
    {

        /// <summary>
        /// The channel argument is not used: every MainDatabase subscriber is processed. The loop
        /// stops at the first exception, so subscribers after that one get no callback in this
        /// pass.
        /// </summary>
        void IInputSessionShutdown.ChannelFaulted(IDuplexContextChannel channel)
        {
            string sessionId = string.Empty;
            var clients = MainBussinesService.SubscribedClients.Where(cl => cl.Service == NameService.MainDatabase);
            try
            {
                foreach (var client in clients)
                {
                    sessionId = client.UserSessionId;
                    // The returned id is not used; if this call or the callback throws, the catch
                    // runs with sessionId holding this subscriber's session.
                    VerificationClient.GetUserIdBySessionId(client.UserSessionId);
                    var callbackChannel = client.CurrentContext.GetCallbackChannel<IContractCallback>();
                    callbackChannel.OnCallback(NameService.CrippledMode, ModeModification.Deleted, -1, -1);
                }
            }
            catch
            {
                
                // The cleanup uses only the session id of the subscriber that failed; other
                // subscribers are left subscribed.
                var client = new MainInstanceClient();
                client.UnSubsribeClientToServiceEvents(sessionId);
                client.Close();
                if (VerificationClient.VerificationSessionId(sessionId))
                    VerificationClient.AbortSession(sessionId);
            }
        }

        void IInputSessionShutdown.DoneReceiving(IDuplexContextChannel channel)
        {
        }

        #region IContractBehavior Members

        void IContractBehavior.ApplyDispatchBehavior(ContractDescription contractDescription,
                                                     ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            // Registering here is what makes WCF call ChannelFaulted and DoneReceiving for
            // sessions of the contract this attribute is applied to.
            dispatchRuntime.InputSessionShutdownHandlers.Add(this);
        }

        void IContractBehavior.AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint,
                                                    BindingParameterCollection bindingParameters)
        {
        }

        void IContractBehavior.ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint,
                                                   ClientRuntime clientRuntime)
        {
        }

        void IContractBehavior.Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }

        #endregion
    }
}
