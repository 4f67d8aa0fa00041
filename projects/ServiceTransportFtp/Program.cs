/*
 * Entry point that hands one ServiceTransportFtp instance to the service runtime through
 * ServiceBase.Run.
 */
using System.ServiceProcess;

namespace ServiceTransportFtp
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new ServiceTransportFtp() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
