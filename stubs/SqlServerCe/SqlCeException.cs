// Stands in for System.Data.SqlServerCe.SqlCeException (SQL Server Compact, Windows only): raised for
// the errors of the SQLite database that stands in for the .sdf file.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        internal SqlCeException(SqliteException ex) : base(ex.Message, ex)
        {
            // LogMagazineDataAccess reads 25104 as "the database file is full".
            NativeError = ex.ErrorCode == SQLiteErrorCode.Full ? 25104 : (int)ex.ErrorCode;
        }

        public int NativeError { get; }
    }
}
