using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.ServiceModel.Channels;

using CYLEZO.BussinesService;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Proxy base that puts the GenericContext&lt;H&gt; header, the current session id
    /// (HighUsageClientVariable.CurrentSessionId), on every request: each call through Channel runs in
    /// an OperationContextScope that carries it. (A message inspector would not do: Mono's client
    /// runs inspectors for request-reply operations only, not for one-way ones.)
    /// </summary>
    public class HeaderClientBase<T, H> : ClientBase<T> where T : class
    {
        public HeaderClientBase(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        protected new T Channel
        {
            get { return (T)new HeaderProxy(base.Channel).GetTransparentProxy(); }
        }

        private class HeaderProxy : RealProxy
        {
            private readonly T channel;

            public HeaderProxy(T channel) : base(typeof(T))
            {
                this.channel = channel;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                using (new OperationContextScope((IContextChannel)channel))
                {
                    GenericContext<H>.Current = new GenericContext<H>((H)(object)HighUsageClientVariable.CurrentSessionId);
                    try
                    {
                        var args = call.Args;
                        var result = call.MethodBase.Invoke(channel, args);
                        return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
                    }
                    catch (TargetInvocationException e)
                    {
                        return new ReturnMessage(e.InnerException, call);
                    }
                }
            }
        }
    }
}
