/*
 * Runs an ftpserver.FtpServer as a Flex plugin and lets the host control its client connections.
 * As in the client, the constructor stores the server in m_ftp and registers this object for
 * IFtpEvent callbacks, so events reach the host through FlexPlugInFtp. Start sets the accepted
 * user, the timeouts and the listening ports. Send broadcasts to all clients, while SendToClient
 * and StopClient address single connections by ID; StopClient splits that ID into IP and port with
 * DeFormatConnection. Stop closes every connection, and Dispose closes and then disposes the
 * server.
 */
using ftp;
using ftpserver;
using System;
using System.Windows.Forms;

namespace FlexPlugIn
{
	/******************/
	/* FlexPlugInFtpServer */
	/******************/
	public class FlexPlugInFtpServer: FlexPlugInFtp
	{
		private int m_portRemote;
		private int m_portLocal;
		private string m_user;
		private string m_password;
		/// <summary>
		/// This is the same object as m_ftp, kept with its concrete type for server-only members
		/// such as Secure, Listen and ConnectionList.
		/// </summary>
		private FtpServer m_ftpServer;			// Server object


		public FlexPlugInFtpServer(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
		{
			try
			{
				m_ftpServer = new FtpServer();
				m_ftp = m_ftpServer; // m_ftp required by methodes in FlexPlugInFtp
				// Notify this(interface ftp.IFtpEvent) about the communication
				m_ftpServer.CatchEvent(this);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpServer.FlexPlugInFtpServer", e.ToString());
			}
		}

		public override string Type()
		{
			return "ftpserver";
		}

		public override string Version()
		{
			return "0.01 - 2005/11/23";
		}

		public override string Author()
		{
			return "Jane Doe";
		}

		public override string Description()
		{
			return "Flex plugin - FTP server";
		}

		/// <summary>
		/// Works like the client's Dispose: Stop runs first, exceptions are swallowed and the
		/// result is always true.
		/// </summary>
		public override bool Dispose()
		{
			try
			{
				Stop();

				if(m_ftpServer != null)
				{
					m_ftpServer.Dispose();
				}
			}
			catch(Exception)
			{
			}
			
			return true;
		}


		/************/
		/* Property */
		/************/
		public bool UseAsTcpIpOnly
		{
			set
			{
				m_ftpServer.UseAsTcpIpOnly = value;
			}
			get
			{
				return m_ftpServer.UseAsTcpIpOnly;
			}
		}

		public bool ASyncReceive
		{
			set
			{
				m_ftpServer.ASyncReceive = value;
			}
			get
			{
				return m_ftpServer.ASyncReceive;
			}
		}

		public bool ASyncSend
		{
			set
			{
				m_ftpServer.ASyncSend = value;
			}
			get
			{
				return m_ftpServer.ASyncSend;
			}
		}

		/*************************/
		/* Start and Stop */
		/*************************/
		public virtual bool Start(int portRemote, int portLocal, string user, string password)
		{
			try
			{
				// The arguments are copied to fields before the server is configured. User and
				// password also go to Secure below.
				m_portRemote	= portRemote;
				m_portLocal		= portLocal;
				m_user			= user;
				m_password		= password;

				// Setup the list of users that this server accecpt
				// Login requires the parameters user and password to mach UserName and Password in connection list
				m_ftpServer.Secure(user, password);

				// Setup timeouts in case the remote client freezes
				FtpTimeout ftpTimeout = new FtpTimeout();
				ftpTimeout.m_timeoutConnect	= 0; // No timeout
				ftpTimeout.m_timeoutAccept	= 10000; // 10 seconds
				ftpTimeout.m_timeoutReply	= 10000; // 10 seconds
				m_ftpServer.SetTimeout(ftpTimeout);

				// Start server listening
				if(m_ftpServer.Listen(portRemote, portLocal) != FTP_ERR.OK)
				{
					// Only a non-OK Listen result is reported here, with the local port in the
					// message and no detail text.
					m_iFlexPlugIn.FlexPlugInError(this, "Error while FTP server on port " + portLocal.ToString() + " is listening for a client.", null);
					return false;
				}

				return true;
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpServer.Start", e.ToString());
			}

			return false;
		}

		public void Stop()
		{
			try
			{
				// Close all connections
				m_ftpServer.Close(true);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpServer.Close", e.ToString());
			}
		}

		private string DeFormatConnection(string connectionID, out int port)
		{
			char[] delimiter = new char[]{':'};
			string[] connection;

			port = -1;
			connection = connectionID.Split(delimiter);
			if(connection == null || connection.Length == 0)
			{
				return null;
			}
			else if(connection.Length == 1)
			{
				return connectionID;
			}
			else
			{
				port		= int.Parse(connection[1]);
				return connection[0];
			}
		}

		public void StopClient(string connectionID, string message)
		{
			try
			{
				int							port;
				FtpClientConnection			e;
				int i;
				string						ip;

				ip = DeFormatConnection(connectionID, out port);

				// Walks from the last index down, so that if Close removes an entry from
				// ConnectionList, the entries still to be visited keep their indices.
				for(i = m_ftpServer.ConnectionList.Count - 1; i >= 0; i --)
				{
					e = (FtpClientConnection)m_ftpServer.ConnectionList[i];
					// The ID may be "ip", "ip:port" or the full "ip:port:socket" of a connection.
					if(ip == e.IPRemote)
					{
						// Port -1 means the ID had no port, so every connection from that IP is
						// closed. Otherwise only the connection with the matching remote port is
						// closed.
						if(-1 == port || port == e.PortRemote)
						{
							// Close only the specified connection
							m_ftpServer.Close(e, message);
						}
					}
				}
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpServer.Close", e.ToString());
			}
		}
		// This function call StopClient(string connectionID, string reply);
		public void StopClient(string connectionID)
		{
			StopClient(connectionID, null);
		}

		/*********/
		/* Write */
		/*********/
		// Send to all available clients
		// Send =227 (127,0,0,1,19,140)
		public override FTP_ERR Send(string send)
		{
			try
			{
				// Command with a single argument goes to every connected client. If it throws, the
				// error is reported and WRONG_FORMAT is returned.
				return m_ftpServer.Command(send);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpServer.command", e.ToString());
			}

			return FTP_ERR.WRONG_FORMAT;
		}

		// Send to a specific client based on connectionID
		// Send =227 (127,0,0,1,19,140)
		public FTP_ERR SendToClient(string connectionID, string send)
		{
			try
			{
				// connectionID is passed to the server unchanged and is not split by
				// DeFormatConnection, unlike in StopClient.
				return m_ftpServer.Command(connectionID, send);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpServer.command", e.ToString());
			}

			return FTP_ERR.WRONG_FORMAT;
		}

		/**********/
		/* Logging */
		/**********/
		public void EnableLogging(string loggingFile)
		{
			try
			{
				m_ftpServer.SetLogging(loggingFile);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpServer.EnableLogging", e.ToString());
			}
		}

		public void DisableLogging()
		{
			try
			{
				// Passing null turns the server's logging off.
				m_ftpServer.SetLogging(null);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpServer.EnableLogging", e.ToString());
			}
		}
	}
}
