/*
 * Static facade over the log service. Each method opens a new LogInstanceClient, makes exactly one
 * remote call through it, and disposes it when the using block ends. No proxy or connection is
 * kept between calls, so the methods can be called in any order. Each proxy reads the service
 * address when it is built. Arguments and results pass through unchanged.
 */
using System.Collections.Generic;
using System.ServiceModel;

using CYLEZO.BussinesService;
using CYLEZO.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.ClientService
{
    public static class LogClient
    {
        #region ILogService.GetLogMessageView
        public static LogMagazineView GetLogMessageView(int id, int idEmployee)
        {
            using (LogInstanceClient i = new LogInstanceClient())
                return i.GetLogMessageView(id, idEmployee);
        }
        #endregion

        #region ILogService.GetLogMessageList
        /// <summary>
        /// The proxy returns a List, so the sequence is fully received before the proxy is disposed
        /// and can still be enumerated afterwards.
        /// </summary>
        public static IEnumerable<LogMagazineView> GetLogMessageList()
        {
            using (LogInstanceClient i = new LogInstanceClient())
                return i.GetLogMessageList();
        }
        #endregion

        #region ILogService.AddLogMessage
        /// <summary>
        /// idTargetEmployees defaults to null and is forwarded as given; nothing here filters or
        /// copies it.
        /// </summary>
        public static void AddLogMessage(int idEmployee, string messageStr, string extendedMessage, TypeLogMessage typeMessage, List<int> idTargetEmployees = null)
        {
            using (LogInstanceClient i = new LogInstanceClient())
                i.AddLogMessage(idEmployee, messageStr, extendedMessage, typeMessage, idTargetEmployees);
        }
        #endregion

        #region ILogService.DeleteLogMessage
        public static void DeleteLogMessage(int id, int idEmployee)
        {
            using (LogInstanceClient i = new LogInstanceClient())
                i.DeleteLogMessage(id, idEmployee);
        }
        #endregion

        #region ILogService.DeleteAllLogMessages
        public static void DeleteAllLogMessages()
        {
            using (LogInstanceClient i = new LogInstanceClient())
                i.DeleteAllLogMessages();
        }
        #endregion

        #region ILogService.ExistLogMessages
        public static bool ExistLogMessages(int idEmployee, TypeLogMessage typeMessage)
        {
            using (LogInstanceClient i = new LogInstanceClient())
                return i.ExistLogMessages(idEmployee, typeMessage);
        }
        #endregion

        #region ILogService.LogMessagesCount
        public static int LogMessagesCount()
        {
            using (LogInstanceClient i = new LogInstanceClient())
                return i.LogMessagesCount();
        }
        #endregion
    }
}
