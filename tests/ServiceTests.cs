/*
 * Tests the Windows service wrapper and the TcpServer that hosts SOAPRouter, talking to both over
 * loopback through Net. Each test takes a free port and closes the server in finally, so the port
 * is released even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using Marshal.Router.SOAP;
using Xunit;

namespace Marshal.Router.Tests
{
	public class ServiceTests
	{
		/// <summary>
		/// OnStart and OnStop are protected on ServiceBase, hence the reflection. A string[]
		/// argument must be wrapped in object[] so that params passes it as the single argument.
		/// </summary>
		private static void Call(ServiceBase service, string method, params object[] args)
		{
			typeof(ServiceBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
		}

		[Fact]
		public void StartListensOnTheGivenPortAndStopClosesIt()
		{
			int port = Net.FreePort();
			MarshalSOAPRouter service = new MarshalSOAPRouter();
			Call(service, "OnStart", new object[] { new string[] { "-h", "127.0.0.1", "-p", port.ToString() } });
			try
			{
				Assert.Equal(new[] { "up" }, Net.Ask(port, "{\"echo\":\"up\"}"));
			}
			finally
			{
				Call(service, "OnStop");
			}
			// Once the service has stopped, nothing listens on the port, so connecting must be
			// refused.
			Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port).Close());
		}

		[Fact]
		public void InstallUtilRunsTheServiceInstaller()
		{
			string exe = new Uri(typeof(ProjectInstaller).Assembly.CodeBase).LocalPath;
			// Runs installutil from a fixed Mono path inside the assembly's folder, and expects
			// OnAfterInstall in its output.
			ProcessStartInfo start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe " + Path.GetFileName(exe))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = Path.GetDirectoryName(exe)
			};
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
				Assert.Contains("OnAfterInstall", output);
			}
		}

		[Fact]
		public void EchoAnswersTheTextAndABlankLine()
		{
			int port = Net.FreePort();
			TcpServer server = new TcpServer("127.0.0.1", port, typeof(SOAPRouter));
			try
			{
				Assert.Equal(new[] { "hi" }, Net.Ask(port, "{\"echo\":\"hi\"}"));
			}
			finally
			{
				server.Close();
			}
		}

		[Fact]
		public void ServesClientsAtOnceAndCloseEndsThemAll()
		{
			int port = Net.FreePort();
			TcpServer server = new TcpServer("127.0.0.1", port, typeof(SOAPRouter));
			// The idle client never sends anything, yet the second client is answered, so clients
			// are not served one after another.
			using (TcpClient idle = new TcpClient("127.0.0.1", port))
			{
				// The first client has sent nothing, and the second is answered all the same.
				Assert.Equal(new[] { "second" }, Net.Ask(port, "{\"echo\":\"second\"}"));
				server.Close();
				// The timeout turns a hang into a failure. A read of 0 bytes shows that Close also
				// ended the idle connection.
				idle.ReceiveTimeout = 5000;
				Assert.Equal(0, idle.GetStream().Read(new byte[1], 0, 1));
			}
			Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port).Close());
		}

		[Fact]
		public void ARequestThatIsNotJsonIsDroppedAndTheServerGoesOn()
		{
			int port = Net.FreePort();
			TcpServer server = new TcpServer("127.0.0.1", port, typeof(SOAPRouter));
			try
			{
				Assert.Empty(Net.Ask(port, "not json"));
				Assert.Equal(new[] { "again" }, Net.Ask(port, "{\"echo\":\"again\"}"));
			}
			finally
			{
				server.Close();
			}
		}
	}
}
