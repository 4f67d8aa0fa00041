/*
 * Exposes the log journal operations of the service contract by passing each call to
 * LogMagazineDataAccess and returning its result unchanged. Adding or deleting a single message
 * also notifies subscribers. After the data layer call, a MainInstanceClient is created,
 * DataIsChenge is sent with NameService.LogMagazines, and the client is closed, so the
 * notification always follows the write. Reads, the count, the existence check and clearing the
 * whole journal send no notification.
 */
using System.Collections.Generic;
using System.ServiceModel;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using System;

namespace CYLEZO.BussinesService
{
    [ErrorHandler(WriteErrorToWindowsLog = true)]
    [ServiceBehavior(MaxItemsInObjectGraph = int.MaxValue)]
    public class LogBussinesService : BussinesService, ILogService
    {
        #region ILogService Members

        /// <summary>
        /// Повертає повідомлення по його ID
        /// </summary>
        LogMagazineView ILogService.GetLogMessageView(int id, int idEmployee)
        {
            return LogMagazineDataAccess.GetLogMessageView(id,idEmployee);
        }

        /// <summary>
        /// Повертає список повідомлень
        /// </summary>
        List<LogMagazineView> ILogService.GetLogMessageList()
        {
            return LogMagazineDataAccess.GetLogMessageList();
        }

        /// <summary>
        /// Додавання повідомлень до журналу
        /// </summary>
        void ILogService.AddLogMessage(int idEmployee, string message, string extendedMessage, TypeLogMessage typeMessage, List<int> idTargetEmployees = null)
        {
            // Input is rejected only when both texts are null or empty. Either one alone is enough
            // to write a message.
            if (string.IsNullOrEmpty(message) && string.IsNullOrEmpty(extendedMessage))
                throw new ArgumentNullException("message");
            // The returned id sets the notification mode: a positive id is sent as Insert, and
            // zero or less is sent as Error with that same id, so subscribers also hear of failed
            // writes.
            var id = LogMagazineDataAccess.AddLogMessage(idEmployee, message, extendedMessage, typeMessage);
            var mainService = new MainInstanceClient();
            // A null idTargetEmployees is passed on as is, and DataIsChenge then defaults the
            // recipients to the writing employee.
            mainService.DataIsChenge(NameService.LogMagazines, id > 0 ? ModeModification.Insert : ModeModification.Error,
                                     id, idEmployee, idTargetEmployees);
            mainService.Close();
        }

        /// <summary>
        /// Видаляє повідомлення
        /// </summary>
        /// <param name="id">Ідентифікатор видаляємого повідомлення</param>
        void ILogService.DeleteLogMessage(int id, int idEmployee)
        {
            // Subscribers receive the id returned by the data layer, not the requested id. A
            // result of zero or less ends the call without any notification.
            var idReturnedValue = LogMagazineDataAccess.DeleteLogMessage(id,idEmployee);
            if (idReturnedValue <= 0)
                return;
            var mainService = new MainInstanceClient();
            // The null target list means DataIsChenge narrows the notification to sessions of the
            // deleting employee.
            mainService.DataIsChenge(NameService.LogMagazines, ModeModification.Delete, idReturnedValue, idEmployee, null);
            mainService.Close();
        }

        /// <summary>
        /// Перевіряє чи існує повідомлення
        /// </summary>
        bool ILogService.ExistLogMessages(int idEmployee, TypeLogMessage typeMessage)
        {
            return LogMagazineDataAccess.ExistLogMessages(idEmployee,typeMessage);
        }

        /// <summary>
        /// Повертає кількість повідомлень у листку повідомлень
        /// </summary>
        /// <returns>Кількість повідомлень у листку повідомлень</returns>
        int ILogService.LogMessagesCount()
        {
            return LogMagazineDataAccess.LogMessagesCount();
        }

        void ILogService.DeleteAllLogMessages()
        {
            // Unlike the single delete, no DataIsChenge notification follows clearing the journal.
            LogMagazineDataAccess.DeleteAllLogMessages();
        }
        #endregion

     
    }
}
