// Stand-in for the web services that Marshal SOAP Router calls: serves the Orders sample service
// until the process is ended.
using System;
using System.Threading;

namespace OrdersService
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: mono OrdersService.exe http://127.0.0.1:8090/Orders.asmx http://127.0.0.1:8091/Orders.svc");
				Environment.Exit(2);
			}
			using (new OrdersHost(args[0], args[1]))
			{
				Console.WriteLine("Serving " + args[0] + " and " + args[1]);
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
