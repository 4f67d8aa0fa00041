using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using CYLEZO.BussinesService;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Proxy base that puts the GenericContext&lt;H&gt; header on every request: the current session id
    /// (HighUsageClientVariable.CurrentSessionId), unless the message already carries the header
    /// (set through GenericContext&lt;H&gt;.Current in an OperationContextScope).
    /// </summary>
    public class HeaderClientBase<T, H> : ClientBase<T> where T : class
    {
        public HeaderClientBase(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new HeaderInspector());
        }

        private class HeaderInspector : IEndpointBehavior, IClientMessageInspector
        {
            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                if (request.Headers.FindHeader(GenericContext<H>.HeaderName, GenericContext<H>.HeaderNamespace) < 0)
                    request.Headers.Add(GenericContext<H>.CreateHeader((H)(object)HighUsageClientVariable.CurrentSessionId));
                return null;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                clientRuntime.MessageInspectors.Add(this);
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }
    }
}
