namespace CYLEZO.BussinesService
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using DataAccess.Views;
    using GeneralUseLibrary;

    /// <summary>
    /// Интерфейс сервиса обработки описи документа.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IDocumentCard
    {
        #region Методы DocumentCardView

        #region Получение DocumentCardView

        /// <summary>
        /// Получить список описей документов.
        /// </summary>
        /// <param name="userId">Id пользователя, если = 0, то все.</param>
        /// <returns>Список описей документов.</returns>
        [OperationContract(IsTerminating = true)]
        List<DocumentCardView> GetDocumentCardViewList(int userId);

        /// <summary>
        /// Получить список описей документов с определенным id.
        /// </summary>
        /// <param name="idDocumentCard">Id описи документа, если 0 - то все.</param>
        /// <returns>Список описей документов.</returns>
        [OperationContract]
        List<DocumentCardView> GetCurrentUserDocumentCardViewList(int idDocumentCard);

        /// <summary>
        /// Получить документы, предназначенны на отправку.
        /// </summary>
        /// <param name="userId">Id пользователя, если = 0, то все.</param>
        /// <returns>Список описей документов.</returns>
        [OperationContract(IsTerminating = true)]
        List<DocumentCardView> GetDocumentCardViewToSendList(int userId);

        /// <summary>
        /// Получить подписанные документы.
        /// </summary>
        /// <param name="userId">Id пользователя, если = 0, то все.</param>
        /// <returns>Список описей документов.</returns>
        [OperationContract(IsTerminating = true)]
        List<DocumentCardView> GetSignedDocumentCardViewList(int userId);

        /// <summary>
        /// Получить доставленные документы.
        /// </summary>
        /// <param name="userId">Id пользователя, если = 0, то все.</param>
        /// <returns>Список описей документов.</returns>
        [OperationContract(IsTerminating = true)]
        List<DocumentCardView> GetDeliveredDocumentCardViewList(int userId);

        /// <summary>
        /// Получить определенную опись документа.
        /// </summary>
        /// <param name="idDocumentCard">Id описи документа.</param>
        /// <returns>Расширение представления описи документа.</returns>
        [OperationContract(IsTerminating = true)]
        DocumentCardView GetDocumentCardView(int idDocumentCard);

        /// <summary>
        /// Получить файл документа.
        /// </summary>
        /// <param name="idDocumentCard">Id опись документа.</param>
        /// <returns>Расширение представления файла документа.</returns>
        [OperationContract(IsTerminating = true)]
        DocumentFileView GetDocumentFile(int idDocumentCard);

        /// <summary>
        /// Получить статус транспортного сообщения документа.
        /// </summary>
        /// <param name="idDocumentCard">Id опись документа.</param>
        /// <returns>Расширение представления статуса передачи документа.</returns>
        [OperationContract(IsTerminating = true)]
        TransportStatuseView GetDocumentTransportStatus(int idDocumentCard);

        /// <summary>
        /// Получить список подписей документов.
        /// </summary>
        /// <param name="idDocumentCard">Id описи документа.</param>
        /// <param name="includeStamp">Включить списки оттисков прилагаемых к подписям документа.</param>
        /// <returns>Колекция DocumentSignatureView.</returns>
        [OperationContract(IsTerminating = true)]
        List<DocumentSignatureView> GetDocumentAllSignersByDocument(int idDocumentCard, bool includeStamp);

        /// <summary>
        /// Проверить, что файл присоединен.
        /// </summary>
        /// <param name="idDocumentCard">Id опись документа.</param>
        /// <returns>True - если файлл существует, False - в противном случае.</returns>
        [OperationContract(IsTerminating = true)]
        bool ExistDocumentsFile(int idDocumentCard);

        /// <summary>
        /// Проверить, что опись документа с таким номером уже существует.
        /// </summary>
        /// <param name="numDocumentCard">Номер описи документа.</param>
        /// <param name="idDocumentCard">Id описи документа.</param>
        /// <returns>В зависимости от результата.</returns>
        [OperationContract(IsTerminating = true)]
        bool ExistDocumentCardWithNumber(string numDocumentCard, int idDocumentCard);

        /// <summary>
        /// Проверить наличие назначенных документов для указанного адресата (при удалении этого адресата).
        /// </summary>
        /// <param name="idOrganization">Id адресата.</param>
        /// <returns>True - если документ назначен, в противном случае - false.</returns>
        [OperationContract(IsTerminating = true)]
        bool ExistDocumentCardsByTarget(int idOrganization);

        /// <summary>
        /// Проверить, существуют ли документы с указанным типом (при удалении типа).
        /// </summary>
        /// <param name="idDocumentType">Id типа документа.</param>
        /// <returns>True - если документ назначен, в противном случае - false.</returns>
        [OperationContract(IsTerminating = true)]
        bool ExistDocumentCardsByType(int idDocumentType);
        #endregion

        #region Сохранение

        /// <summary>
        /// Сохранить опись документа.
        /// </summary>
        /// <param name="documentCardView">Опись документа.</param>
        /// <param name="message">Сообщение.</param>
        /// <param name="documentFile">Файл документа.</param>
        /// <param name="documentStatuse">Статус документа.</param>
        /// <param name="documentSignatures">Подписи документа.</param>
        /// <param name="transportStatuse">Статус транспортного сообщения.</param>
        /// <returns>Id описи документа.</returns>
        [OperationContract(IsTerminating = true, Name = "InsertOrUpdateDocView")]
        int InsertOrUpdate(
            DocumentCardView documentCardView,
            string message = null,
            DocumentFileView documentFile = null,
            DocumentStatuseView documentStatuse = null,
            List<DocumentSignatureView> documentSignatures = null,
            TransportStatuseView transportStatuse = null);

        /// <summary>
        /// Сохранить подписи.
        /// </summary>
        /// <param name="documentCard">Документ карточка.</param>
        /// <param name="documentSignatures">Документ подписи.</param>
        /// <param name="documentFile">Документ файл.</param>
        /// <param name="documentStatuse">Документ статус.</param>
        /// <param name="transportStatuse">Транспорт статус.</param>
        [OperationContract(IsTerminating = true, IsOneWay = true)]
        void SaveSignature(
            DocumentCardView documentCard,
            List<DocumentSignatureView> documentSignatures,
            DocumentFileView documentFile,
            DocumentStatuseView documentStatuse,
            TransportStatuseView transportStatuse);

        /// <summary>
        /// Сохранить статус документа.
        /// </summary>
        /// <param name="documentCard">Карточка документа.</param>
        /// <param name="transportStatuse">Статус транспортного сообщения.</param>
        [OperationContract(IsTerminating = true)]
        void SaveDocumentStatus(DocumentCardView documentCard, TransportStatuseView transportStatuse);

        /// <summary>
        /// Удалить опись документа.
        /// </summary>
        /// <param name="id">Id описи документа.</param>
        [OperationContract(IsOneWay = true, IsTerminating = true)]
        void DeleteDocumentCard(int id);
        #endregion

        #endregion

        #region Методы DocumentStatuse

        #region Получение DocumentStatuse
        /// <summary>
        /// Получить статус описи документа.
        /// </summary>
        /// <param name="idDocumentCard">Id опись документа.</param>
        /// <returns>Расширение представления статуса описи документа.</returns>
        [OperationContract(IsTerminating = true)]
        DocumentStatuseView GetDocumentStatus(int idDocumentCard);

        /// <summary>
        /// Загрузить историю изменений статуса документа.
        /// </summary>
        /// <param name="idDocumentCard">Id опись документа.</param>
        /// <returns>Коллекция DocumentStatuseView.</returns>
        [OperationContract(IsTerminating = true)]
        List<DocumentStatuseView> GetDocumentStatuses(int idDocumentCard);
        #endregion

        /// <summary>
        /// Отправить документ.
        /// </summary>
        /// <param name="idDocument">Id документа.</param>
        [OperationContract(IsOneWay = true, IsTerminating = true)]
        void SendDocument(int idDocument);

        /// <summary>
        /// Отправить документ-приглашение.
        /// </summary>
        /// <param name="idDocument">Id документа.</param>
        [OperationContract(IsOneWay = true, IsTerminating = true)]
        void SendDocumentTicket(int idDocument);
        #endregion

        #region Методы OwnerDocumentType

        #region Методы ClearSignersAfterChangeDocumentType


        /// <summary>
        /// Очистить подписи после изменения типа документа.
        /// </summary>
        /// <param name="idDocumentType">Id типа документа.</param>
        [OperationContract(IsOneWay = true, IsTerminating = true)]
        void ClearSignersAfterChangeDocumentType(int idDocumentType);
        #endregion
        #endregion

        #region Методы Signature

        /// <summary>
        /// Проверить подпись документа.
        /// </summary>
        /// <param name="signature">Подпись документа.</param>
        /// <param name="certificateOwnersSignature">Сертификат подписанта.</param>
        /// <returns>Код проверки подписи.</returns>
        [OperationContract(IsTerminating = true)]
        int CheckSignatureByDocumentContent(byte[] signature, byte[] certificateOwnersSignature);

        /// <summary>
        /// Проверить подписи документов по описе документа.
        /// </summary>
        /// <param name="idDocumentCard">Id опись документа.</param>
        /// <param name="checkAllSignatures">Проверить все подписи.</param>
        /// <returns>Dictionary.</returns>
        [OperationContract(IsTerminating = true)]
        Dictionary<int, int> CheckSignatureListByDocumentId(int idDocumentCard, bool checkAllSignatures);
        #endregion

        #region Методы OwnerSigner

        /// <summary>
        /// Определить пользователя подписывающего документ.
        /// </summary>
        /// <param name="idDocumentCard">Id опись документа.</param>
        /// <returns>Расширение представления подписчика.</returns>
        [OperationContract(IsTerminating = true)]
        List<OwnerSignerView> GetUserRoleNextSubscriber(int idDocumentCard);
        #endregion

        #region Методы TransportStatuse

        /// <summary>
        /// Получить историю статусов транспортного сообщения.
        /// </summary>
        /// <param name="idDocumentCard">Id опись документа.</param>
        /// <returns>Коллекция TransportStatuseView.</returns>
        [OperationContract(IsTerminating = true)]
        List<TransportStatuseView> GetTransportStatusesHistory(int idDocumentCard);
        #endregion

        #region Утилиты

        /// <summary>
        /// Получить для входящих и исходящих документов сообщения квитанции (f_78).
        /// </summary>
        /// <param name="idDocumentCard">Id документа.</param>
        /// <returns>Сообщение в формате TLV.</returns>
        [OperationContract(IsTerminating = true)]
        byte[] GetReportMessage(int idDocumentCard);

        /// <summary>
        /// Получить документ с присоединенной подписью в формате TLV.
        /// </summary>
        /// <param name="idDocument">Id документа.</param>
        /// <returns>Документ с присоединенной пописью.</returns>
        [OperationContract(IsTerminating = true)]
        byte[] GetDocumentFileWithSigns(int idDocument);
        #endregion
    }
}
