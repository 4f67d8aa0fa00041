// Stands in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact, Windows only).
// The .sdf file is an SQLite database, opened through Mono.Data.Sqlite; an empty file is a new database.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        private string connectionString;

        /// <summary>"data source=path"; as with SQL Server Compact, the file must exist.</summary>
        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                Inner.ConnectionString = value + ";FailIfMissing=True";
            }
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Close() => Inner.Close();

        public override void Open()
        {
            try
            {
                Inner.Open();
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex);
            }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new SqlCeCommand(this);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
