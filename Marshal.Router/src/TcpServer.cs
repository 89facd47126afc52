/*
 * Listens on an address and port. On a background thread it accepts each TCP client, creates a new
 * instance of the given router type as an IRouter, hands it the client and the status callback,
 * and runs its Run method on its own STA thread. Close stops the listener, which ends the accept
 * loop, then aborts the wait thread and every client thread still alive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Marshal.Router
{
	public class TcpServer
	{
		private bool _closing;
		private TcpListener _serverSocket;
		/// <summary>
		/// The router type needs a parameterless constructor for Activator.CreateInstance and must
		/// implement IRouter; otherwise the accept loop throws and stops.
		/// </summary>
		private Type _type;
		private Thread _waitThread;
		private List<Thread> _clients = new List<Thread>();
		private ReportStatus _statusCB;
		public ReportStatus StatusCallback
		{
			get
			{
				return this._statusCB;
			}
			set
			{
				this._statusCB = value;
			}
		}
		/// <summary>
		/// On any failure the listener is stopped and the error is logged rather than thrown, so
		/// the object exists but accepts no connections.
		/// </summary>
		public TcpServer(string address, int port, Type routerType)
		{
			try
			{
				this._closing = false;
				this._type = routerType;
				this._serverSocket = new TcpListener(IPAddress.Parse(address), port);
				this._serverSocket.Start();
				this.ReportStatus("Tcp-listener started");
				this._waitThread = new Thread(new ThreadStart(this.WaitForClient));
				this._waitThread.Start();
				this.ReportStatus("Wait-thread started");
			}
			catch (Exception ex)
			{
				if (this._serverSocket != null)
				{
					this._serverSocket.Stop();
					this._serverSocket = null;
				}
				EventLogger.Log(ex.Message, EventLogEntryType.Error);
			}
		}
		public void Close()
		{
			try
			{
				// Set first, so the exception the blocked accept call raises when the listener
				// stops is not logged as an error.
				this._closing = true;
				this.ReportStatus("Closing...");
				try
				{
					if (this._serverSocket != null)
					{
						this._serverSocket.Stop();
					}
					this._serverSocket = null;
				}
				catch (Exception ex)
				{
					EventLogger.Log(string.Format("Stop sever socket: {0}", ex.Message), EventLogEntryType.Error);
				}
				try
				{
					if (this._waitThread != null)
					{
						this._waitThread.Abort();
						this._waitThread.Join();
						this._waitThread = null;
					}
				}
				catch (Exception ex)
				{
					EventLogger.Log(string.Format("Stop wait thread: {0}", ex.Message), EventLogEntryType.Error);
				}
				foreach (Thread clientThread in this._clients)
				{
					try
					{
						if (clientThread.IsAlive)
						{
							clientThread.Abort();
							clientThread.Join();
						}
					}
					catch (Exception ex)
					{
						EventLogger.Log(string.Format("Stop client thread: {0}", ex.Message), EventLogEntryType.Error);
					}
				}
				this._clients.Clear();
			}
			catch (Exception ex)
			{
				EventLogger.Log(string.Format("Close Tcp Server: {0}", ex.Message), EventLogEntryType.Error);
			}
			this.ReportStatus("Closed");
		}
		private void ReportStatus(string status)
		{
			if (this.StatusCallback != null)
			{
				this.StatusCallback(status);
			}
		}
		private void WaitForClient()
		{
			while (true)
			{
				try
				{
					TcpClient tcpClient = this._serverSocket.AcceptTcpClient();
					IRouter router = Activator.CreateInstance(this._type) as IRouter;
					router.Client = tcpClient;
					// The callback is copied at accept time, so a later change to StatusCallback
					// affects only clients accepted afterwards.
					router.StatusCallback = this.StatusCallback;
					Thread thread = new Thread(new ThreadStart(router.Run));
					thread.SetApartmentState(ApartmentState.STA);
					// On each accept, dead threads are dropped and a new list replaces _clients,
					// so the list holds only threads alive at that moment plus the new one.
					List<Thread> liveClients = new List<Thread>();
					foreach (Thread clientThread in this._clients)
					{
						if (clientThread.IsAlive)
						{
							liveClients.Add(clientThread);
						}
					}
					liveClients.Add(thread);
					this._clients = liveClients;
					thread.Start();
				}
				catch (Exception ex)
				{
					this.ReportStatus(ex.Message);
					if (!this._closing)
					{
						EventLogger.Log(string.Format("WaitForClient: {0}", ex.Message), EventLogEntryType.Error);
					}
					break;
				}
			}
		}
	}
}
