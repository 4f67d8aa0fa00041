/*
 * Runs installation steps against a SQL Server instance or a SQL Server Compact file: checking
 * connectivity, testing for and creating a fixed-name database, running scripts, and writing a
 * connection string into a service's config file. The constructor picks the provider from the
 * server argument, and the database members share that one connection, opening and closing it.
 * Script commands go through ExecuteCommands, which runs them in one transaction so a failing
 * statement rolls back the whole batch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration;

namespace PreInstallUtils
{
    public class MsSqlServerHelper
    {
        public const string DataBaseName = "CYLEZO";

        private readonly IDbConnection connection;

        public MsSqlServerHelper(string server, string user, string password)
        {
            // A server ending in .sdf is treated as a Compact file path and user and password are
            // ignored; otherwise no initial catalog is given, so the session starts in the login's
            // default database.
            if (server.EndsWith(".sdf", StringComparison.OrdinalIgnoreCase))
            {
                connection = new SqlCeConnection(string.Format("data source={0}", server));
            }
            else
            {
                connection = new SqlConnection(string.Format("data source={0};user id={1};password={2}",
                    server, user, password));
            }
        }

        /// <summary>
        /// Opens and closes once; any failure is rethrown wrapped in a plain Exception rather than
        /// the provider's own type.
        /// </summary>
        public void CheckConnection()
        {
            try
            {
                connection.Open();
                connection.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Connection to the database can not be established", ex);
            }
        }

        public void UpdateConnectionString(string newConfigFilePath, string server, string user, string password)
        {
            // Unlike the helper's own connection, this string names DataBaseName as the initial
            // catalog.
            string connectionString = string.Format("Data Source={0};Initial Catalog={1};user id={2};password={3}",
                server, DataBaseName, user, password);

            // Opens ServiceCYLEZO.exe.config in the given folder and replaces the one named
            // connection string, which must already exist.
            Configuration config = ConfigurationManager.OpenExeConfiguration(Path.Combine(newConfigFilePath, "ServiceCYLEZO.exe"));
            config.ConnectionStrings.ConnectionStrings["CYLEZO.EssentialDataLayer.Properties.Settings.CYLEZOConnectionString"].ConnectionString = connectionString;
            config.Save();
        }

        /// <summary>
        /// Looks the name up in the server catalog; true only when exactly one row matches.
        /// </summary>
        public bool IsDataBaseExists()
        {
            IDbCommand cmd = connection.CreateCommand();
            cmd.CommandText = string.Format("select count(1) from sys.databases where name = '{0}'", DataBaseName);

            connection.Open();
            var result = Convert.ToInt32(cmd.ExecuteScalar());
            connection.Close();
            return result == 1;
        }

        public void CreateDataBase()
        {
            IDbCommand cmd = connection.CreateCommand();
            // The db_id check makes the call do nothing when the database already exists.
            cmd.CommandText = string.Format("if db_id('{0}') is null create database {0}", DataBaseName);
            connection.Open();
            cmd.ExecuteNonQuery();
            connection.Close();
        }

        public void ExecuteScript(string scriptContent)
        {
            // Splits on GO separators at line starts: "create table A(x int)\r\nGO\r\ncreate table
            // B(y int)" yields two commands, the line break left before each piece is trimmed off
            // and empty pieces are dropped.
            string[] commands = Regex.Split(scriptContent, "\r\n[\t ]*GO");
            var cmds = commands.Select(s => s.Trim()).Where(s => s.Length > 0);
            ExecuteCommands(cmds, connection);
        }

        public void ExecuteCEUpdateScript(string updateScriptPath)
        {
            // Each remaining non-comment line of the file is run as a separate command.
            var commands = File.ReadAllLines(updateScriptPath, Encoding.Default);
            var cmd = connection.CreateCommand();

            connection.Open();
            //It's impossible to define actual data base version for SqlCeVersion so, let's get data base version from corresponding table.
            int dataBaseVersion;
            try
            {
                // The newest Versions row gives the current version; a SqlCeException, as when the
                // table does not yet exist, yields -1 so the script runs from --version0.
                cmd.CommandText = "select top (1) VersionNumber from Versions order by UpdateDate desc, VersionId desc";
                dataBaseVersion = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (SqlCeException)
            {
                dataBaseVersion = -1;
            }

            // Example: stored version 3 makes the marker --version4; lines before the first line
            // equal to it (case-insensitive, untrimmed) are skipped, then blank lines and lines
            // starting with --, markers included, are dropped. If no line matches, no commands
            // run.
            var versStart = "--version" + (dataBaseVersion + 1);

            var cmds = commands.SkipWhile(s => !s.Equals(versStart, StringComparison.OrdinalIgnoreCase))
                .Where(s => s.Trim().Length > 0 && !s.StartsWith("--"));

            // ExecuteCommands closes the connection opened above. If the failure started from
            // version 14, the batch is rolled back and only a version 15 row is inserted; any
            // other failure propagates.
            try
            {
                ExecuteCommands(cmds, connection);
            }
            catch (Exception)
            {
                //Set actual version number to the versions table.
                if (dataBaseVersion == 14)
                    ExecuteCommands(new[] { "insert into Versions(VersionNumber, UpdateDate) values(15, GETDATE()) " }, connection);
                else
                    throw;
            }
        }

        /// <summary>
        /// Reuses one command object inside a single transaction, opening the connection only when
        /// it is not already open and closing it afterwards in every case, even when the caller
        /// opened it.
        /// </summary>
        private void ExecuteCommands(IEnumerable<string> commands, IDbConnection connection)
        {
            IDbCommand cmd = connection.CreateCommand();

            if (connection.State != ConnectionState.Open)
                connection.Open();

            IDbTransaction transaction = connection.BeginTransaction();
            cmd.Transaction = transaction;
            try
            {
                foreach (string command in commands)
                {
                    cmd.CommandText = command;
                    cmd.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
            finally
            {
                if (connection.State == ConnectionState.Open)
                    connection.Close();
            }
        }
    }
}
