/*
 * Windows service that hosts MailBusinessService as a WCF endpoint and polls an incoming mailbox
 * on a background thread. OnStart waits for the main server service and fetches service addresses
 * from the server. It then sets a session id, opens the host, publishes the IsOurMessage subject
 * filter, and only then starts the scan thread. Each pass of the thread checks the server's status
 * and fetches mail only while it runs. The static filter is shared with
 * MailBusinessService.GetMail.
 */
using System.Collections.Generic;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using CYLEZO.BussinesService;
using CYLEZO.ClientService;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using CYLEZO.TransportAccess.Mail;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using ServiceController = MonoService.ServiceController;
using System.Linq;


namespace ServiceMail
{
    public class ServiceMail : System.ServiceProcess.ServiceBase
    {

        #region Fields

        private ServiceHost serviceHost;

        private readonly MailOptions mailOptions = MailOptions.LoadConfig();

        private Thread scanThread;

	    /// <summary>
	    /// Looked up by display name and polled both by OnStart and by every scan pass.
	    /// </summary>
	    private readonly ServiceController mainService;

        /// <summary>
        /// Subject filter written once in OnStart and read by GetMail on the scan thread.
        /// </summary>
        internal static Func<string, bool> IsOurMessage;

        #endregion        

        private System.ComponentModel.IContainer components = null;//Requaired designer variable.

        public ServiceMail()
        {
            //Required for Windows.Forms ClassDesigner support
            InitializeComponent();
            mainService = new ServiceController("CYLEZO Server online");
        }

        protected override void OnStart(string[] args)
        {
            //ожидаем запуск сервиса-сервера и таймер: 1 минута
            var counter = 60;
            // With counter 60 and one-second sleeps, this waits at most about a minute. Startup
            // continues even if the server never reaches Running.
            while (mainService.Status != ServiceControllerStatus.Running && counter-- > 0)
            {
                System.Threading.Thread.Sleep(1000); // wait a second
                mainService.Refresh();
            }

            //запрашиваем шлюз с сервера
            HighUsageServerVariable.AdressServices = FileUploadClient.GetComponents(ConfigurationManager.ConnectionStrings["CYLEZO.ServerHost"].ConnectionString + "/FileUploadBusinessService");

            //генерим sessionID
		    HighUsageClientVariable.CurrentSessionId = SessionId.GenerateSessionId();

		    serviceHost = new ServiceHost(typeof(MailBusinessService));
            // Mono's host does not apply the behaviour attributes of the service class ([ErrorHandler]) by itself.
            foreach (var behavior in typeof(MailBusinessService).GetCustomAttributes(true).OfType<IServiceBehavior>().Where(b => !serviceHost.Description.Behaviors.Contains(b.GetType())))
                serviceHost.Description.Behaviors.Add(behavior);
					
            // A failed open is logged and a stop is requested, but the rest of OnStart still runs.
            try
            {
                serviceHost.Open();
            }
            catch (Exception ex)
            {
                ServiceFunctions.WriteEventToLog("Помилка при старті поштового сервіса СПЕД:\n" + ex, EventLogEntryType.Error);
                this.Stop();
            }
			
			var curServerOptions = ServerOptions.LoadConfig();
            var ourExtensions = new List<string>{ curServerOptions.ExtentionNotification, curServerOptions.ExtentionSystemMessage, curServerOptions.ExtentionTicket , curServerOptions.ExtentionTransportMessage };
        	// A subject matches when it contains a dot followed by any of the four configured
        	// extensions anywhere in it. For example, with extension "abc", "x.abc.zip" matches.
        	var isOurMessage = new Func<string, bool>(subject => ourExtensions.Count(e => subject.Contains("." + e)) != 0);
		    IsOurMessage = isOurMessage;
			
            var mail = new MailStructure
            {
                Username = mailOptions.InputLogin,
                Password = mailOptions.InputPassword,
                UseImap4 = mailOptions.IsIMAP4,
                Host = mailOptions.InputHost,
                Port = mailOptions.InputPort,
                UseSsl = mailOptions.IsInputSSL
            };
			
            // The thread is started last so IsOurMessage is already set.
            // A background thread, so that the process ends when the service stops.
            scanThread = new Thread(ScanMail) { IsBackground = true };
            // The structure is passed as an object and cast back in ScanMail.
            scanThread.Start(mail);
        }

        protected override void OnStop()
        {
            // Closes only the host; the scan thread is a background thread and is not stopped
            // here.
            if (serviceHost.State == CommunicationState.Opened)
                serviceHost.Close();
        }

        /// <summary>
        /// Сканування почти.
        /// </summary>
        private void ScanMail(object receiveMailStruct)
        {
            var strut = receiveMailStruct as MailStructure;

            if (strut == null)
                ServiceFunctions.WriteEventToLog("Структура даних для прийняття поштових повідомлень має невірний формат.", EventLogEntryType.Error);
            else
            {
                // A zero or negative interval disables polling and ends the thread at once.
                if (mailOptions.ScanInterval <= 0)
                    return;
                while (true)
                {
                    try
                    {
                        mainService.Refresh();
                        // While the server is not Running the pass does nothing, and the loop
                        // sleeps and tries again.
                        if (mainService.Status == ServiceControllerStatus.Running)
							MailBusinessService.GetMail(strut);                        
                    }
                    catch (InvalidOperationException)
                    { 
                        //зупинка сервера, виходимо із потока
                        break;
                    }

                    catch (Exception e)
                    {
                        // Errors go both to the event log and to the log service, and polling
                        // continues.
                        ServiceFunctions.WriteEventToLog(string.Format("{0}: {1}", e.Message, e), EventLogEntryType.Error);
                        LogClient.AddLogMessage(0, e.Message, e.ToString(), TypeLogMessage.WindowsService, null); 
                    }
                    finally
                    {
                        // Runs after every pass, including the breaking one. For example, an
                        // interval of 30 gives a 30000 ms sleep.
                        System.Threading.Thread.Sleep(mailOptions.ScanInterval*1000);
                    }
                }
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
            // 
            // ServiceMail
            //            
            this.ServiceName = "CYLEZO Transport Mail";
        }

        #endregion        
    }
}
