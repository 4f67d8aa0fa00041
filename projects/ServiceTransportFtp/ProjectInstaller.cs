/*
 * Marks the FTP transport service's installer for installer tools and, when the service is
 * uninstalled, stops it first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using ServiceController = MonoService.ServiceController;
using CYLEZO.GeneralUseLibrary;

namespace ServiceTransportFtp
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stops a running or paused service before removal, waiting up to 120 seconds. A failure
        /// is only logged, and base.OnBeforeUninstall still runs, so the uninstall continues.
        /// </summary>
        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            // ServiceController here is the MonoService type aliased above, while the status
            // values it is compared with come from System.ServiceProcess.
            var serviceController = new ServiceController(serviceInstaller1.ServiceName);
            try
            {
                // A service that is stopped, starting or stopping is left alone, so nothing is
                // stopped or awaited.
                if (serviceController.Status == ServiceControllerStatus.Running || serviceController.Status == ServiceControllerStatus.Paused)
                {
                    serviceController.Stop();
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 0, 120));
                    serviceController.Close();
                }
            }
            catch (Exception ex)
            {
                // The Ukrainian message names the service, asks for it to be stopped by hand and
                // appends the exception text.
                CYLEZOEventLog.WriteErrorMessage(String.Format("Сервіс '{0}' не може бути зупинений. Необхідно зупинити сервіс вручну. Помилка: {1}", serviceInstaller1.ServiceName, ex));
            }
            finally
            {
                base.OnBeforeUninstall(savedState);
            }
        }
    }
}
