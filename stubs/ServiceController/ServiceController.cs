// Stands in for System.ServiceProcess.ServiceController, which throws NotImplementedException on
// Mono under Linux. A service is a program that mono-service runs with a lock file in the temp
// folder named after the service without spaces ("/tmp/CYLEZOTransportMail.lock" for
// "CYLEZOTransportMail" or "CYLEZO Transport Mail"), given with "mono-service -l:<file>"; the
// file holds the process id. The service runs while that process lives. Stop sends it SIGTERM,
// which mono-service turns into OnStop; Start runs mono-service with the program named by the
// appSettings key of the same name in the caller's config.
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace MonoService
{
    public class ServiceController : IDisposable
    {
        private string serviceName;
        private string displayName;
        private ServiceControllerStatus? status;

        public ServiceController()
        {
        }

        public ServiceController(string name)
        {
            serviceName = name;
        }

        public string ServiceName
        {
            get { return serviceName ?? displayName; }
            set { serviceName = value; status = null; }
        }

        public string DisplayName
        {
            get { return displayName ?? serviceName; }
            set { displayName = value; status = null; }
        }

        private string Key
        {
            get { return (ServiceName ?? string.Empty).Replace(" ", string.Empty); }
        }

        private string LockFile
        {
            get { return Path.Combine(Path.GetTempPath(), Key + ".lock"); }
        }

        /// <summary>Read on first use and kept until Refresh, as the real class does.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (status == null)
                    status = ProcessId() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                return status.Value;
            }
        }

        public void Refresh()
        {
            status = null;
        }

        private int ProcessId()
        {
            int pid;
            try
            {
                if (!File.Exists(LockFile) || !int.TryParse(File.ReadAllText(LockFile).Trim(), out pid))
                    return 0;
            }
            catch (IOException)
            {
                return 0;
            }
            return Directory.Exists("/proc/" + pid) ? pid : 0;
        }

        public void Start()
        {
            // mono-service will not start while a lock file of a process that died is left behind.
            if (ProcessId() == 0 && File.Exists(LockFile))
                File.Delete(LockFile);
            var program = ConfigurationManager.AppSettings[Key];
            if (string.IsNullOrEmpty(program))
                throw new InvalidOperationException(string.Format("Cannot start service {0}: no program is configured for it", ServiceName));
            program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program);
            var start = new ProcessStartInfo("mono-service", string.Format("-l:\"{0}\" \"{1}\"", LockFile, program))
                            {
                                UseShellExecute = false,
                                WorkingDirectory = Path.GetDirectoryName(program)
                            };
            using (Process.Start(start))
            {
            }
            status = null;
        }

        public void Stop()
        {
            var pid = ProcessId();
            if (pid == 0)
                throw new InvalidOperationException(string.Format("Cannot stop service {0}: it is not running", ServiceName));
            using (var kill = Process.Start(new ProcessStartInfo("kill", "-TERM " + pid) { UseShellExecute = false }))
                kill.WaitForExit();
            status = null;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var until = DateTime.Now + timeout;
            while (true)
            {
                Refresh();
                if (Status == desiredStatus)
                    return;
                if (DateTime.Now >= until)
                    throw new System.ServiceProcess.TimeoutException(string.Format("Service {0} did not reach {1}", ServiceName, desiredStatus));
                Thread.Sleep(250);
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>The services whose lock files are in the temp folder.</summary>
        public static ServiceController[] GetServices()
        {
            return Directory.GetFiles(Path.GetTempPath(), "*.lock")
                .Select(file => new ServiceController(Path.GetFileNameWithoutExtension(file)))
                .ToArray();
        }
    }
}
