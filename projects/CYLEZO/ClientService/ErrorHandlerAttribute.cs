using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using CYLEZO.BussinesService;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Error handling of a service: an exception of a type that the operation declares in its
    /// [FaultContract] reaches the client as FaultException of that type, any other as FaultException
    /// with the exception's message (the client shows it); every error is written to
    /// the journal (LogClient, except for errors of the log service itself) and, with
    /// WriteErrorToWindowsLog, to the event log. Mono does not apply service behaviour attributes by
    /// itself, so the host adds the attribute instance to its Description.Behaviors.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ErrorHandlerAttribute : Attribute, IServiceBehavior, IErrorHandler
    {
        private readonly Dictionary<string, List<FaultDescription>> faults = new Dictionary<string, List<FaultDescription>>();
        private bool isLogService;

        public ErrorHandlerAttribute()
        {
            LogMessageType = TypeLogMessage.ErrorMessage;
        }

        public bool WriteErrorToWindowsLog { get; set; }

        public TypeLogMessage LogMessageType { get; set; }

        #region IServiceBehavior Members

        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            isLogService = typeof(ILogService).IsAssignableFrom(serviceDescription.ServiceType);
            foreach (var operation in serviceDescription.Endpoints.SelectMany(endpoint => endpoint.Contract.Operations))
                faults[operation.Messages[0].Action] = operation.Faults.ToList();
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        void IServiceBehavior.AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        void IServiceBehavior.Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        #endregion

        #region IErrorHandler Members

        void IErrorHandler.ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error is FaultException)
                return;
            // Without the operation's context the faults of all operations are looked at.
            var context = OperationContext.Current;
            var action = context == null || context.IncomingMessageHeaders == null ? null : context.IncomingMessageHeaders.Action;
            var declared = faults.Where(pair => action == null || pair.Key == action).SelectMany(pair => pair.Value)
                .FirstOrDefault(description => description.DetailType.IsInstanceOfType(error));
            // Any other error reaches the client as a fault with its message, which the client shows.
            if (declared == null)
            {
                fault = Message.CreateMessage(version, new FaultCode("Receiver"), error.Message, action);
                return;
            }
            // The detail carries the message only: inner exceptions are of types the client does not know.
            var detail = Activator.CreateInstance(declared.DetailType, error.Message);
            var exception = (FaultException)Activator.CreateInstance(typeof(FaultException<>).MakeGenericType(declared.DetailType),
                detail, new FaultReason(error.Message));
            fault = Message.CreateMessage(version, exception.CreateMessageFault(), declared.Action);
        }

        bool IErrorHandler.HandleError(Exception error)
        {
            // Mono hands this method the TargetInvocationException around the service's exception.
            if (error is System.Reflection.TargetInvocationException && error.InnerException != null)
                error = error.InnerException;
            try
            {
                if (WriteErrorToWindowsLog)
                    CYLEZOEventLog.WriteErrorMessage(error.ToString());
                if (!isLogService)
                    LogClient.AddLogMessage(0, error.Message, error.ToString(), LogMessageType);
            }
            catch (Exception)
            {
            }
            return true;
        }

        #endregion
    }
}
