using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

// One test at a time: the event log test points Mono's event log at a folder of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Marshal.Router.Tests
{
	/// <summary>
	/// A Marshal client as the README describes one: one request line, reply lines up to the
	/// blank line.
	/// </summary>
	public static class Net
	{
		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static List<string> Ask(int port, string request)
		{
			using (TcpClient client = new TcpClient("127.0.0.1", port))
			{
				NetworkStream stream = client.GetStream();
				byte[] line = new UTF8Encoding(false).GetBytes(request + "\n");
				stream.Write(line, 0, line.Length);
				client.Client.Shutdown(SocketShutdown.Send);
				StreamReader reader = new StreamReader(stream, Encoding.UTF8);
				List<string> lines = new List<string>();
				for (string reply = reader.ReadLine(); !string.IsNullOrEmpty(reply); reply = reader.ReadLine())
				{
					lines.Add(reply);
				}
				return lines;
			}
		}
	}
}
