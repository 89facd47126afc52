/*
 * Entry point that hands the router service to the Windows service control manager.
 */
using System.ServiceProcess;

namespace Marshal.Router.SOAP
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[]
			{
				new MarshalSOAPRouter()
			});
		}
	}
}
