namespace CYLEZO.BussinesService
{
    using System.Collections.Generic;

    using DataAccess.Views;
    using DataAccess.DataAccess;
    using GeneralUseLibrary;
    using ClientService;
    using System.ServiceModel;

    /// <summary>
    /// Клас обробки запитів для довідника "Типи документів (правовласників)"
    /// </summary>
    [ServiceBehavior(MaxItemsInObjectGraph = int.MaxValue)]
    [ErrorHandler]
    public class OwnerDocumentTypeBussinesService : BussinesService, IOwnerDocumentType
    {
        #region Implementation of IOwnerDocumentType

        /// <summary>
        /// Отримання списку всіх типів документів правовласників для конкретної ролі користувача
        /// </summary>
        /// <returns>Список типів документів</returns>
        List<OwnerDocumentTypeView> IOwnerDocumentType.GetOwnerDocumentTypeList(int idUserRole)
        {
            // Every operation in this service runs the session check first, so nothing reaches the
            // data layer without it.
            this.VerificationSessionIdForCrippledMode();
            return OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeList(idUserRole);
        }

        /// <summary>
        /// Отримання словника типів документів користувачів, що зберігається на сервері
        /// </summary>
        /// <returns>Список типів документів</returns>
        Dictionary<string, string> IOwnerDocumentType.GetServerDocumentTypeList()
        {
            this.VerificationSessionIdForCrippledMode();
            // This list comes from a server-side variable instead of the database, which is why
            // saves below ask for a cache reload.
            return HighUsageServerVariable.GetUserDocumentTypeList();
        }

        /// <summary>
        ///  Отримання типу документа правовласника
        /// </summary>
        /// <param name="id">ід типу документа в таблиці</param>
        /// <returns>Тип документа</returns>
        OwnerDocumentTypeView IOwnerDocumentType.GetOwnerDocumentTypeView(int id)
        {
            this.VerificationSessionIdForCrippledMode();
            return OwnerDocumentTypeDataAccess.GetOwnerDocumentTypeView(id);
        }

        /// <summary>
        /// Чи існує запис про тип документа всередені бд
        /// </summary>
        /// <param name="userDocTypeOid">oid типу документа правовласника з xml файлу</param>
        /// <param name="docTypeId">id типу документвласника</param>
        bool IOwnerDocumentType.ExistsDocumentTypeByOid(string userDocTypeOid, int docTypeId)
        {
            this.VerificationSessionIdForCrippledMode();
            return OwnerDocumentTypeDataAccess.ExistsDocumentTypeByOid(userDocTypeOid, docTypeId);
        }

        /// <summary>
        /// Отримання списку мапінгів для типу документа
        /// </summary>
        /// <param name="idOwnerDocumentType">ід типу документа в таблиці</param>
        /// <returns>Список мапінгів для типу документа</returns>
        List<OwnerSignerView> IOwnerDocumentType.GetOwnerSignerViewList(int idOwnerDocumentType)
        {
            this.VerificationSessionIdForCrippledMode();
            // Zero and false are fixed arguments here, so every caller of this operation gets the
            // same filtered mapping list for the given type.
            return OwnerDocumentTypeDataAccess.GetOwnerSignerViewList(idOwnerDocumentType, 0, false);
        }

        /// <summary>
        /// Отримання списку мапінгів підписанта користувачем
        /// </summary>
        /// <param name="idUserRole">id ролі користувача</param>
        List<OwnerSignerView> IOwnerDocumentType.GetOwnerSignerViewByRoleList(int idUserRole)
        {
            this.VerificationSessionIdForCrippledMode();
            return OwnerDocumentTypeDataAccess.GetOwnerSignerViewByRoleList(idUserRole);
        }

        /// <summary>
        /// Оновити або додати дані типу документа
        /// </summary>
        /// <param name="ownerDocumentType">Тип документа</param>
        /// <param name="ownerSignerViews">Список мапінгів для типу документа</param>
        void IOwnerDocumentType.InsertOrUpdateOwnerDocumentType(OwnerDocumentTypeView ownerDocumentType, List<OwnerSignerView> ownerSignerViews)
        {
            this.VerificationSessionIdForCrippledMode();
            ModeModification modeModification;
            int id;
            try
            {
               // The data-access call decides whether this is an insert or an update and reports
               // it through modeModification, which picks the log message and operation mode
               // below.
               id =  OwnerDocumentTypeDataAccess.InsertOrUpdateOwnerDocumentType(ownerDocumentType, ownerSignerViews, out modeModification);
            }
            catch (System.Exception ex)
            {
                // The data-access error is wrapped with the type name for the client, and the
                // original exception is kept as the inner exception.
                throw new System.Exception(string.Format("Виникла помилка під час оновлення інформації про тип документа '{0}'", ownerDocumentType.Name), ex);
            }

            // Any mode other than Create is logged as an update.
            var message = (modeModification == ModeModification.Create ) ? "Тип документа '{0}' доданий"  : "Оновлені дані типу документа '{0}'" ;
            message = string.Format(message, ownerDocumentType.Name);
            this.OperationIsExecuted(NameService.OwnerDocumentType, modeModification, message, id);

            // The cache reload is logged only after the save and its own log entry have both
            // succeeded, so a failed save never triggers a reload.
            this.OperationIsExecuted(NameService.ModifyCache, ModeModification.CacheReload, null, id);
        }

        /// <summary>
        /// Видалення даних типу документа
        /// </summary>
        /// <param name="idOwnerDocumentType">ід типу документа в таблиці</param>
        void IOwnerDocumentType.DeleteOwnerDocumentType(int idOwnerDocumentType)
        {
            this.VerificationSessionIdForCrippledMode();
            // The data access returns the deleted type's name, so the log message can still name
            // it after the row is gone.
            var name = OwnerDocumentTypeDataAccess.DeleteOwnerDocumentType(idOwnerDocumentType);
            // As with a save, a delete requests a cache reload after its log entry.
            this.OperationIsExecuted(NameService.OwnerDocumentType, ModeModification.Delete, string.Format("Тип документа '{0}' видалено", name), idOwnerDocumentType);
            this.OperationIsExecuted(NameService.ModifyCache, ModeModification.CacheReload, null, idOwnerDocumentType);
        }

        #endregion
    }
}
