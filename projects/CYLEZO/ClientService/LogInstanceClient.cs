/*
 * Internal proxy for the log service, wrapped by the static LogClient. It implements ILogService
 * itself, so each method forwards its arguments to the base class's Channel and returns the reply.
 * Unlike MainInstanceClient, its calls open no operation context scope and set no session value
 * before sending.
 */
using System.Collections.Generic;
using System.ServiceModel;

using CYLEZO.BussinesService;
using CYLEZO.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Log service proxy over "NormalBinding": its operations carry no streams, and on Mono a one-way
    /// call over a streamed net.tcp channel fails at the caller after it has been delivered.
    /// </summary>
    internal class LogInstanceClient : HeaderClientBase<ILogService, string>, ILogService
    {
        #region Constructors
        /// <summary>
        /// The endpoint is read from the AdressServices table under the log service key each time a
        /// proxy is constructed. It uses the same named binding as the other proxies.
        /// </summary>
        public LogInstanceClient() : base(new NetTcpBinding("NormalBinding"),
            new EndpointAddress(HighUsageServerVariable.AdressServices["LogBussinesService"])) { }
        #endregion

        #region Public methods
        //# ILogService.GetLogMessageView
        public LogMagazineView GetLogMessageView(int id, int idEmployee)
        {
            return Channel.GetLogMessageView(id, idEmployee);
        }

        //# ILogService.GetLogMessageList
        public List<LogMagazineView> GetLogMessageList()
        {
            // Returns the concrete List from the channel; LogClient exposes it as IEnumerable.
            return Channel.GetLogMessageList();
        }

        //# ILogService.AddLogMessage
        public void AddLogMessage(int idEmployee, string messageStr, string extendedMessage, TypeLogMessage typeMessage, List<int> idTargetEmployees)
        {
            Channel.AddLogMessage(idEmployee, messageStr, extendedMessage, typeMessage, idTargetEmployees);
        }

        //# ILogService.DeleteLogMessage
        public void DeleteLogMessage(int id, int idEmployee)
        {
            Channel.DeleteLogMessage(id, idEmployee);
        }

        //# ILogService.DeleteAllLogMessages
        public void DeleteAllLogMessages()
        {
            Channel.DeleteAllLogMessages();
        }

        //# ILogService.ExistLogMessages
        public bool ExistLogMessages(int idEmployee, TypeLogMessage typeMessage)
        {
            return Channel.ExistLogMessages(idEmployee, typeMessage);
        }

        //# ILogService.LogMessagesCount
        public int LogMessagesCount()
        {
            return Channel.LogMessagesCount();
        }
        #endregion
    }
}
