using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;

namespace CYLEZO.DataAccess.Repositories
{
    /// <summary>
    /// Загальні операції з сутностями. Без переданої сесії відкривається власна; зміни
    /// записуються в БД до повернення.
    /// </summary>
    public static class ObjectDataAccess
    {
        /// <summary>
        /// Сутність за ідентифікатором або null, якщо її немає.
        /// </summary>
        public static T GetItemById<T>(int id, ISession session) where T : class
        {
            if (session == null)
                using (var ownSession = NHibernateHelper.OpenSession())
                    return ownSession.Get<T>(id);
            return session.Get<T>(id);
        }

        /// <summary>
        /// Додає або оновлює сутність (разом з каскадними) і повертає її ідентифікатор.
        /// </summary>
        public static int InsertOrUpdate<T>(T item, ISession session)
        {
            if (session == null)
                using (var ownSession = NHibernateHelper.OpenSession())
                    return InsertOrUpdate(item, ownSession);
            using (var transaction = session.BeginTransaction())
            {
                session.SaveOrUpdate(item);
                transaction.Commit();
            }
            return (int)session.GetIdentifier(item);
        }

        public static void Delete<T>(T item, ISession session)
        {
            if (session == null)
            {
                using (var ownSession = NHibernateHelper.OpenSession())
                    Delete(item, ownSession);
                return;
            }
            using (var transaction = session.BeginTransaction())
            {
                session.Delete(item);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Сутності, властивість яких дорівнює значенню.
        /// </summary>
        public static IEnumerable<T> RetrieveEqual<T>(string propertyName, object value) where T : class
        {
            using (var session = NHibernateHelper.OpenSession())
                return session.CreateCriteria<T>().Add(Restrictions.Eq(propertyName, value)).List<T>();
        }
    }
}
