namespace CYLEZO.BussinesService
{
    using System;
    using System.ComponentModel;
    using System.ServiceModel;

    using DataAccess.Views;

    /// <summary>
    /// Интерфейс сервиса верификации.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IVerificationService
    {
        /// <summary>
        /// Проверить совместимость пользователя.
        /// </summary>
        /// <param name="certificate">Сертификат.</param>
        /// <param name="j16">Данные аутентификации.</param>
        /// <param name="ds">Данные аутентификации.</param>
        /// <param name="isLimitedMode">Наличие ограниченного режима функционирования.</param>
        /// <returns>True — если Пользователь ассоциирован, false — в противном случае.</returns>
        [OperationContract(IsTerminating = true)]
        bool UserAuthentication(byte[] certificate, byte[] j16, byte[] ds, bool isLimitedMode);

        /// <summary>
        /// Проверить, является ли sessionID корректным.
        /// </summary>
        /// <param name="sessionId">Id сеанса.</param>
        /// <returns>True - если сеанс является корректным, False - в противном случае.</returns>
        [OperationContract(IsTerminating = true)]
        bool VerificationSessionId(string sessionId);

        /// <summary>
        /// Проверить корректность сессии с учетом ЗР.
        /// </summary>
        /// <param name="sessionId">Id сессии.</param>
        /// <returns>True — если сессия корректна, False — в противном случае.</returns>
        [OperationContract(IsTerminating = true)]
        bool VerificationSessionIdForCrippledMode(string sessionId);

        /// <summary>
        /// Получить id пользователя инициировавшего текущую сессию.
        /// </summary>
        /// <param name="sessionId">Id сессии.</param>
        /// <returns>Id пользователя.</returns>
        [OperationContract(IsTerminating = true)]
        int GetUserIdBySessionId(string sessionId);

        /// <summary>
        /// Получить сотрудника инициировавшего текущую сессию.
        /// </summary>
        /// <param name="sessionId">Id сессии.</param>
        /// <returns>Расширение представления сотрудника.</returns>
        [OperationContract(IsTerminating = true)]
        EmployeeView GetUserBySessionId(string sessionId);

        /// <summary>
        /// Закрытие сессии.
        /// </summary>
        /// <param name="sessionId">Id сеанса.</param>
        /// <returns>True если сессия закрыта False если при закрытии сессии возникли неполадки.</returns>
        [OperationContract(IsTerminating = true)]
        bool CloseSession(string sessionId);

        /// <summary>
        /// Прервать сессию.
        /// </summary>
        /// <param name="sessionId">Id сеанса.</param>
        /// <returns>True:"Сессия закрыта",False:"Ошибка при закрытии сессии".</returns>
        [OperationContract(IsTerminating = true)]
        bool AbortSession(string sessionId);

        /// <summary>
        /// Подключиться к серверу.
        /// </summary>
        /// <param name="clientProductVersion">Версия клиентского приложения.</param>
        /// <returns>Сертификат и ключ-значение.</returns>
        [OperationContract(IsTerminating = true)]
        [FaultContract(typeof(WarningException))]
        byte[] Connect(string clientProductVersion);

        /// <summary>
        /// Проверить, есть ли пользователь, работающий в клиентском приложении.
        /// </summary>
        /// <param name="idUser">Id пользователя.</param>
        /// <returns>True, если клиентское приложение запущено, false - в противном случае.</returns>
        [OperationContract(IsTerminating = true)]
        bool UserHasActiveSession(int idUser);

        /// <summary>
        /// Закрыть сессии открытые через клиентское приложение.
        /// </summary>
        /// <param name="userId">Id пользователя.</param>
        /// <returns>True, если сессия закрыта, false, если возникли проблемы.</returns>
        [OperationContract(IsTerminating = true)]
        bool CloseSessionWithClientApplication(int userId);

        /// <summary>
        /// Выполнить проверку сертификата.
        /// </summary>
        /// <param name="certificate">Сертификат.</param>
        /// <param name="checkChain">Проверить цепочку.</param>
        /// <param name="checkDate">Дата проверки.</param>
        [OperationContract(IsTerminating = true)]
        [FaultContract(typeof(WarningException))]
        void VerifyCertificate(byte[] certificate, bool checkChain, DateTime checkDate);
    }
}
