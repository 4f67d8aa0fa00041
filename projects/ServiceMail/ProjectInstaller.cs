/*
 * Registers the mail process as a Windows service that runs as LocalSystem and starts
 * automatically. Before uninstalling, it stops the running service. InitializeComponent creates
 * the process installer and the service installer and adds both to Installers. OnBeforeUninstall
 * finds the service by the name set there.
 */
using System.ServiceProcess;
using ServiceController = MonoService.ServiceController;
using System;
using System.Configuration.Install;
using System.ComponentModel;
using CYLEZO.GeneralUseLibrary;

namespace ServiceMail
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Required designer variable. 
        /// </summary>
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller;
        /// <summary>
        /// Only ever null in this class, so Dispose only passes through to the base.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A Running or Paused service is stopped, and the method waits up to 120 seconds for
        /// Stopped. If anything fails, an event asks for a manual stop. Uninstall still proceeds
        /// because the base call is in finally.
        /// </summary>
        protected override void OnBeforeUninstall(System.Collections.IDictionary savedState)
        {
            // Останавливаю сервис
            var controller = new ServiceController(serviceInstaller.ServiceName);

            try
            {
                if (controller.Status == ServiceControllerStatus.Running ||
                    controller.Status == ServiceControllerStatus.Paused)
                {
                    controller.Stop();

                    // Ожидание полной остановки сервиса
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(120));
                    // Reached only after a stop; on other paths the controller is left unclosed.
                    controller.Close();
                    
                }
            }
            catch (Exception ex)
            {
                CYLEZOEventLog.WriteErrorMessage(string.Format("Сервіс '{0}' не може бути зупинений. Необхідно зупинити сервіс вручну. Помилка: {1}", serviceInstaller.ServiceName, ex));
            }
            finally
            {
                base.OnBeforeUninstall(savedState);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
    	/// Required method for Designer support - do not modify 
    	/// the contents of this method with the code editor.
    	/// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();

            // 
            // serviceProcessInstaller1
            //
            // Если program не будет работать под локальным ситемным именем, то нужно установать его перед сборкой
            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;

            // 
            // serviceInstaller
            // 
            this.serviceInstaller.Description = "Поштовий сервіс СПЕД";
            this.serviceInstaller.DisplayName = "CYLEZO Transport Mail";

            // По этой строке Service находит файл для запуска
            this.serviceInstaller.ServiceName = "CYLEZOTransportMail";

            // 
            // serviceInstaller
            // 
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;

            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																					  this.serviceProcessInstaller1,
																					  this.serviceInstaller});
        }
        #endregion
    }
}
