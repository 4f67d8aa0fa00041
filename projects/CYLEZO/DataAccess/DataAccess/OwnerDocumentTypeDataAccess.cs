using System;
using System.Collections.Generic;
using System.Linq;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.Views;
using CYLEZO.DataAccess.Repositories;
using NHibernate;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.DataAccess.DataAccess
{
    /// <summary>
    /// Методи доступу до даних типів документів користувачів.
    /// </summary>
    public static class OwnerDocumentTypeDataAccess
    {
        /// <summary>
        /// Отримати значення типу документа за заданим ідентифікатором.
        /// </summary>
        /// <param name="id">Ідентифікатор типу документа.</param>
        /// <param name="session">Сессія NHibernate</param>
        /// <returns>Значення типу документа.</returns>
        public static OwnerDocumentType GetOwnerDocumentType(int id, ISession session = null)
        {
            try
            {
                // When no session is passed in, a new one is opened and disposed here.
                // Callers that pass their own session, such as InsertOrUpdateOwnerDocumentType,
                // keep control of its lifetime.
                if (session != null)
                    return ObjectDataAccess.GetItemById<OwnerDocumentType>(id, session);
                using (var nSession = NHibernateHelper.OpenSession())
                {
                    return ObjectDataAccess.GetItemById<OwnerDocumentType>(id, nSession);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про тип документа", ex);
            }
        }
        /// <summary>
        /// Отримати перелік типів документів.
        /// </summary>
        /// <param name="idUserRole">Ідентифікатор ролі користувача.</param>
        /// <returns>Перелік типів документів.</returns>
        public static List<OwnerDocumentTypeView> GetOwnerDocumentTypeList(int idUserRole)
        {
            try
            {
                using (var nSession = NHibernateHelper.OpenSession())
                {
                    var query = nSession.GetNamedQuery("GetOwnerDocumentTypeList")
                        .SetInt32("IdUserRole", idUserRole);
                    var result = query.List<OwnerDocumentTypeView>().ToList();
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання інформації з БД про існуючі типи документів", ex);
            }
        }
        /// <summary>
        /// Отримати представлення типу документа.
        /// </summary>
        /// <param name="id">Ідентифікатор типу документа.</param>
        /// <returns>Представлення типу документа.</returns>
        public static OwnerDocumentTypeView GetOwnerDocumentTypeView(int id)
        {
            try
            {
                using(var session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("GetOwnerDocumentTypeView")
                        .SetInt32("DocTypeId", id);
                    return query.UniqueResult<OwnerDocumentTypeView>();
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про тип документа", ex);
            }
        }
        /// <summary>
        /// Отримати значення типу документа користувача за його ідентифікатором.
        /// </summary>
        /// <param name="userDocumentTypeOid">Ідентифікатор типу документа альтернативної ролі. Наприклад: "1.2.804.2.1.1.1.5.1.1.2.5"</param>
        /// <returns>Тип документа альтернативної ролі.</returns>
        public static OwnerDocumentType GetOwnerDocumentType(string userDocumentTypeOid)
        {
            // SingleOrDefault returns null when no type has this OID and throws when more than one
            // does. This method has no try/catch, so errors are not wrapped.
            return ObjectDataAccess.RetrieveEqual<OwnerDocumentType>("UserDocumentTypeOid", userDocumentTypeOid).SingleOrDefault();
        }
        /// <summary>
        /// Перевірити наявність типу документа з заданим ідентифікатором.
        /// </summary>
        /// <param name="userDocTypeOid">Ідентифікатор (OID) типу документа.</param>
        /// <param name="docTypeId">Внутрішній ідентифікатор типу документа.</param>
        /// <returns>Ознака наявності типу документа.</returns>
        public static bool ExistsDocumentTypeByOid( string userDocTypeOid, int docTypeId)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("ExistsDocumentTypeByOid")
                        .SetString("DocTypeOid", userDocTypeOid)
                        .SetInt32("DocTypeId", docTypeId);
                    // The named query returns a count. Any value above zero means a matching type
                    // exists for this OID and internal id.
                    return query.UniqueResult<long>() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час під час отримання інформації з БД про наявність типу документа за його ідентифікатором", ex);
            }
        }

        /// <summary>
        /// Отримати перелік осіб рнегуючих на прохідний документ.
        /// </summary>
        /// <param name="idOwnerDocumentType">Ідентифікатор типу прохідного документа.</param>
        /// <param name="idUserRole">Ідентифікатор ролі користувача.</param>
        /// <param name="stampOnly">Параметр, що визначає, що потрібно лише отримати тих осіб, що повинні накладати печатку.</param>
        /// <returns>Перелік осіб, для яких передбачено підпис прохідного документа.</returns>
        public static List<OwnerSignerView> GetOwnerSignerViewList(int idOwnerDocumentType, int idUserRole = 0, bool stampOnly = false)
        {
            try
            {
                using (var nSession = NHibernateHelper.OpenSession())
                {
                    var queryResult = nSession.GetNamedQuery("GetOwnerSignerViewList")
                                               .SetInt32("IdOwnerTypeDocument", idOwnerDocumentType)
                                               .SetInt32("IdUserRole", idUserRole);
                    var result = queryResult.List<OwnerSignerView>().ToList();
                    // Stamp filtering happens in memory after the query, so the query still
                    // returns every signer for the type and role.
                    if (stampOnly)
                        result = result.Where(os => os.IsHavedStamp).ToList();
                    return result.ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про роль для підпису документа", ex);
            }
        }
        /// <summary>
        /// Отримати перелік осіб рнегуючих на прохідний документ за ідентифікатором ролі користувача.
        /// </summary>
        /// <param name="idUserRole">Ідентифікатор ролі користувача.</param>
        /// <returns>Перелік осіб, для яких передбачено підпис прохідного документа.</returns>
        public static List<OwnerSignerView> GetOwnerSignerViewByRoleList( int idUserRole )
        {
            // An id of 0 for the document type is passed so the named query selects by role alone.
            return GetOwnerSignerViewList(0, idUserRole);
        }

        /// <summary>
        /// Отримати перелік типів наступних підписувачів.
        /// </summary>
        /// <param name="idDocument">Ідентифікатор документа.</param>
        /// <returns>Перелік типів наступних підписувачів.</returns>
        public static List<OwnerSignerView> GetUserRoleNextSubscriber(int idDocument )
        {
            try
            {
                using (var nSession = NHibernateHelper.OpenSession())
                {
                    var queryResult = nSession.GetNamedQuery("GetUserRoleNextSubscriber")
                                               .SetInt32("IdDocument", idDocument);
                    var result = queryResult.List<OwnerSignerView>().ToList();
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про перелік ролей підписувачів", ex);
            }
        }
        /// <summary>
        /// Видалити з БД тип документа за його ідентифікатором.
        /// </summary>
        /// <param name="idDocumentType">Ідентифікатор типу документа.</param>
        /// <returns>Назва типу документа, який було видалено.</returns>
        public static string DeleteOwnerDocumentType(int idDocumentType)
        {
            try
            {
                using (var nSession = NHibernateHelper.OpenSession())
                {
                    // If no item with this id is found, item.Name fails, and the error is wrapped
                    // with the message below.
                    var item = ObjectDataAccess.GetItemById<OwnerDocumentType>(idDocumentType, nSession);
                    // The name is read before the delete so it can be returned after the record is
                    // gone.
                    var userDocumentTypeName = item.Name;
                    ObjectDataAccess.Delete<OwnerDocumentType>(item, nSession);
                    return userDocumentTypeName;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час видаленя з БД типу документа", ex);
            }
        }
        /// <summary>
        /// Зберегти (оновити чи додати) в БД кореневий елемент типу документа користувача.
        /// </summary>
        /// <param name="ownerDocTypeView">Відповідне представлення типу документа користувача.</param>
        /// <param name="ownerSignersViewList">Перелік осіб, для яких передбачено підпис прохідного документа.</param>
        /// <param name="modificationMode">Режим модифікації типу документа</param>
        /// <returns>Внутрішній ідентифікатор документа.</returns>
        public static int InsertOrUpdateOwnerDocumentType(OwnerDocumentTypeView ownerDocTypeView, List<OwnerSignerView> ownerSignersViewList, out ModeModification modificationMode)
        {
            using (var nSession = NHibernateHelper.OpenSession())
            {
                try
                {
                    // A view id that matches no record gives a fresh OwnerDocumentType, so the
                    // same method both adds and updates.
                    var ownerDocTypeItem = GetOwnerDocumentType(ownerDocTypeView.Id, nSession)
                                                ?? new OwnerDocumentType();

                    ownerDocTypeItem.UpdateOwnerDocumentType(ownerDocTypeView);

                    // Установим формально временные идентификаторы для создаваемых записей.
                    var counter = -1;
                    // New signers get temporary negative ids (-1, -2, ...) so each is distinct
                    // from stored ids, which are positive, and from the others. Without this,
                    // several new signers would share id 0, and the SingleOrDefault lookup below
                    // could match more than one of them and throw.
                    ownerSignersViewList.Where(signer => signer.Id <= 0).ToList().ForEach( signer => signer.Id = counter--);

                    // видалили підписи, що відсутні у ownerSignersViewList
                    ownerDocTypeItem.OwnerSigners.RemoveAll(
                        ownerDocTypeItem.OwnerSigners
                            .Where(ownerSigner => ownerSignersViewList.All(os => os.Id != ownerSigner.Id)).ToList());

                    // перенумеруємо підписувачів за порядком
                    var increment = 0;
                    // RoleNumber values are compacted to 1..n in their current order. For example,
                    // numbers 2, 5 and 9 become 1, 2 and 3. Signers added later in this method
                    // keep the RoleNumber taken from their view, so they are not included in this
                    // sequence.
                    foreach (var ownerSigner in ownerDocTypeItem.OwnerSigners.OrderBy(os => os.RoleNumber))
                    {
                        ownerSigner.RoleNumber = ++increment;
                    }

                    // додали нові або оновили існуючі
                    foreach (var signerView in ownerSignersViewList)
                    {
                        // SingleOrDefault throws if two signers in the collection share an id. The
                        // temporary negative ids above keep new entries distinct for this lookup.
                        var ownerSigner = ownerDocTypeItem.OwnerSigners.SingleOrDefault(os => os.Id == signerView.Id);
                        if (ownerSigner == null)
                        {
                            // The back reference to the document type is set here so the new
                            // signer is stored together with its parent when the type is saved.
                            ownerDocTypeItem.OwnerSigners.Add(new OwnerSigner(signerView)
                                                              {OwnerDocumentType = ownerDocTypeItem});
                        }
                        else
                        {
                            ownerSigner.UpdateOwnerSigner(signerView);
                            ownerSigner.OwnerDocumentType = ownerDocTypeItem;
                        }
                    }
                    // The mode is decided before saving, from the id of the loaded or new item. A
                    // new OwnerDocumentType has an id of 0 or below, so it counts as Adding.
                    modificationMode = ownerDocTypeItem.Id > 0 ? ModeModification.Updating : ModeModification.Adding;
                    // The returned id is the one that is linked to the roles below, so this call
                    // must come before the role linking.
                    var ownerDocumentTypeId = ObjectDataAccess.InsertOrUpdate<OwnerDocumentType>(ownerDocTypeItem, nSession);

                    // присоединим новые типы документов к ролям
                    if (modificationMode == ModeModification.Adding )
                    {
                        // Roles are linked only when a type is added. Updating a type never
                        // changes role links, even if signers with new roles are added. A role
                        // that appears in more than one signer is processed once for each of those
                        // signers.
                        foreach (var unerRoleView in ownerSignersViewList)
                        {
                            // Each role call opens its own session outside nSession. If one of
                            // them fails after the type was saved, the type remains saved and the
                            // exception is wrapped below.
                            var userRoleView = UserRoleDataAccess.GetUserRoleView(unerRoleView.IdUserRole);
                            // The role's current document types are rebuilt as
                            // RoleDocumentTypeView entries and the new type is appended. The role
                            // is then saved with this full list, so no existing link is dropped.
                            var users = GetOwnerDocumentTypeList(userRoleView.Id)
                                .Select(docType => new RoleDocumentTypeView {IdTypeDocument = docType.Id})
                                .ToList();
                            users.Add(new RoleDocumentTypeView {IdTypeDocument = ownerDocumentTypeId});

                            ModeModification roleModificationMode;
                            UserRoleDataAccess.InsertOrUpdateUserRole(userRoleView, users, out roleModificationMode);
                        }
                    }

                    return ownerDocumentTypeId;
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format(
                        "Виникла помилка під час оновлення в БД інформації про тип документа '{0}'", ownerDocTypeView.Name), ex);
                }
            }
        }
    }
}
