/*
 * Reads and writes user roles through NHibernate. Views come from named queries, while entity
 * loads, deletes and saves go through ObjectDataAccess with a session opened here. Each method
 * opens and disposes its own session, except GetUserRole, which passes the caller's optional
 * session on. Failures are wrapped in a new Exception carrying a Ukrainian message and the
 * original exception. InsertOrUpdateUserRole turns a role view plus its allowed document types, of
 * the kind GetRoleDocumentTypesView returns, into one entity to save.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NHibernate.Linq;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.Repositories;
using CYLEZO.DataAccess.Views;

namespace CYLEZO.DataAccess.DataAccess
{
    public static class UserRoleDataAccess
    {
        public static List<UserRoleView> GetUserRoleList()
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("GetUserRoleList");
                    var result = query.List<UserRoleView>().ToList();
                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про ролі користувачів", e);
            }
        }

        public static UserRoleView GetUserRoleView(int idUserRole)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("GetUserRoleView")
                        .SetInt32("IdUserRole", idUserRole);
                    // UniqueResult returns null when no role has this id and throws when the query
                    // yields more than one row.
                    return query.UniqueResult<UserRoleView>();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про роль користувача", e);
            }
        }

        /// <summary>
        /// The session argument is handed to ObjectDataAccess unchanged, so a caller can run the
        /// load inside a session it already holds. No session is opened or disposed here.
        /// </summary>
        public static UserRole GetUserRole(int idUserRole, NHibernate.ISession session = null)
        {
            try
            {
                return ObjectDataAccess.GetItemById<UserRole>(idUserRole, session);
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про ролі користувачів", e);
            }
        }

        public static List<UserGroup> GetUserRoleGroups()
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("GetUserRoleGroups");
                    // The cast to UserGroup does not check that IdDictionaryValue is a defined
                    // member, so an unknown value passes through as a bare number.
                    var result =
                        query.List<Dictionary>().Select((Dictionary elem) => (UserGroup) elem.IdDictionaryValue).ToList();
                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про групи користувачів", e);
            }
        }

        public static bool ExistsAnyUserRole()
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("ExistsAnyUserRole");
                    // The query result is read as a single 64-bit count, and any value above zero
                    // means at least one role exists.
                    var result = query.UniqueResult<Int64>();
                    return result > 0;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про існування ролей користувачів", e);
            }
        }

        public static string DeleteUserRole(int idUserRole)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    var userRole = ObjectDataAccess.GetItemById<UserRole>(idUserRole, session);
                    // The name is read before deletion so it can still be returned after the row
                    // is gone.
                    var userRoleName = userRole.Name;
                    // The load and the delete share one session, so the entity deleted is the one
                    // just loaded.
                    ObjectDataAccess.Delete(userRole, session);
                    return userRoleName;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час видалення з БД ролі користувача", e);
            }
        }

        public static int InsertOrUpdateUserRole(UserRoleView userRoleView, List<RoleDocumentTypeView> roleTypes, out ModeModification modificationMode)
        {
            using (var session = NHibernateHelper.OpenSession())
            {
                try
                {
                    var userRole = new UserRole(userRoleView);
                    foreach (var roleType in roleTypes)
                        userRole.OwnerDocumentTypes.Add(new OwnerDocumentType {Id = roleType.IdTypeDocument});

                    // The mode is chosen from the view-derived Id before saving: for example, Id 0
                    // gives Insert and Id 12 gives Modification.
                    modificationMode = userRole.Id > 0 ? ModeModification.Modification : ModeModification.Insert;

                    return ObjectDataAccess.InsertOrUpdate(userRole, session);
                }
                catch (Exception e)
                {
                    // Here the try sits inside the using, so the session is disposed after this
                    // wrapping exception is thrown. The message includes the role name taken from
                    // the view.
                    throw new Exception(String.Format("Виникла помилка під час оновлення в БД інформації про роль '{0}'", userRoleView.Name), e);
                }
            }
        }

        public static List<RoleDocumentTypeView> GetRoleDocumentTypesView(int idUserRole)
        {
            try
            {
                using (var session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("GetRoleDocumentTypesView")
                        .SetInt32("IdRole", idUserRole);
                    var result = query.List<RoleDocumentTypeView>().ToList();
                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Виникла помилка під час отримання з БД інформації про дозволені типи документів для ролі", e);
            }
        }
    }
}
