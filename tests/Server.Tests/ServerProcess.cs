using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

namespace CYLEZO.Tests
{
    /// <summary>
    /// Runs a service program of this repository as an administrator starts it: a copy of its build
    /// output in a temp folder, its .exe.config rewritten by the caller, started with
    /// "mono-service -l:&lt;lock file&gt;" (MONO_IOMAP=all, the event log written to files) and stopped
    /// with SIGTERM, which mono-service turns into OnStop. Other test projects link this file;
    /// each uses its own ports and database (server 8100–8119/cylezo_server, client
    /// 8200–8219/cylezo_client, transport 8300–8319/cylezo_transport).
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        private readonly int[] ports;

        public ServerProcess(string programFolder, string exe, Func<string, string> editConfig, params int[] ports)
            : this(programFolder, exe, null, new Dictionary<string, Func<string, string>> { { exe + ".config", editConfig } }, ports)
        {
        }

        /// <param name="lockFile">The lock file mono-service keeps; null: the copy's folder name + ".lock".</param>
        /// <param name="editFiles">Files of the copy (its .exe.config, option files) by name, each rewritten by its function.</param>
        public ServerProcess(string programFolder, string exe, string lockFile, IDictionary<string, Func<string, string>> editFiles, params int[] ports)
        {
            this.ports = ports;
            Folder = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(exe) + "-" + ports.FirstOrDefault());
            LockFile = lockFile ?? Folder + ".lock";
            EventLogFolder = Path.Combine(Folder, "eventlog");
            Kill();
            // A lock file left by a process that is gone keeps mono-service from starting.
            File.Delete(LockFile);
            if (ports.Any(IsListening))
                throw new InvalidOperationException("Ports already in use: " + string.Join(", ", ports.Where(IsListening)));
            Copy(programFolder, Folder, editFiles);
            Directory.CreateDirectory(EventLogFolder);

            // Without -n: mono-service runs the program's one service, whatever its ServiceName.
            var start = new ProcessStartInfo("mono-service", string.Format("-l:{0} {1}", LockFile, exe)) { UseShellExecute = false, WorkingDirectory = Folder };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + EventLogFolder;
            using (var process = Process.Start(start))
                process.WaitForExit();
            // mono-service forks the service off; it is up when all its ports take connections, and has
            // failed when its process has gone.
            var seen = false;
            Wait(() => ports.All(IsListening) || (seen |= ProcessId() > 0) && ProcessId() == 0, 120);
            if (ports.All(IsListening))
                return;
            Kill();
            throw new InvalidOperationException("The service did not open its ports:\n" + EventLog());
        }

        /// <summary>A new copy of the program's folder, the files named rewritten each by its function.</summary>
        public static void Copy(string programFolder, string folder, IDictionary<string, Func<string, string>> editFiles)
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            foreach (var file in Directory.GetFiles(programFolder, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(folder, file.Substring(programFolder.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            foreach (var edit in editFiles)
                File.WriteAllText(Path.Combine(folder, edit.Key), edit.Value(File.ReadAllText(Path.Combine(folder, edit.Key))));
        }

        /// <summary>The server (ServiceCYLEZO) on this machine's PostgreSQL: its shipped ports 80NN become portBase + NN.</summary>
        /// <param name="lockFile">null, or the name other programs look for the server by (/tmp/CYLEZOServeronline.lock).</param>
        /// <param name="editConfig">null, or more changes to its .exe.config.</param>
        public static ServerProcess StartServer(int portBase, string database, string lockFile = null, Func<string, string> editConfig = null)
        {
            Func<string, string> edit = config => (editConfig ?? (c => c))(Regex.Replace(config, @"127\.0\.0\.1:80(\d\d)", m => "127.0.0.1:" + (portBase + int.Parse(m.Groups[1].Value)))
                .Replace("Database=cylezo;", "Database=" + database + ";"));
            var hosts = Regex.Match(edit(File.ReadAllText(Path.Combine(BuildOutput("ServiceCYLEZO"), "ServiceCYLEZO.exe.config"))),
                "<serviceBaseAddresses>.*</serviceBaseAddresses>", RegexOptions.Singleline).Value;
            var ports = Regex.Matches(hosts, @"127\.0\.0\.1:(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            return new ServerProcess(BuildOutput("ServiceCYLEZO"), "ServiceCYLEZO.exe", lockFile,
                new Dictionary<string, Func<string, string>> { { "ServiceCYLEZO.exe.config", edit } }, ports);
        }

        /// <summary>The server's config with the key carrier of that cryptoProviders type current, and no other.</summary>
        public static string KeyCarrier(string config, string type)
        {
            return Regex.Replace(config, "(<add name=\"[^\"]*\" type=\"([^\"]*)\"[^>]* current=\")(true|false)\"",
                m => m.Groups[1].Value + (m.Groups[2].Value == type ? "true" : "false") + "\"");
        }

        /// <summary>projects/&lt;project&gt;/bin/&lt;configuration of this test build&gt;/net48.</summary>
        public static string BuildOutput(string project)
        {
            var testOutput = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            return Path.Combine(Root(), "projects", project, "bin", testOutput.Parent.Name, testOutput.Name);
        }

        /// <summary>The folder of CYLEZO.sln, above this test build.</summary>
        private static string Root()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "CYLEZO.sln")))
                root = root.Parent;
            return root.FullName;
        }

        public string Folder { get; private set; }

        public string LockFile { get; private set; }

        public string EventLogFolder { get; private set; }

        public static bool IsListening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>The event log entries the service wrote (files under EventLogFolder).</summary>
        public string EventLog()
        {
            return string.Join("\n", Directory.GetFiles(EventLogFolder, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
        }

        /// <summary>
        /// SIGTERM, as the ServiceController stand-in stops a service; throws if a port stays open.
        /// A process that closed its hosts but lingers (Mono's listener threads, see README) is killed.
        /// </summary>
        public void Stop()
        {
            var pid = ProcessId();
            if (pid == 0)
                throw new InvalidOperationException("The service was not running:\n" + EventLog());
            var ended = Signal(pid, "-TERM");
            var open = ports.Where(IsListening).ToList();
            if (open.Count > 0)
                throw new InvalidOperationException("Ports still open after SIGTERM: " + string.Join(", ", open));
            if (!ended)
                Signal(pid, "-KILL");
        }

        public void Dispose()
        {
            Kill();
        }

        /// <summary>A service that stopped itself in OnStart no longer answers SIGTERM under mono-service.</summary>
        private void Kill()
        {
            var pid = ProcessId();
            if (pid != 0 && !Signal(pid, "-TERM"))
                Signal(pid, "-KILL");
        }

        private static bool Signal(int pid, string signal)
        {
            using (var kill = Process.Start("kill", signal + " " + pid))
                kill.WaitForExit();
            return Wait(() => !Directory.Exists("/proc/" + pid), 30);
        }

        private int ProcessId()
        {
            int pid;
            return File.Exists(LockFile) && int.TryParse(File.ReadAllText(LockFile).Trim(), out pid) && Directory.Exists("/proc/" + pid) ? pid : 0;
        }

        public static bool Wait(Func<bool> condition, int seconds)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until)
                    return false;
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>SQL on this machine's database of that name as its owner, the role cylezo; gives the first column of the rows.</summary>
        public static List<object> Sql(string database, string sql, params object[] values)
        {
            // Not enlisted in the ambient transaction that Mono's WCF client leaves on the thread, which would keep its locks.
            var connection = "Server=127.0.0.1;Port=5432;Database=" + database + ";User Id=cylezo;Password=cylezo;Enlist=false";
            using (var db = new NpgsqlConnection(connection))
            using (var command = new NpgsqlCommand(sql, db))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i]);
                db.Open();
                var rows = new List<object>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(reader.GetValue(0));
                return rows;
            }
        }

        /// <summary>The database as create-db.sh leaves it: the schema and the seed data, nothing else.</summary>
        public static void ResetDatabase(string database)
        {
            var sql = Path.Combine(Root(), "projects", "CYLEZO", "DataAccess", "sql");
            Sql(database, "drop schema public cascade; create schema public;" + File.ReadAllText(Path.Combine(sql, "schema.sql")) + File.ReadAllText(Path.Combine(sql, "seed.sql")));
        }
    }
}
