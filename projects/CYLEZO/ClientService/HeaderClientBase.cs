using System;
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
    public class HeaderClientBase<T, H> : ClientBase<T>, IDisposable where T : class
    {
        private T replacement;

        public HeaderClientBase(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        protected new T Channel
        {
            get { return (T)new HeaderProxy(Opened(base.Channel, ChannelFactory, ref replacement)).GetTransparentProxy(); }
        }

        /// <summary>
        /// The channel, open. Mono's net.tcp client waits for the server's preamble ack with no
        /// timeout, and Mono's listener now and then loses a connection it has accepted, or resets it
        /// (README): when the channel does not open within the binding's OpenTimeout, a new one from
        /// the factory takes its place, once; the proxy closes that one and aborts the first.
        /// </summary>
        internal static T Opened(T channel, ChannelFactory<T> factory, ref T replacement)
        {
            if (replacement == null)
                try
                {
                    Open((ICommunicationObject)channel, factory.Endpoint.Binding.OpenTimeout);
                }
                catch (Exception)
                {
                    replacement = factory.CreateChannel();
                    Open((ICommunicationObject)replacement, factory.Endpoint.Binding.OpenTimeout);
                }
            return replacement ?? channel;
        }

        private static void Open(ICommunicationObject channel, TimeSpan timeout)
        {
            if (channel.State != CommunicationState.Created)
                return;
            var opening = channel.BeginOpen(null, null);
            if (!opening.AsyncWaitHandle.WaitOne(timeout))
                throw new TimeoutException("The channel did not open within " + timeout);
            channel.EndOpen(opening);
        }

        void IDisposable.Dispose()
        {
            if (replacement == null)
            {
                Close();
                return;
            }
            var channel = (ICommunicationObject)replacement;
            if (channel.State == CommunicationState.Opened)
                channel.Close();
            else
                channel.Abort();
            Abort();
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
