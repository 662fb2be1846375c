using System.Net;
using System.Net.Sockets;
using ftp;

namespace ftpserver
{
	/// <summary>
	/// One client connected to an FtpServer: the control connection and the data address the
	/// client gave with PORT.
	/// </summary>
	public class FtpClientConnection : FtpConnection
	{
		internal IPEndPoint m_dataEndPoint;		// address of the client's data port (PORT), or null

		public FtpClientConnection(Ftp ftp, Socket socket, int bufferSize) : base(ftp, socket, bufferSize)
		{
			IPEndPoint remote = (IPEndPoint)socket.RemoteEndPoint;
			m_ipRemote = remote.Address.ToString();
			m_portRemote = remote.Port;
			m_ipLocal = ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
			m_dataEndPoint = null;
		}
	}
}
