namespace CYLEZO.BussinesService
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using DataAccess.Views;
    using GeneralUseLibrary;

    /// <summary>
    /// Интерфейс главного сервиса.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IContractCallback))]
    public interface IMainServiceInstance
    {
        #region Операции Invoke

        /// <summary>
        /// Получить сопоставление имен обслуживающих программ и каналов выдачи измененной информации.
        /// </summary>
        /// <returns>Возвращает сопоставление имен обслуживающих программ и каналов выдачи измененной информации.</returns>
        [OperationContract]
        Dictionary<string, string> GetComponent();

        /// <summary>
        /// Получить уникальный идентификатор рабочай станции клиента. Нет прав.
        /// </summary>
        /// <returns>Возвращает уникальный идентификатор рабочей станции клиента.</returns>
        [OperationContract]
        string GenerateInstanceId();

        /// <summary>
        /// Подписать клиента на одну из служб сервера, входящих в состав главного сервиса.
        /// </summary>
        /// <param name="nameService">Тип трансляции.</param>        
        /// <param name="userSessionId">Id пользовательской сессии.</param>
        [OperationContract(IsOneWay = true)]
        void SubsribeClientToServiceEvent(NameService nameService, string userSessionId);

        /// <summary>
        /// Отписать клиента от одной из служб сервера, входящих в состав главного сервиса.
        /// </summary>
        /// <param name="nameService">Тип трансляции.</param>
        [OperationContract(IsOneWay = true)]
        void UnSubsribeClientToServiceEvent(NameService nameService);

        /// <summary>
        /// Отписать клиента от всех событий, для которых он был назначен.
        /// </summary>
        /// <param name="sessionId">Уникальный идентификатор рабочей станции.</param>
        [OperationContract(IsOneWay = true)]
        void UnSubsribeClientToServiceEvents(string sessionId);

        /// <summary>
        /// Сообщить клиентам об изменении данных.
        /// </summary>
        /// <param name="nameService">Тип трансляции.</param>
        /// <param name="modeModification">Режим модификации.</param>
        /// <param name="objectId">Идентификатор записи в БД.</param>
        /// <param name="userId">Id пользователя.</param>
        /// <param name="idTargetEmployees">Идентификаторы сотрудников, которым отправится информация.</param>
        [OperationContract(IsOneWay = true)]
        void DataIsChenge(
            NameService nameService, ModeModification modeModification, int objectId, int userId, List<int> idTargetEmployees);

        /// <summary>
        /// Получить каналы выдачи измененной информации от инстансов сервера к клиентам.
        /// </summary>
        /// <returns>Каналы выдачи.</returns>
        [OperationContract]
        Dictionary<string, string> GetTransportChannels();

        /// <summary>
        /// Получить параметры, необходимые для работы с криптопровайдером.
        /// </summary>
        /// <returns>Параметры криптопровайдера.</returns>
        [OperationContract]
        CryptoProviderParams GetCryptoProviderParams();

        /// <summary>
        /// Получить список доступных клиенту сервисов.
        /// </summary>
        /// <param name="sessionId">Id сессии клиента.</param>
        /// <returns>Список доступных сервисов.</returns>
        [OperationContract]
        List<NameService> GetSubscribedServices(string sessionId);
        #endregion
    }
}
