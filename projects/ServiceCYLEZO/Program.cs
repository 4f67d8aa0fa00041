/*
 * Entry point for the Windows service process: hands one ServiceCylezo instance to the service
 * control manager through ServiceBase.Run.
 */
using System.ServiceProcess;

namespace CYLEZO.Service
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            ServiceBase[] servicesToRun = new ServiceBase[]
                                              {
                                                  new ServiceCylezo() 
                                              };
            // Run blocks until the service stops.
            ServiceBase.Run(servicesToRun);
        }
    }
}
