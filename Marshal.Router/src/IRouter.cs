/*
 * A router exposes a settable TcpClient, a ReportStatus callback that takes status text, and a
 * parameterless Run method.
 */
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

using R2B.JSON;

using Marshal.Router.SQLParser;

namespace Marshal.Router
{
  public delegate void ReportStatus(string status);
  public interface IRouter
  {
    TcpClient       Client { get; set; }
    ReportStatus    StatusCallback { get; set; }

    void            Run();
  }
}//ns
