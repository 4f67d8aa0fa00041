/*
 * Runs the server as a Windows service named "CYLEZOServer". Unless the connection string names an
 * .sdf file, OnStart finds the database engine service and waits up to 60 seconds for it to run.
 * With "Initial Catalog" in the string that is SQL Server Express, then the default SQL Server
 * instance; otherwise it is the Oracle ORCL service. It then tries the database up to 21 times,
 * three seconds apart, and opens the server hosts only after it connects. A failed connection or
 * host start stops the service, and OnStop closes the hosts when they are open.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using ServiceController = MonoService.ServiceController;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.Service
{
    public class ServiceCylezo : ServiceBase
    {

        #region Variable declaration

        /// <summary>
        /// The one Server instance, created in the constructor and shared by OnStart and OnStop.
        /// </summary>
        private readonly Server server;
        private IContainer components = null;
        #endregion

        #region Constructor

        public ServiceCylezo()
        {
            InitializeComponent();
            server = new Server();
        }
        #endregion

        #region Service Methods

        /// <summary>
        /// Запуск сервісу (сервера)
        /// </summary>
        /// <param name="args">Argumens.</param>
        protected override void OnStart(string[] args)
        {
            // Lower-casing makes the match case-insensitive; an .sdf connection skips the
            // engine-service wait altogether.
            if (!server.ConnectionString.ToLower().Contains(".sdf")) 
            {
                var sc = ServiceController.GetServices();

                ServiceController serviceController;

                // Without "Initial Catalog", any other string is treated as Oracle.
                if (server.ConnectionString.ToLower().Contains("Initial Catalog".ToLower()))
                {
                    serviceController = sc.FirstOrDefault(s => s.ServiceName == "MSSQL$SQLEXPRESS");
                    if (serviceController == null)
                    {
                        serviceController = sc.FirstOrDefault(s => s.ServiceName == "MSSQLSERVER");
                    }
                }
                else
                {
                    serviceController = sc.FirstOrDefault(s => s.ServiceName == "OracleServiceORCL");
                }

                // If no matching service is found, start goes on to the connection attempts
                // without waiting.
                if (serviceController != null)
                {
                    var sum = 60;
                    // At most 60 polls one second apart, so about a minute before giving up.
                    while (serviceController.Status != ServiceControllerStatus.Running && sum-- > 0)
                    {
                        System.Threading.Thread.Sleep(1000);
                        serviceController.Refresh();
                    }
                    if (serviceController.Status != ServiceControllerStatus.Running)
                    {
                        CYLEZOEventLog.WriteErrorMessage("Неможливо запустити серверне застосування!\n" + 
                            "Неможливо запустити сервіс, який відповідає за роботу MS SQL SERVER.");
                        // Returns before any connection attempt is made.
                        return;
                    }
                }
            }

            // The condition stores each attempt's result in IsConnectedByToDataBase; with sum1 at
            // 20 the loop makes 21 attempts and 20 three-second sleeps, about 60 seconds in all.
            var sum1 = 20;
            while (!(server.IsConnectedByToDataBase = server.ConnectToDatabase()) && sum1-- > 0) System.Threading.Thread.Sleep(3000);

            if (!server.IsConnectedByToDataBase)
            {
                CYLEZOEventLog.WriteErrorMessage("Неможливо запустити серверне застосування!\n" + 
                    "Неможливо з'єднатися з базою даних.");
                Stop();
            }
            else
            {
                server.OpenServerHost();
                // StopedWithError is read right after OpenServerHost; when it is set, the service
                // stops itself.
                if (server.StopedWithError)
                    Stop();
            }
        }

        /// <summary>
        /// Зупинка сервісу (сервера)
        /// </summary>
        protected override void OnStop()
        {
            // Hosts are closed only when IsOpeningHosts reports true.
            if (server.IsOpeningHosts())
                server.HostsClose();
        }
        #endregion

        #region Clean up resources method.

        /// <summary>
        /// Звільнення системних ресурсів.
        /// </summary>
        /// <param name="disposing">Диспосінг.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Оголошення сервісу.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceName = "CYLEZOServer";
        }
        #endregion
    }
}
