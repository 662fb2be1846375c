using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ftp;

namespace ftpserver
{
	/// <summary>
	/// The server side of the ftp library: listens on a port and keeps one FtpClientConnection per
	/// client. As an FTP server it answers the commands FtpClient sends (USER, PASS, TYPE, PORT,
	/// LIST, NLST, RETR, STOR, PWD, ABOR, QUIT); files are read and written relative to the
	/// working directory, data connections are made to the address given with PORT (active mode).
	/// With UseAsTcpIpOnly every received chunk goes unchanged to the events and the hook.
	/// </summary>
	public class FtpServer : Ftp
	{
		private ArrayList m_connectionList;		// FtpClientConnection, one per connected client

		/// <summary>
		/// The connected clients (FtpClientConnection).
		/// </summary>
		public ArrayList ConnectionList
		{
			get { return m_connectionList; }
		}

		public FtpServer()
		{
			m_connectionList = ArrayList.Synchronized(new ArrayList());
			m_sleepReceive = 10;
			m_user = null;			// no Secure: every login is accepted
			m_passwrd = null;
		}

		public override void Dispose()
		{
			Close(false);
			base.Dispose();
		}

		/// <summary>
		/// Sets the user and password that a login must give.
		/// </summary>
		public void Secure(string user, string password)
		{
			m_user = user;
			m_passwrd = password;
		}

		/// <summary>
		/// Listens for clients on portLocal (all local addresses); portRemote is only kept for the log.
		/// </summary>
		public FTP_ERR Listen(int portRemote, int portLocal)
		{
			if (m_socketListen != null)
			{
				return Error(null, FTP_ERR.ALREADY_LISTENING, "Already listening on port " + m_portCtrlLocal, null);
			}
			try
			{
				m_portCtrlRemote = portRemote;
				m_b_disConnect = false;
				m_ipAddrLocal = IPAddress.Parse(IP_ALL);
				m_ipEndLocal = new IPEndPoint(m_ipAddrLocal, portLocal);
				Socket listen = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				listen.Bind(m_ipEndLocal);
				listen.Listen(10);
				m_portCtrlLocal = ((IPEndPoint)listen.LocalEndPoint).Port;
				m_socketListen = listen;
				FtpEvent(null, FTP_EVENT_TYPE.MESSAGE, "Listening on port " + m_portCtrlLocal);
				listen.BeginAccept(new AsyncCallback(callbackAccept), listen);
			}
			catch (Exception e)
			{
				if (m_socketListen != null) m_socketListen.Close();
				m_socketListen = null;
				return Error(null, FTP_ERR.SOCKET, "Error listening on port " + portLocal, e);
			}
			return FTP_ERR.OK;
		}

		private void callbackAccept(IAsyncResult ar)
		{
			Socket listen = (Socket)ar.AsyncState;
			FtpClientConnection connection = null;
			// A closed listening socket ends the accepting.
			if (listen != m_socketListen) return;
			try
			{
				connection = new FtpClientConnection(this, listen.EndAccept(ar), m_bufferSize);
				connection.Encoding = m_encoding;
				m_connectionList.Add(connection);
				FtpEvent(connection, FTP_EVENT_TYPE.MESSAGE, "Client connected");
				StateCtrlChange(connection, FTP_STATE_CTRL.CONNECTED);
				if (!m_b_useAsTcpIPOnly)
				{
					Command(connection, MSG_BANNER + " Service ready");
				}
				connection.StartReceiving();
			}
			catch (Exception e)
			{
				if (listen != m_socketListen) return;
				Error(connection, FTP_ERR.SOCKET, "Error accepting a client", e);
			}
			try
			{
				listen.BeginAccept(new AsyncCallback(callbackAccept), listen);
			}
			catch (Exception e)
			{
				if (listen == m_socketListen) Error(null, FTP_ERR.SOCKET, "Error accepting clients", e);
			}
		}

		/// <summary>
		/// Stops listening and closes every connection.
		/// </summary>
		public FTP_ERR Close()
		{
			return Close(false);
		}

		/// <summary>
		/// Stops listening and closes every connection; with b_wait4ReceiveThread each receive
		/// thread gets up to 2000 ms to end.
		/// </summary>
		public FTP_ERR Close(bool b_wait4ReceiveThread)
		{
			m_err = FTP_ERR.OK;
			try
			{
				Socket listen = m_socketListen;
				m_socketListen = null;
				if (listen != null)
				{
					listen.Close();
					FtpEvent(null, FTP_EVENT_TYPE.MESSAGE, "Stopped listening on port " + m_portCtrlLocal);
				}
				foreach (FtpClientConnection connection in m_connectionList.ToArray())
				{
					Thread thread = connection.ThreadReceive;
					Close(connection);
					if (b_wait4ReceiveThread && thread != null && thread != Thread.CurrentThread)
					{
						thread.Join(2000);
					}
				}
			}
			catch (Exception e)
			{
				return Error(null, FTP_ERR.UNKNOWN, "Error closing the server", e);
			}
			return m_err;
		}

		public override FTP_ERR Close(FtpConnection connection)
		{
			return Close(connection, null);
		}

		/// <summary>
		/// Sends message (when not null) to the client, then closes its connection.
		/// </summary>
		public FTP_ERR Close(FtpConnection connection, string message)
		{
			try
			{
				if (connection == null || !m_connectionList.Contains(connection)) return FTP_ERR.OK;
				if (message != null)
				{
					Command(connection, message);
				}
				// Closed once, also when the receive thread and a caller close it at the same time.
				lock (m_connectionList.SyncRoot)
				{
					if (!m_connectionList.Contains(connection)) return FTP_ERR.OK;
					m_connectionList.Remove(connection);
				}
				connection.Alive = false;
				if (connection.Socket != null)
				{
					try
					{
						connection.Socket.Shutdown(SocketShutdown.Both);
					}
					catch {}
					connection.Socket.Close();
				}
				connection.Dispose();
				FtpEvent(connection, FTP_EVENT_TYPE.MESSAGE, "Connection closed");
				StateCtrlChange(connection, FTP_STATE_CTRL.CLOSE);
			}
			catch (Exception e)
			{
				return Error(connection, FTP_ERR.UNKNOWN, "Error closing a connection", e);
			}
			return FTP_ERR.OK;
		}

		public override void LostConnection(FtpConnection connection, bool b_safe2Remove)
		{
			Close(connection);
		}

		/// <summary>
		/// Sends send to every connected client (in FTP mode as one line).
		/// </summary>
		public FTP_ERR Command(string send)
		{
			object[] connections = m_connectionList.ToArray();
			if (connections.Length == 0)
			{
				return Error(null, FTP_ERR.DISCONNECTED, "No client is connected", null);
			}
			FTP_ERR err = FTP_ERR.OK;
			foreach (FtpClientConnection connection in connections)
			{
				if (Command(connection, send) != FTP_ERR.OK) err = m_err;
			}
			return err;
		}

		/// <summary>
		/// Sends send to the client with this ConnectionID.
		/// </summary>
		public FTP_ERR Command(string connectionID, string send)
		{
			foreach (FtpClientConnection connection in m_connectionList.ToArray())
			{
				if (connection.ConnectionID == connectionID)
				{
					return Command(connection, send);
				}
			}
			return Error(null, FTP_ERR.DISCONNECTED, "No client with connection '" + connectionID + "'", null);
		}

		private FTP_ERR Command(FtpConnection connection, string send)
		{
			FtpEvent(connection, FTP_EVENT_TYPE.SEND, send);
			if (!connection.Send(Encode(m_encoding, m_b_useAsTcpIPOnly ? send : send + "\r\n")))
			{
				return Error(connection, FTP_ERR.SOCKET, "Error sending to client", null);
			}
			return FTP_ERR.OK;
		}

		/// <summary>
		/// Answers one FTP command line of a client.
		/// </summary>
		public override bool ProcessCommand(FtpConnection connection, string command)
		{
			FtpClientConnection client = (FtpClientConnection)connection;
			try
			{
				int space = command.IndexOf(' ');
				string cmd = (space < 0 ? command : command.Substring(0, space)).ToUpper();
				string arg = (space < 0 ? "" : command.Substring(space + 1));

				switch (cmd)
				{
					case CMD_USER:
						client.LoggedIn = false;
						client.LoginUser = arg;
						Command(client, MSG_PASSREQUIRED + " Password required for " + arg);
						return true;
					case CMD_PASS:
						if (m_user == null || (m_user == client.LoginUser && m_passwrd == arg))
						{
							client.LoginPassword = arg;
							client.LoggedIn = true;
							Command(client, MSG_LOGGED + " User " + client.LoginUser + " logged in");
							StateCtrlChange(client, FTP_STATE_CTRL.LOGGED_IN);
						}
						else
						{
							Command(client, MSG_LOGINFAILED + " Login incorrect");
						}
						return true;
					case CMD_QUIT:
						// FtpConnection answers QUIT and closes the connection.
						return true;
				}
				if (!client.LoggedIn)
				{
					Command(client, MSG_NOTLOGGED + " Please login with USER and PASS");
					return false;
				}
				switch (cmd)
				{
					case CMD_TYPE:
						Command(client, MSG_TYPEOK + " Type set to " + arg);
						break;
					case CMD_PORT:
						string[] n = arg.Split(',');
						if (n.Length != 6)
						{
							Command(client, MSG_PORTFAILED + " Wrong PORT argument");
							break;
						}
						client.m_dataEndPoint = new IPEndPoint(IPAddress.Parse(n[0] + "." + n[1] + "." + n[2] + "." + n[3]),
							int.Parse(n[4]) * 256 + int.Parse(n[5]));
						Command(client, MSG_PORTSUCCESS + " PORT command successful");
						break;
					case CMD_PWD:
					case CMD_XPWD:
						Command(client, MSG_PWDSUCCESS + " \"/\" is the current directory");
						break;
					case CMD_ABOR:
						Command(client, MSG_DIROK + " ABOR command successful");
						break;
					case CMD_LIST:
					case CMD_NLST:
						DataTransfer(client, cmd, null, MSG_DIROPEN, MSG_DIROK, MSG_DIRFAILED, MSG_DIRERROR);
						break;
					case CMD_RETR:
						if (!File.Exists(arg) || !InWorkingDirectory(arg))
						{
							Command(client, MSG_RETRFAILED + " " + arg + ": No such file");
							break;
						}
						DataTransfer(client, cmd, arg, MSG_RETRSUCCESS, MSG_RETROK, MSG_RETRFAILED, MSG_RETRABORTED);
						break;
					case CMD_STOR:
						if (!InWorkingDirectory(arg))
						{
							Command(client, MSG_STORDISABLED + " " + arg + ": Outside the working directory");
							break;
						}
						DataTransfer(client, cmd, arg, MSG_STORSUCCESS, MSG_STOROK, MSG_STORFAILED, MSG_STORABORTED);
						break;
					default:
						FtpEvent(client, FTP_EVENT_TYPE.UNKNOWN_COMMAND, command);
						Command(client, MSG_CMDUNKNOWN + " '" + command + "': command not understood");
						return false;
				}
				return true;
			}
			catch (Exception e)
			{
				Error(client, FTP_ERR.UNKNOWN, "Error processing command '" + command + "'", e);
				Command(client, MSG_CMDUNKNOWN + " Error processing command");
			}
			return false;
		}

		/// <summary>
		/// Whether path lies inside the working directory, the only one whose files a client reaches.
		/// </summary>
		private static bool InWorkingDirectory(string path)
		{
			return Path.GetFullPath(path).StartsWith(Path.GetFullPath(".").TrimEnd('\\', '/') + Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Opens the data connection to the client's PORT address, lists the working directory
		/// (LIST, NLST), sends a file (RETR) or receives one (STOR), closes the data connection and
		/// sends the closing reply.
		/// </summary>
		private void DataTransfer(FtpClientConnection client, string cmd, string file, string msgOpen, string msgOK, string msgFailed, string msgAborted)
		{
			if (client.m_dataEndPoint == null)
			{
				Command(client, msgFailed + " Use PORT first");
				return;
			}
			Command(client, msgOpen + " Opening data connection for " + cmd + (file != null ? " " + file : ""));
			Socket data = null;
			FileStream fs = null;
			try
			{
				data = new Socket(client.m_dataEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				data.Connect(client.m_dataEndPoint);
				client.m_dataEndPoint = null;
				byte[] buffer = new byte[m_bufferSize];
				int size;
				switch (cmd)
				{
					case CMD_LIST:
					case CMD_NLST:
						StateDataChange(client, FTP_STATE_DATA.LIST_RECEIVE_BEGIN);
						data.Send(Encode(m_encoding, List(cmd == CMD_LIST)));
						StateDataChange(client, FTP_STATE_DATA.LIST_RECEIVE_END);
						break;
					case CMD_RETR:
						StateDataChange(client, FTP_STATE_DATA.FILE_SEND_BEGIN);
						fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
						while ((size = fs.Read(buffer, 0, buffer.Length)) > 0)
						{
							data.Send(buffer, size, SocketFlags.None);
						}
						StateDataChange(client, FTP_STATE_DATA.FILE_SEND_END);
						break;
					case CMD_STOR:
						StateDataChange(client, FTP_STATE_DATA.FILE_RECEIVE_BEGIN);
						fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None);
						while ((size = data.Receive(buffer, 0, buffer.Length, SocketFlags.None)) > 0)
						{
							fs.Write(buffer, 0, size);
						}
						StateDataChange(client, FTP_STATE_DATA.FILE_RECEIVE_END);
						break;
				}
				fs?.Close();
				data.Shutdown(SocketShutdown.Both);
				data.Close();
				StateDataChange(client, FTP_STATE_DATA.DISCONNECTED);
				Command(client, msgOK + " Transfer complete");
			}
			catch (Exception e)
			{
				fs?.Close();
				data?.Close();
				Error(client, FTP_ERR.SOCKET, "Error in data transfer " + cmd, e);
				StateDataChange(client, FTP_STATE_DATA.DISCONNECTED);
				Command(client, msgAborted + " Transfer aborted");
			}
		}

		/// <summary>
		/// The working directory's entries: with b_extended one "ls -l"-like line each, else the names.
		/// </summary>
		private string List(bool b_extended)
		{
			string list = "";
			DirectoryInfo directory = new DirectoryInfo(Directory.GetCurrentDirectory());
			foreach (FileSystemInfo entry in directory.GetFileSystemInfos())
			{
				if (b_extended)
				{
					bool b_dir = (entry.Attributes & FileAttributes.Directory) != 0;
					list += (b_dir ? "drwxr-xr-x" : "-rw-r--r--") + " 1 ftp ftp " +
						(b_dir ? 0 : ((FileInfo)entry).Length).ToString().PadLeft(12) + " " +
						entry.LastWriteTime.ToString("MMM dd HH:mm", System.Globalization.CultureInfo.InvariantCulture) + " ";
				}
				list += entry.Name + "\r\n";
			}
			return list;
		}
	}
}
