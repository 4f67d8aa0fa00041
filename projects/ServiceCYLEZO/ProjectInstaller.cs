/*
 * Registers the service with installer tools. One installer gives it an automatic start and the
 * display and service name "CYLEZO Server online", and the other runs the process as LocalSystem.
 * Before uninstalling, a running or paused service is stopped and awaited for up to 120 seconds.
 * Any failure is only logged, and the base uninstall still runs.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using ServiceController = MonoService.ServiceController;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.Service
{
    /// <summary>
    /// RunInstaller(true) makes installer tools such as InstallUtil pick up this class.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceInstaller serviceInstaller1;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private IContainer components = null;

        /// <summary>
        /// Установщик. Производит стандартную установку
        /// необходимую для запуска сервиса.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Останавливает работающий сервис перед
        /// удалением сервиса.
        /// </summary>
        /// <param name="savedState">Savedstate IDictionary.</param>
        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            var serviceController = new ServiceController(serviceInstaller1.ServiceName);

            try
            {
                // A stopped or pending service is left alone, and the uninstall goes straight on.
                if (serviceController.Status == ServiceControllerStatus.Running
                 || serviceController.Status == ServiceControllerStatus.Paused)
                {
                    serviceController.Stop();
                    // The TimeSpan arguments are days, hours, minutes and seconds, so this waits
                    // 120 seconds.
                    serviceController.WaitForStatus(
                        ServiceControllerStatus.Stopped,
                        new TimeSpan(0, 0, 0, 120));
                    serviceController.Close();
                }
            }
            catch(Exception e)
            {
                // Logging instead of rethrowing keeps the uninstall going; the message asks for a
                // manual stop and includes the exception.
                CYLEZOEventLog.WriteErrorMessage(string.Format("Сервіс '{0}' не може бути зупинений. " +
                    "Необхідно зупинити сервіс вручну. Помилка: {1}", serviceInstaller1.ServiceName, e));
            }
            finally
            {
                // Runs whether stopping succeeded, failed or was skipped.
                base.OnBeforeUninstall(savedState);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceInstaller1 = new ServiceInstaller();
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();

            this.serviceInstaller1.Description = "Сервер СПЕД";
            this.serviceInstaller1.DisplayName = "CYLEZO Server online";
            this.serviceInstaller1.ServiceName = "CYLEZO Server online";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;

            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;

            this.Installers.AddRange(
                new Installer[] {
                    this.serviceInstaller1,
                    this.serviceProcessInstaller1			});
        }

        #endregion
    }
}
