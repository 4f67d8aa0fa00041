// Stands in for System.Data.SqlServerCe.SqlCeCommand (SQL Server Compact, Windows only).
// It runs the text on SQLite, first rewriting the SQL Compact forms that the callers and the shipped
// scripts use and SQLite spells otherwise; SQLite's errors come out as SqlCeException.
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : DbCommand
    {
        /// <summary>
        /// Unlike the real class, the text is rewritten before SQLite runs it: select top (5) *
        /// from t becomes select * from t limit 5.
        /// </summary>
        private static readonly string[,] Dialect =
        {
            { @"^\s*select\s+top\s*\(\s*(\d+)\s*\)(.*)$", "select$2 limit $1" },
            { @"\bgetdate\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')" },
            { @"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)", "integer" }
        };

        private readonly SqliteCommand inner = new SqliteCommand();
        private SqlCeConnection connection;

        /// <summary>
        /// Only this internal constructor exists here, unlike the real class, which also has public
        /// ones.
        /// </summary>
        internal SqlCeCommand(SqlCeConnection connection)
        {
            Connection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;
        protected override DbTransaction DbTransaction { get => inner.Transaction; set => inner.Transaction = (SqliteTransaction)value; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (SqlCeConnection)value;
                inner.Connection = connection?.Inner;
            }
        }

        public override void Cancel() => inner.Cancel();
        public override void Prepare() => inner.Prepare();
        protected override DbParameter CreateDbParameter() => inner.CreateParameter();
        public override int ExecuteNonQuery() => Run(inner.ExecuteNonQuery);
        public override object ExecuteScalar() => Run(inner.ExecuteScalar);
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Run(() => inner.ExecuteReader(behavior));

        private T Run<T>(Func<T> execute)
        {
            var text = CommandText ?? string.Empty;
            for (int i = 0; i < Dialect.GetLength(0); i++)
                text = Regex.Replace(text, Dialect[i, 0], Dialect[i, 1], RegexOptions.IgnoreCase | RegexOptions.Singleline);
            inner.CommandText = text;
            try
            {
                return execute();
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex);
            }
        }
    }
}
