namespace CYLEZO.BussinesService
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using DataAccess.Views;

    /// <summary>
    /// Интерфейс сервиса работы с документами владельца.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IOwnerDocumentType
    {
        #region Методы DocumentOwnerView

        /// <summary>
        /// Получить список документов владельца по пользовательской роли.
        /// </summary>
        /// <param name="idUserRole">Id пользовательской роли.</param>
        /// <returns>Список документов владельца.</returns>
        [OperationContract(IsTerminating = true)]
        List<OwnerDocumentTypeView> GetOwnerDocumentTypeList(int idUserRole);

        /// <summary>
        /// Получить типы документов сервера (все).
        /// </summary>
        /// <returns>Описание типов документов.</returns>
        [OperationContract(IsTerminating = true)]
        Dictionary<string, string> GetServerDocumentTypeList();

        /// <summary>
        /// Проверить, что указанный OID типа документа существует.
        /// </summary>
        /// <param name="userDocTypeOid">OID пользовательского типа документа.</param>
        /// <param name="docTypeId">Id типа документа.</param>
        /// <returns>True - если указанный OID существует, False — в противном случае.</returns>
        [OperationContract(IsTerminating = true)]
        bool ExistsDocumentTypeByOid(string userDocTypeOid, int docTypeId);
        #endregion

        #region Методы OwnerDocumentTypeView

        /// <summary>
        /// Загрузить тип документа владельца по его типу.
        /// </summary>
        /// <param name="id">Id типа документа.</param>
        /// <returns>Тип документа владельца.</returns>
        [OperationContract(IsTerminating = true)]
        OwnerDocumentTypeView GetOwnerDocumentTypeView(int id);
        #endregion

        #region Методы OwnerSigner

        /// <summary>
        /// Получить список подписчиков.
        /// </summary>
        /// <param name="idOwnerDocumentType">Id типа документа.</param>
        /// <returns>Список подписчиков.</returns>
        [OperationContract(IsTerminating = true)]
        List<OwnerSignerView> GetOwnerSignerViewList(int idOwnerDocumentType);

        /// <summary>
        /// Получить список подписчиков.
        /// </summary>
        /// <param name="idUserRole">Id роли пользователя.</param>
        /// <returns>Список подписчиков.</returns>
        [OperationContract(IsTerminating = true)]
        List<OwnerSignerView> GetOwnerSignerViewByRoleList(int idUserRole); 
        #endregion

        #region Операторы

        /// <summary>
        /// Сохранить документ владельца.
        /// </summary>
        /// <param name="documentType">Тип документа.</param>
        /// <param name="ownerSignerViews">Документ подписчиков.</param>
        [OperationContract(IsOneWay = true, IsTerminating = true)]
        void InsertOrUpdateOwnerDocumentType(OwnerDocumentTypeView documentType, List<OwnerSignerView> ownerSignerViews);

        /// <summary>
        /// Удалить документ владельца вместе с подписчиками.
        /// </summary>
        /// <param name="idOwnerDocumentType">Id типа документа.</param>
        [OperationContract(IsOneWay = true, IsTerminating = true)]
        void DeleteOwnerDocumentType(int idOwnerDocumentType);
        #endregion
    }
}
