/*
 * Two lazily built, process-wide objects back every database call: the mapping Configuration and
 * the ISessionFactory made from it. Configuration needs no connection string, so field-size
 * lookups work before the database is reachable. SessionFactory adds the connection string from
 * the app config to that same Configuration on first use and then builds the factory. OpenSession
 * hands out sessions from it.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping;
using NHibernate.Transaction;
using Npgsql;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using NhEnvironment = NHibernate.Cfg.Environment;

namespace CYLEZO.DataAccess.Repositories
{
    /// <summary>
    /// Сесії NHibernate до БД PostgreSQL (Npgsql). Рядок з'єднання береться з конфігурації
    /// програми; відображення (*.hbm.xml з іменованими запитами) вбудовані в цю збірку.
    /// </summary>
    public static class NHibernateHelper
    {
        public const string ConnectionStringName = "CYLEZO.EssentialDataLayer.Properties.Settings.CYLEZOConnectionString";

        /// <summary>
        /// Both getters lock on this one object. SessionFactory reads Configuration while already
        /// holding the lock, which works because C# locks are reentrant on the same thread.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static Configuration configuration;
        private static ISessionFactory sessionFactory;

        /// <summary>
        /// Відображення без з'єднання з БД (достатньо для розмірів полів).
        /// </summary>
        private static Configuration Configuration
        {
            get
            {
                lock (SyncRoot)
                {
                    if (configuration == null)
                    {
                        var cfg = new Configuration();
                        cfg.SetProperty(NhEnvironment.Dialect, typeof(PostgreSQL83Dialect).AssemblyQualifiedName);
                        cfg.SetProperty(NhEnvironment.ConnectionDriver, typeof(NpgsqlDriver).AssemblyQualifiedName);
                        // Сесії ведуть власні транзакції ADO.NET і не приєднуються до зовнішньої: клієнт WCF у Mono,
                        // відкриваючи канал net.tcp, лишає в потоці незавершену System.Transactions.Transaction.Current.
                        cfg.SetProperty(NhEnvironment.TransactionStrategy, typeof(AdoNetTransactionFactory).AssemblyQualifiedName);
                        cfg.AddAssembly(typeof(NHibernateHelper).Assembly);
                        configuration = cfg;
                    }
                    return configuration;
                }
            }
        }

        private static ISessionFactory SessionFactory
        {
            get
            {
                lock (SyncRoot)
                {
                    if (sessionFactory == null)
                    {
                        var connectionString = ConfigurationManager.ConnectionStrings[ConnectionStringName];
                        if (connectionString == null)
                            throw new System.Configuration.ConfigurationErrorsException(string.Format("Не вказано рядок з'єднання з БД '{0}'", ConnectionStringName));
                        var cfg = Configuration;
                        // With Enlist = false, Npgsql connections stay out of any ambient
                        // System.Transactions transaction, which matches the ADO.NET transaction
                        // strategy set above. The connection string stays on the shared
                        // Configuration after this.
                        cfg.SetProperty(NhEnvironment.ConnectionString, new NpgsqlConnectionStringBuilder(connectionString.ConnectionString) { Enlist = false }.ConnectionString);
                        // If the build throws, sessionFactory stays null and the next call tries
                        // again.
                        sessionFactory = cfg.BuildSessionFactory();
                    }
                    return sessionFactory;
                }
            }
        }

        public static ISession OpenSession()
        {
            return SessionFactory.OpenSession();
        }

        /// <summary>
        /// Розмір стовпця БД, на який відображено властивість (з файлу відображення).
        /// </summary>
        public static int GetFieldSizeInDb(Type type, string propertyName)
        {
            // Only the property's first mapped column is used. For example, a property mapped with
            // length="250" gives 250. First throws when the property maps to no column.
            var column = Configuration.GetClassMapping(type).GetProperty(propertyName).ColumnIterator.OfType<Column>().First();
            return column.Length;
        }

        public static int GetFieldSizeInDb(object item, string propertyName)
        {
            // NHibernateUtil.GetClass gives the real entity class behind an NHibernate proxy, so
            // the mapping lookup still finds the class for lazily loaded items.
            return GetFieldSizeInDb(NHibernateUtil.GetClass(item), propertyName);
        }
    }
}
