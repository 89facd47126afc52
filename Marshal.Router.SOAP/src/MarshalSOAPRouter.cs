/*
 * A Windows service that starts a TcpServer on a configured host and port, passing it the
 * SOAPRouter type, and closes that server when the service stops. Start parameters can override
 * the configured address and port.
 */
using System.Diagnostics;
using System.ServiceProcess;
using System;
using Marshal.Router.SOAP.Properties;

namespace Marshal.Router.SOAP
{
    public class MarshalSOAPRouter : ServiceBase
    {
        /// <summary>
        /// Null before OnStart runs and again after OnStop.
        /// </summary>
        private TcpServer _tcpServer;
        private System.ComponentModel.IContainer components;

        public MarshalSOAPRouter()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                var hostname = Settings.Default.TCPServerAddress;
                var port = Settings.Default.TCPServerPort;

                if(args != null)
                {
                    // Stopping one short of the end means a flag in the last position, with no
                    // value after it, is ignored. ++i consumes the value so it is not read as a
                    // flag; for example, "-p 9000" sets port 9000 and keeps the configured host.
                    for (int i = 0; i < args.Length - 1; i++)
                    {
                        if(string.Compare(args[i], "-h", true) == 0)
                        {
                            hostname = args[++i];
                            continue;
                        }

                        if (string.Compare(args[i], "-p", true) == 0)
                        {
                            // A non-numeric port makes Convert.ToInt32 throw; the catch logs it
                            // and rethrows, so the service fails to start.
                            port = Convert.ToInt32(args[++i]);
                            continue;
                        }
                    }
                }

                _tcpServer = new TcpServer(hostname, port, typeof(SOAPRouter));

                EventLogger.Log("Connection socket created: host <" + hostname + ">, port <" + port.ToString() + ">", EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                EventLogger.Log(ex.Message, EventLogEntryType.Error);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                // Errors while closing are logged but not rethrown, so OnStop itself does not
                // fail.
                if(_tcpServer != null)
                {
                    _tcpServer.Close();
                }

                _tcpServer = null;
            }
            catch (Exception ex)
            {
                EventLogger.Log(ex.Message, EventLogEntryType.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Marshal SOAP Router";
        }
    }
}
