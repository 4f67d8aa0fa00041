namespace CYLEZO.BussinesService
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using DataAccess.Views;
    using GeneralUseLibrary;

    /// <summary>
    /// Интерфейс для работы с журналами.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface ILogService
    {
        /// <summary>
        /// Возвращает запись журнала по ID.
        /// </summary>
        /// <param name="id">ID записи журнала.</param>
        /// <param name="idEmployee">ID сотрудника.</param>
        /// <returns>Запись журнала.</returns>
        [OperationContract]
        LogMagazineView GetLogMessageView(int id, int idEmployee);

        /// <summary>
        /// Возвращает список записей журнала.
        /// </summary>
        /// <returns>Список записей журнала.</returns>
        [OperationContract]
        List<LogMagazineView> GetLogMessageList();

        /// <summary>
        /// Добавляет новую запись в журнал.
        /// </summary>
        /// <param name="idEmployee">ID сотрудника.</param>
        /// <param name="message">Текст сообщения.</param>
        /// <param name="extendedMessage">Расширенное сообщение.</param>
        /// <param name="typeMessage">Тип сообщения.</param>
        /// <param name="idTargetEmployees">Id сотрудников, которым отправится сообщение.</param>
        [OperationContract(IsOneWay = true)]
        void AddLogMessage(
            int idEmployee, string message, string extendedMessage, TypeLogMessage typeMessage, List<int> idTargetEmployees);

        /// <summary>
        /// Удаляет запись из журнала.
        /// </summary>
        /// <param name="id">ID записи журнала.</param>
        /// <param name="idEmployee">ID сотрудника.</param>
        [OperationContract(IsOneWay = true)]
        void DeleteLogMessage(int id, int idEmployee);

        /// <summary>
        /// Проверяет наличие как минимум одной записи журнала указанного типа.
        /// </summary>
        /// <param name="idEmployee">ID сотрудника.</param>
        /// <param name="typeMessage">Тип сообщения.</param>
        /// <returns>Результат проверки.</returns>
        [OperationContract]
        bool ExistLogMessages(int idEmployee, TypeLogMessage typeMessage);

        /// <summary>
        /// Возвращает количество записей журнала.
        /// </summary>
        /// <returns>Количество записей.</returns>
        [OperationContract]
        int LogMessagesCount();

        /// <summary>
        /// Удаляет все записи о событиях из журнала.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DeleteAllLogMessages();
    }
}
