using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Duplex proxy base whose callbacks go to an InstanceContext&lt;C&gt;.
    /// Close and Dispose abort the channel: on Mono a graceful close of a duplex channel waits for
    /// the close timeout, while the calls already made (one-way ones included) have been delivered.
    /// A channel that does not open gets a new one in its place, as in HeaderClientBase.
    /// </summary>
    public class DuplexClientBase<T, C> : System.ServiceModel.DuplexClientBase<T>, IDisposable where T : class
    {
        private T replacement;

        public DuplexClientBase(InstanceContext<C> callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance.Context, binding, remoteAddress)
        {
        }

        public new IDuplexContextChannel InnerDuplexChannel
        {
            get { return (IDuplexContextChannel)HeaderClientBase<T, C>.Opened(base.Channel, ChannelFactory, ref replacement); }
        }

        protected new T Channel
        {
            get { return replacement ?? base.Channel; }
        }

        public new CommunicationState State
        {
            get { return ((ICommunicationObject)(replacement ?? base.Channel)).State; }
        }

        public new void Close()
        {
            if (replacement != null)
                ((ICommunicationObject)replacement).Abort();
            Abort();
        }

        void IDisposable.Dispose()
        {
            Close();
        }
    }
}
