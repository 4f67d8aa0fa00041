using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// A value carried as a SOAP header (the session id). On the server Current reads the header of
    /// the incoming message; inside an OperationContextScope on the client, setting Current puts the
    /// header on the outgoing message. Both sides use the same header name and namespace.
    /// </summary>
    public class GenericContext<T>
    {
        internal const string HeaderName = "GenericContext";
        internal const string HeaderNamespace = "CYLEZO.ClientService";

        public T Value;

        public GenericContext(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Null outside an operation or when the incoming message has no such header.
        /// </summary>
        public static GenericContext<T> Current
        {
            get
            {
                var context = OperationContext.Current;
                if (context == null || context.IncomingMessageHeaders == null)
                    return null;
                int index = context.IncomingMessageHeaders.FindHeader(HeaderName, HeaderNamespace);
                return index < 0 ? null : new GenericContext<T>(context.IncomingMessageHeaders.GetHeader<T>(index));
            }
            set
            {
                var headers = OperationContext.Current.OutgoingMessageHeaders;
                headers.RemoveAll(HeaderName, HeaderNamespace);
                if (value != null)
                    headers.Add(CreateHeader(value.Value));
            }
        }

        internal static MessageHeader CreateHeader(T value)
        {
            return new MessageHeader<T>(value).GetUntypedHeader(HeaderName, HeaderNamespace);
        }
    }
}
