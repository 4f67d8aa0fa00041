using System.ServiceProcess;

namespace ServiceMail
{
    static class Program
    {
        /// <summary>
        /// Головна точка входу для програми.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            // The process hosts only this mail service, and Run blocks until it stops.
            ServicesToRun = new ServiceBase[] { new ServiceMail() };

            // Запуск служб
            ServiceBase.Run(ServicesToRun);
        }

    }
}
