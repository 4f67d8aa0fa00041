/*
 * Base class for the services: it records the caller's session id and resolves the current user
 * from it. It then sends data-change notices and log entries either to that user or, when the user
 * cannot be resolved (-1), to every key of CurrentOrgEmployees. It also checks that a session is
 * allowed to reach server data. The constructor stores the context session id so that the user
 * lookups still work when no per-call context is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CYLEZO.GeneralUseLibrary;

using CYLEZO.ClientService;

namespace CYLEZO.BussinesService
{
    public class BussinesService
    {
        /// <summary>
        /// Организации из системы использующие клиента
        /// </summary>
        public static  Dictionary<int, int> CurrentOrgEmployees { get; protected set; }
        public BussinesService()
        {
          // The context session id is copied into HighUsageClientVariable.CurrentSessionId, the
          // fallback that GetCurrentUserId and GetCurrentUser read when GenericContext is null.
          if( GenericContext<string>.Current!=null)
            HighUsageClientVariable.CurrentSessionId = GenericContext<string>.Current.Value;
        }

        protected void OperationIsExecuted(NameService nameService, ModeModification modificationMode, string operationResultMessage, int objectId)
        {
            // The resolved id is passed on to WriteLogMessage, so the user is looked up only once;
            // a -1 there is kept, because only 0 triggers a new lookup.
            var userId = GetCurrentUserId();
            // Recipients: a known user gets a one-item list, while -1 sends the notice to every
            // organisation key in CurrentOrgEmployees.
            using (var client = new MainInstanceClient())
                client.DataIsChenge(nameService, modificationMode,objectId, userId,userId==-1? CurrentOrgEmployees.Select(pair => pair.Key).ToList() : new List<int>{ userId });

            //Если есть сообщение то сделать запись в лог
            if(!string.IsNullOrEmpty(operationResultMessage))
                WriteLogMessage(operationResultMessage, TypeLogMessage.OperationMessage, userId);
        }
        protected void WriteErrorLogMessage(Exception ex, TypeLogMessage logMessageType= TypeLogMessage.ErrorMessage)
        {
            var userId = GetCurrentUserId();
            // This is the only method that accepts a null CurrentOrgEmployees, and in that case it
            // sends the list {-1}. Otherwise the recipients follow the same rule as the other
            // methods.
            ClientService.LogClient.AddLogMessage(userId, ex.Message, ex.ToString(),logMessageType, CurrentOrgEmployees==null ? new List<int>{-1} : userId == -1 ? CurrentOrgEmployees.Select(pair => pair.Key).ToList() : new List<int> { userId });
        }
        protected void WriteLogMessage(string message, TypeLogMessage logMessageType = TypeLogMessage.OperationMessage,int userId = 0)
        {
            // The value 0 means "not given" and causes a lookup; any other value, including -1, is
            // used as it is.
            if (userId == 0)
                userId = GetCurrentUserId();
          
            ClientService.LogClient.AddLogMessage(userId, message, null, logMessageType, userId == -1 ? CurrentOrgEmployees.Select(pair => pair.Key).ToList() : new List<int> { userId });
        }
        protected void VerificationSessionId()
        {
            // Only the per-call context is read here, without the stored fallback that
            // GetCurrentUserId uses.
            var sessionId = GenericContext<string>.Current.Value;
            var verificationResult = VerificationClient.VerificationSessionId(sessionId);
            // A false result stops the call with an exception, so code after this check runs only
            // for a verified session.
            if (!verificationResult)
                throw new Exception("Немає доступу до серверних даних в рамках даної сесії");
        }
        protected void VerificationSessionIdForCrippledMode()
        {
            var sessionId = GenericContext<string>.Current.Value;
            // Same as VerificationSessionId, but asks VerificationClient for the crippled-mode
            // check.
            var verificationResult = VerificationClient.VerificationSessionIdForCrippledMode(sessionId);
            if (!verificationResult)
                throw new Exception("Немає доступу до серверних даних в рамках даної сесії");
        }
        protected int GetCurrentUserId()
        {
            int result = -1;
            try
            {
                // The per-call context wins; the value stored by the constructor is used only when
                // there is no context.
                var sessionId = GenericContext<string>.Current == null ? HighUsageClientVariable.CurrentSessionId : GenericContext<string>.Current.Value;
                result = VerificationClient.GetUserIdBySessionId(sessionId);
            }
            catch (Exception) { }
            return result;
        }

        protected DataAccess.Views.EmployeeView GetCurrentUser()
        {
            DataAccess.Views.EmployeeView result = null;
            try
            {
                var sessionId = GenericContext<string>.Current == null ? HighUsageClientVariable.CurrentSessionId : GenericContext<string>.Current.Value;
                result = VerificationClient.GetUserBySessionId(sessionId);
            }
            catch (Exception) { }

            return result;
        }
    }
}
