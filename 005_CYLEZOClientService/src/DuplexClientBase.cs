using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Duplex proxy base whose callbacks go to an InstanceContext&lt;C&gt;.
    /// Close and Dispose abort the channel: on Mono a graceful close of a duplex channel waits for
    /// the close timeout, while the calls already made (one-way ones included) have been delivered.
    /// </summary>
    public class DuplexClientBase<T, C> : System.ServiceModel.DuplexClientBase<T>, IDisposable where T : class
    {
        public DuplexClientBase(InstanceContext<C> callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance.Context, binding, remoteAddress)
        {
        }

        public new void Close()
        {
            Abort();
        }

        void IDisposable.Dispose()
        {
            Close();
        }
    }
}
