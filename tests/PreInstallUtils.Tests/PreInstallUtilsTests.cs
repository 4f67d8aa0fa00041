/*
 * Runs PreInstallUtils.exe under mono as a separate process, one command switch per run, and
 * checks its exit code, the files it rewrites, the compact database and its log. Each test
 * instance gets its own temporary folder, and TMPDIR points the program's temp path at that
 * folder, so SpedInstallLog.txt is written there and removed by Dispose. The exit codes the tests
 * expect are 0 for success, 1 when no connection can be made, 3 for a missing argument or file, 4
 * for the wrong number of commands, 5 when a script step fails, and 8 for another SQL error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace PreInstallUtils.Tests
{
    /// <summary>Runs PreInstallUtils.exe as the installer does, with its temp folder (and log) in a folder of its own.</summary>
    public class PreInstallUtilsTests : IDisposable
    {
        /// <summary>
        /// The program, the sample cylezoCompact.sdf and cylezoCompactUpdate.sql are all read from
        /// the test output folder.
        /// </summary>
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The "N" format gives a GUID without dashes, so each test instance has a folder of its
        /// own.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "piu-" + Guid.NewGuid().ToString("N"));

        public PreInstallUtilsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Gives an empty string before the program has written anything, so the Contains checks
        /// fail instead of throwing.
        /// </summary>
        private string Log => File.Exists(Path.Combine(dir, "SpedInstallLog.txt")) ? File.ReadAllText(Path.Combine(dir, "SpedInstallLog.txt")) : "";

        private string Write(string name, string text)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Each argument is wrapped in quotes, so a path containing spaces arrives as one argument.
        /// UseShellExecute must be false for EnvironmentVariables to apply.
        /// </summary>
        private Process Start(params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "PreInstallUtils.exe") + "\" "
                + string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            // On Unix, Path.GetTempPath reads TMPDIR, so the program's temp folder and log end up
            // in dir.
            psi.EnvironmentVariables["TMPDIR"] = dir;
            return Process.Start(psi);
        }

        private int Run(params string[] args)
        {
            // Waits for the program to end and returns its exit code. The process object is
            // disposed after the code is read.
            using (var process = Start(args))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Returns the first column of the first row. SQLite returns integers as long, which is why
        /// the assertions compare with 0L, 1L and 2L.
        /// </summary>
        private static object Query(string sdf, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + sdf))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void UpdateConfig_MergesShippedConfigIntoInstalledOne()
        {
            // The shipped file adds NewKey and StreamedBinding, changes NormalBinding's size and
            // points the mail endpoint at the streamed binding.
            var shipped = Write("new.config", @"<configuration>
  <connectionStrings><add name='CYLEZO.ServerHost' connectionString='net.tcp://localhost:8000' /></connectionStrings>
  <appSettings><add key='Interval' value='10' /><add key='NewKey' value='n' /></appSettings>
  <system.serviceModel>
    <bindings><netTcpBinding>
      <binding name='NormalBinding' maxReceivedMessageSize='100' />
      <binding name='StreamedBinding' transferMode='Streamed' maxReceivedMessageSize='999' />
    </netTcpBinding></bindings>
    <services><service name='ServiceMail.MailBusinessService'>
      <endpoint address='net.tcp://localhost:8000/MailBusinessService' binding='netTcpBinding' bindingConfiguration='StreamedBinding' />
    </service></services>
  </system.serviceModel>
</configuration>");
            // The installed file holds the site's own host and port, a different Interval, and
            // OldKey, which the shipped file no longer has.
            var installed = Write("ServiceMail.exe.config", @"<configuration>
  <connectionStrings><add name='CYLEZO.ServerHost' connectionString='net.tcp://server1:9000' /></connectionStrings>
  <appSettings><add key='Interval' value='30' /><add key='OldKey' value='o' /></appSettings>
  <system.serviceModel>
    <bindings><netTcpBinding><binding name='NormalBinding' maxReceivedMessageSize='50' /></netTcpBinding></bindings>
    <services><service name='ServiceMail.MailBusinessService'>
      <endpoint address='net.tcp://server1:9000/MailBusinessService' binding='netTcpBinding' bindingConfiguration='NormalBinding' />
    </service></services>
  </system.serviceModel>
</configuration>");

            Assert.Equal(0, Run("-updateConfig", "-newConfig=" + shipped, "-existingConfig=" + installed));

            var root = XDocument.Load(installed).Root;
            // Finds the single element whose name, key or address ends with the given text, which
            // lets an endpoint be found by the end of its address. It yields null when the element
            // lacks the requested attribute.
            string Attr(string element, string attribute, string name) => root.Descendants(element)
                .Single(e => ((string)e.Attribute("name") ?? (string)e.Attribute("key") ?? (string)e.Attribute("address")).EndsWith(name))
                .Attribute(attribute)?.Value;
            // Installed values stay, shipped entries are added, entries the new version dropped go.
            Assert.Equal("net.tcp://server1:9000", Attr("add", "connectionString", "CYLEZO.ServerHost"));
            Assert.Equal("30", Attr("add", "value", "Interval"));
            Assert.Equal("n", Attr("add", "value", "NewKey"));
            Assert.DoesNotContain(root.Descendants("add"), e => (string)e.Attribute("key") == "OldKey");
            // The mail endpoint gets the streamed binding; bindings take the shipped attribute values.
            Assert.Equal("StreamedBinding", Attr("endpoint", "bindingConfiguration", "MailBusinessService"));
            // The endpoint's address keeps the installed host and port, even though its binding
            // configuration comes from the shipped file.
            Assert.Equal("net.tcp://server1:9000/MailBusinessService", Attr("endpoint", "address", "MailBusinessService"));
            // The shipped value of 100 replaces the installed 50.
            Assert.Equal("100", Attr("binding", "maxReceivedMessageSize", "NormalBinding"));
            Assert.Equal("Streamed", Attr("binding", "transferMode", "StreamedBinding"));

            // No installed config: nothing to merge. No shipped config: exit 3 and a line in the log.
            Assert.Equal(0, Run("-updateConfig", "-newConfig=" + shipped, "-existingConfig=" + Path.Combine(dir, "none.config")));
            // When there is no installed config, none is created.
            Assert.False(File.Exists(Path.Combine(dir, "none.config")));
            Assert.Equal(3, Run("-updateConfig", "-newConfig=" + Path.Combine(dir, "gone.config"), "-existingConfig=" + installed));
            // A missing shipped config ends with exit code 3.
            Assert.Contains("FileNotFoundException", Log);
        }

        [Fact]
        public void UpdateOptions_TurnsAppSettingsIntoPrefixedOptions()
        {
            var options = Write("OptionsMail.xml", @"<configuration><appSettings>
  <add key='CYLEZO.Options.MailOptions.Interval' value='15' />
  <add key='CYLEZO.Options.MailOptions.SmtpServer' value='127.0.0.1' />
</appSettings></configuration>");

            // The prefix picks which part of each key is kept.
            Assert.Equal(0, Run("-updateOptions", "-optionsFile=" + options, "-optionsPrefix=MailOptions"));

            var root = XDocument.Load(options).Root;
            // The appSettings block is removed. Each key loses everything before the prefix and
            // becomes an element with a value attribute. For example,
            // "CYLEZO.Options.MailOptions.Interval" with value 15 becomes the element
            // MailOptions.Interval with value="15".
            Assert.Null(root.Element("appSettings"));
            Assert.Equal("15", root.Element("MailOptions.Interval").Attribute("value").Value);
            Assert.Equal("127.0.0.1", root.Element("MailOptions.SmtpServer").Attribute("value").Value);
        }

        [Fact]
        public void UpdateConnectionStr_RewritesServiceConfig()
        {
            // Only the connection string entry with this name is rewritten.
            const string name = "CYLEZO.EssentialDataLayer.Properties.Settings.CYLEZOConnectionString";
            // The -newConfigFile switch is given the folder. An empty exe and its config are
            // placed there under the service's file names.
            Write("ServiceCYLEZO.exe", "");
            var config = Write("ServiceCYLEZO.exe.config", "<configuration><connectionStrings><add name='" + name
                + "' connectionString='old' /></connectionStrings></configuration>");

            Assert.Equal(0, Run("-updateConnectionStr", "-newConfigFile=" + dir, "-server=db1", "-user=sa", "-password=pw"));

            // The new string is built from the server, user and password switches, with the
            // catalog fixed to CYLEZO.
            Assert.Equal("Data Source=db1;Initial Catalog=CYLEZO;user id=sa;password=pw",
                XDocument.Load(config).Root.Descendants("add").Single(e => (string)e.Attribute("name") == name).Attribute("connectionString").Value);
        }

        [Fact]
        public void CompactDatabase_ConnectsAndCreatesFromFirstVersion()
        {
            // A copy is used, so each test starts from the unchanged sample database.
            var sdf = Path.Combine(dir, "cylezoCompact.sdf");
            File.Copy(Path.Combine(Bin, "cylezoCompact.sdf"), sdf);
            var script = Path.Combine(Bin, "cylezoCompactUpdate.sql");

            // For the compact database, -server carries the file path. A user and password must
            // still be given, as the missing-argument test shows.
            Assert.Equal(0, Run("-connection", "-server=" + sdf, "-user=u", "-password=p"));
            // A file that does not exist gives exit code 1 and the connection message in the log.
            Assert.Equal(1, Run("-connection", "-server=" + Path.Combine(dir, "none.sdf"), "-user=u", "-password=p"));
            Assert.Contains("Connection to the database can not be established", Log);

            // No Versions table yet, so the script runs from --version0, which records version 0.
            Assert.Equal(0, Run("-dbCreateCEObjects", "-server=" + sdf, "-user=u", "-password=p", "-script=" + script));
            // The count check below shows that the second run records no new version.
            Assert.Equal(0L, Query(sdf, "select max(VersionNumber) from Versions"));
            // Run again: nothing after version 0 to run.
            Assert.Equal(0, Run("-dbCreateCEObjects", "-server=" + sdf, "-user=u", "-password=p", "-script=" + script));
            Assert.Equal(1L, Query(sdf, "select count(*) from Versions"));
        }

        [Fact]
        public void CompactDatabase_UpdatesFromRecordedVersionAndRollsBackFailure()
        {
            var sdf = Path.Combine(dir, "cylezoCompact.sdf");
            File.Copy(Path.Combine(Bin, "cylezoCompact.sdf"), sdf);
            // The shipped script plus a version 1 step, which creates Notes and records itself in
            // Versions.
            var script = Write("update.sql", File.ReadAllText(Path.Combine(Bin, "cylezoCompactUpdate.sql")) + @"
--version1
create table Notes (NoteId int identity(1,1) primary key, Text nvarchar(100))
insert into Versions(VersionNumber, UpdateDate) values(1, GETDATE())
");
            // The first run applies version 0 and version 1.
            Assert.Equal(0, Run("-dbCreateCEObjects", "-server=" + sdf, "-user=u", "-password=p", "-script=" + script));
            // The second run starts after the recorded version 1 and finds no further step, which
            // leaves exactly two rows in Versions.
            Assert.Equal(0, Run("-dbCreateCEObjects", "-server=" + sdf, "-user=u", "-password=p", "-script=" + script));
            Assert.Equal(1L, Query(sdf, "select max(VersionNumber) from Versions"));
            Assert.Equal(2L, Query(sdf, "select count(*) from Versions"));
            // Notes exists and is still empty.
            Assert.Equal(0L, Query(sdf, "select count(*) from Notes"));

            // A failing statement in version 2 undoes the whole step: exit 5, the error in the log.
            File.AppendAllText(script, "--version2\ninsert into Notes(Text) values('x')\ninsert into Missing values(1)\n");
            // Version 2 inserts a row and then fails on a table that does not exist. The
            // rolled-back step leaves Notes empty and the recorded version at 1.
            Assert.Equal(5, Run("-dbCreateCEObjects", "-server=" + sdf, "-user=u", "-password=p", "-script=" + script));
            Assert.Equal(0L, Query(sdf, "select count(*) from Notes"));
            Assert.Equal(1L, Query(sdf, "select max(VersionNumber) from Versions"));
            Assert.Contains("SqlCeException", Log);
        }

        [Fact]
        public void SqlServerCommands_FailWithoutServer()
        {
            // Port 0 makes the system pick a free port. Stopping the listener right away leaves
            // that port with nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // "host,port" is the SqlClient form for a server on a given port.
            var server = "-server=127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Each waits out SqlClient's connect timeout; they run one after the other, since both
            // append to the same log file.
            Assert.Equal(1, Run("-connection", server, "-user=sa", "-password=secret"));
            // Mono's SqlException has Number 0 here, which the program reports as another SQL error.
            Assert.Equal(8, Run("-dbExists", server, "-user=sa", "-password=secret"));
            Assert.Contains("exception error number", Log);
            // The password appears in the log only masked, never in plain text.
            Assert.Contains("password-***", Log);
            Assert.DoesNotContain("secret", Log);
        }

        [Fact]
        public void WrongArguments_GiveExitCodes4And3()
        {
            // No command at all gives 4.
            Assert.Equal(4, Run());
            // Two commands together also give 4.
            Assert.Equal(4, Run("-connection", "-dbExists", "-server=x.sdf", "-user=u", "-password=p"));
            // A missing password gives 3 and a KeyNotFoundException in the log.
            Assert.Equal(3, Run("-connection", "-server=x.sdf", "-user=u"));
            // Creating the compact objects without -script gives 3.
            Assert.Equal(3, Run("-dbCreateCEObjects", "-server=x.sdf", "-user=u", "-password=p"));

            var log = Log;
            Assert.Contains("At least one command should be specified!", log);
            Assert.Contains("Only one command can be specified!", log);
            Assert.Contains("KeyNotFoundException", log);
            Assert.Contains("'script' argument should be specified", log);
        }
    }
}
