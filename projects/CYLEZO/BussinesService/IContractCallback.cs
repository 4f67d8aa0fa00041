namespace CYLEZO.BussinesService
{
    using System.ServiceModel;
    using DataAccess.Views;
    using GeneralUseLibrary;

    /// <summary>
    /// Интерфейс для реализации класса события сервиса.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IContractCallback
    {
        #region Методы Нотификации

        /// <summary>
        /// Передать уведомления об модификации данных. Включительно названия модификации в котором присходит.
        /// </summary>
        /// <param name="nameService">Тип модификации.</param>
        /// <param name="modeModification">Режим модификации.</param>
        /// <param name="id">Id объекта генерирующего модификацию.</param>
        /// <param name="idOwnerEvent">Id пользователя вызвавшего модификацию опорного объекта.</param>
        [OperationContract(IsOneWay = true)]
        void OnCallback(NameService nameService, ModeModification modeModification, int id, int idOwnerEvent);

        /// <summary>
        /// Подписать документ, результат передается асинхронно.
        /// </summary>
        /// <param name="documentId">Id документа.</param>
        /// <param name="ownerSigner">ownerSigner (Первый пользователь).</param>
        /// <param name="showNkiDialog">Показывать Nki диалог.</param>
        /// <returns>True, если процесс запущен, False, в противонном случае.</returns>
        [OperationContract]
        bool SignDocument(int documentId, OwnerSignerView ownerSigner, bool showNkiDialog);

        #endregion
    }
}
