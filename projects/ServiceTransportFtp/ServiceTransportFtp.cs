using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using ServiceController = MonoService.ServiceController;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using CYLEZO.ClientService;
using CYLEZO.BussinesService;
using CYLEZO.GeneralUseLibrary;

namespace ServiceTransportFtp
{
    /// <summary>
    /// Сервіс транспортування ftp.
    /// Допомагає чекати на з'єднання з сервісом ядра і сканує ftp лише тоді,
    /// коли ядро працює.
    /// </summary>
    public partial class ServiceTransportFtp : ServiceBase
    {
        private Thread scanThread;
        private ServiceHost serviceHost;

        private readonly ServiceController mainService;
        private readonly CYLEZO.Options.FtpOptions ftpOptions = CYLEZO.Options.FtpOptions.LoadConfig();

        public ServiceTransportFtp()
        {
            InitializeComponent();
            mainService = new ServiceController("CYLEZO Server online");        
        }

        /// <summary>
        /// Waits up to 60 one-second polls for the core service, then continues even if it is not
        /// running. If the WCF host or the scan thread fails to start, the error is logged and the
        /// service stops.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Count watching for server launch
            int count = 60;

            // Waiting for corresponding server starting
            while (mainService.Status != ServiceControllerStatus.Running && count-- > 0)
            {
                Thread.Sleep(1000);
                mainService.Refresh();
            }
            HighUsageServerVariable.AdressServices = FileUploadClient.GetComponents(ConfigurationManager.ConnectionStrings["CYLEZO.ServerHost"].ConnectionString + "/FileUploadBusinessService");
            HighUsageClientVariable.CurrentSessionId = SessionId.GenerateSessionId();
            // Starting our webService
            serviceHost = new ServiceHost(typeof(FtpBusinessService));
            // Mono's host does not apply the behaviour attributes of the service class ([ErrorHandler]) by itself.
            foreach (var behavior in typeof(FtpBusinessService).GetCustomAttributes(true).OfType<IServiceBehavior>().Where(b => !serviceHost.Description.Behaviors.Contains(b.GetType())))
                serviceHost.Description.Behaviors.Add(behavior);
            try
            {
                serviceHost.Open();

                // A background thread, so that the process ends when the service stops.
                scanThread = new Thread(ScanFtp) { IsBackground = true };
                scanThread.Start();
            }
            catch (Exception ex)
            {
                CYLEZO.Options.ServiceFunctions.WriteEventToLog("Помилка під час запуску транспортного сервіса ftp:\n" + ex, EventLogEntryType.Error);
                Stop();
            }
        }

        /// <summary>
        /// Only the WCF host is closed here.
        /// </summary>
        protected override void OnStop()
        {
            if (serviceHost.State == CommunicationState.Opened)
                serviceHost.Close();
        }

        /// <summary>
        /// Endless scan loop. The sleep runs after every pass, including failed ones. For example,
        /// TimerFtp = 300 gives five minutes between the end of one pass and the start of the next.
        /// </summary>
        private void ScanFtp()
        {
            // Якщо час сканування не більше 0 секунд, то операція не має виконуватись.
            // В такому випадку потік виходить.
            if (ftpOptions.TimerFtp <= 0)
                return;

            while (true)
            {
                try
                {
                    mainService.Refresh();
                    // Files are fetched only while the core service reports Running.
                    if (mainService.Status == ServiceControllerStatus.Running)
                        FtpBusinessService.GetFiles();
                }
                catch (InvalidOperationException ex)
                {
                    // InvalidOperationException goes only to the Windows event log. Other errors
                    // also go to LogClient.
                    CYLEZO.Options.ServiceFunctions.WriteEventToLog(String.Format("{0}: {1}", ex.Message, ex), EventLogEntryType.Error);
                }
                catch(Exception ex)
                {
                    CYLEZO.Options.ServiceFunctions.WriteEventToLog(String.Format("{0}: {1}", ex.Message, ex), EventLogEntryType.Error);
                    LogClient.AddLogMessage(0, ex.Message, ex.ToString(), TypeLogMessage.Error,null);
                }
                finally
                {
                    Thread.Sleep(ftpOptions.TimerFtp * 1000);
                }
            }
        }
    }
}
