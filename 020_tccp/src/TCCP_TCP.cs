/*
 * Runs the TCCP protocol over TCP/IP as either a client or a server, using the ftp library's
 * connection classes in plain TCP mode. OpenClient or OpenServer starts the base protocol and
 * installs m_tcp. Outgoing packets go through the OnSendData handler, and incoming commands arrive
 * through FtpEvent into ReceiveData. In client mode a background thread reconnects while
 * m_b_reConnect is set; Close clears that flag, then stops the protocol and the link. Link-state
 * changes are traced and passed to the optional ITCCP_TCP listener.
 */
using System;
using System.Threading;

using ftp;
using ftpclient;
using ftpserver;

namespace tccp
{
public class TCCP_TCP : TCCP, IFtpEvent
    {
    private	Ftp			m_tcp;
    private	string			m_ip;
    private	int			m_port;
    private	ITCCP_TCP		m_iTCCP_TCP;

    /// <summary>
    /// Set by OpenClient and cleared by Close; ThreadConnect loops only while this is true.
    /// </summary>
    private bool                        m_b_reConnect;
    private Thread                      m_threadConnect;

    private	string	m_loggingFile;

	// PROPERTIES
	public	Ftp				Tcp			{ get { return m_tcp;		} }
	public	string				IP			{ get { return m_ip;		} }
	public	int				Port			{ get { return m_port;		} }
	public	bool				IsClient		{ get { return (null != m_ip);	} }

	// Construction

	public				TCCP_TCP(ITCCP iTCCP, ITCCP_TCP iTCCP_TCP, TCCPIdentification identification) : base(iTCCP, identification)
		{
		m_iTCCP_TCP	= iTCCP_TCP;

		m_tcp		= null;

		OnSendData	+= new EventHandlerSendData(TCCP_TCP_OnSendData);
		}

	private bool	TCCP_TCP_OnSendData(object sender, EventArgs e)
		{
		OnSendDataEventArgs		args	= e as OnSendDataEventArgs;


		try
			{
			// A client must be connected for the command to go out, while a server's Command is
			// tried as is. Any other case returns false.
			if (m_tcp is FtpClient)
				{
				FtpClient	tcp	= m_tcp as FtpClient;
				
				if ((tcp.IsConnected()) && (tcp.Command(args.Data, null) == FTP_ERR.FTPERR_OK))
					return true;
				}

			if (m_tcp is FtpServer)
				{
				FtpServer	tcp	= m_tcp as FtpServer;
				
				if (tcp.Command(args.Data) == FTP_ERR.FTPERR_OK)
					return true;
				}
			}
		catch (Exception exc)
			{
			m_iTCCP.OnError(this, new Guid("2B330980-289E-4920-B93C-223B1EEBF846"), "Sending data", exc);
			}

		return false;
		}

        public void ThreadConnect()
            {
            FtpClient tcp;

            try
                {
                while (m_b_reConnect == true)
                    {
                    tcp = m_tcp as FtpClient;
                    // Every 3 seconds, reopens the client to the stored address if it is not
                    // connected. It reads m_tcp on each pass, so a client swapped in by OpenClient
                    // is picked up.
                    if(tcp != null && tcp.IsConnected() == false)
                        {
                        tcp.Open(m_ip, m_port);
                        }
                    Thread.Sleep(3000);
                    }
                }
            catch (Exception exc)
                {
                // Once Close has cleared the flag, the abort that Close raises ends here without
                // an error report.
                if (m_b_reConnect == true)
                    m_iTCCP.OnError(this, new Guid("3C538083-BD2E-46F5-B300-657189D0167E"), "TCP/IP connection thread", exc);
                }
            m_threadConnect = null;
            }

	public	bool	OpenClient(string ip, int port)
		{
		// Never set below: the connection is made later by ThreadConnect, so the call returns
		// false. The connected state arrives through FtpCtrlStateChange.
		bool	b_connected	= false;


		try
			{
			Start(true);

			m_ip	= ip;
			m_port	= port;

			FtpClient	oldTcp	= m_tcp as FtpClient;

			m_tcp	= null;

			FtpClient	tcp	= new FtpClient();

			tcp.Encoding		= System.Text.Encoding.UTF8;

			// The new client replaces m_tcp before the old one is closed, so sends and the
			// reconnect thread stop using the old link.
			m_tcp	= tcp;

			if ((null != oldTcp) && (oldTcp.IsConnected()))
				oldTcp.Close();

			tcp.UseAsTcpIpOnly	= true;

			tcp.CatchEvent(this);

			if (null != m_loggingFile)
				tcp.SetLogging(m_loggingFile);

                        m_b_reConnect = true;
                        // A live reconnect thread is kept rather than starting a second one.
                        if(m_threadConnect == null || m_threadConnect.IsAlive == false)
                            {
                            m_threadConnect = new Thread(ThreadConnect);
                            m_threadConnect.Start();
                            }
			}
		catch (Exception exc)
			{
			m_iTCCP.OnError(this, new Guid("55382EAE-56E6-4AC4-9565-FB298D99BB95"), "Opening as client", exc);
			}

		return b_connected;
		}

	public	bool	OpenServer(int port)
		{
		bool	b_connected	= false;


		try
			{
			Start(false);

			m_ip		= null;
			m_port		= port;

			FtpServer	tcp	= new FtpServer();

			tcp.UseAsTcpIpOnly	= true;
			tcp.Encoding		= System.Text.Encoding.UTF8;

			tcp.CatchEvent(this);

			if (null != m_loggingFile)
				tcp.SetLogging(m_loggingFile);

			// m_tcp is replaced only when Listen succeeds; otherwise any previous link stays in
			// m_tcp.
			b_connected	= (FTP_ERR.FTPERR_OK == tcp.Listen(0, port));

			if (true == b_connected)
				m_tcp	= tcp;
			}
		catch (Exception exc)
			{
			m_iTCCP.OnError(this, new Guid("B54E9424-0425-451B-AFC2-1151E26E965C"), "Opening as server", exc);
			}

		return b_connected;
		}

	public	bool	Close()
		{
		try
			{
			// The disconnect packet leaves before the link is torn down.
			Stop(true);

			if (null != m_tcp)
				{
				m_tcp.SetLogging(null);

				if (m_tcp is FtpClient)
					{
					FtpClient	tcp	= m_tcp as FtpClient;

                                        // Cleared before closing, so ThreadConnect neither reopens
                                        // the link nor reports the abort.
                                        m_b_reConnect = false;

					if (tcp.IsConnected())
						tcp.Close();

                                        if (m_threadConnect!=null && m_threadConnect.IsAlive == true)
                                            {
                                            m_threadConnect.Abort();
                                            m_threadConnect = null;
                                            }
					}
				else	// m_tcp is FtpServer
					{
					FtpServer	tcp	= m_tcp as FtpServer;

					tcp.Close();
					}

				m_tcp	= null;

				}
			}
		catch (Exception exc)
			{
			m_iTCCP.OnError(this, new Guid("2B330980-289E-4920-B93C-223B1EEBF846"), "Closing", exc);
			}
	
		// Reports true even when a step failed; failures go only to OnError.
		return true;
		}

	/// <summary>
	/// Takes effect on the next OpenClient or OpenServer. Close drops logging on the current link
	/// but keeps the file name, so a reopened link logs again.
	/// </summary>
	public	void	SetLogging(string fileName)
		{
		m_loggingFile	= fileName;
		}

	// IFtpEvent

	public	void			FtpEvent(Ftp ftp, FtpConnection connection, FTP_EVENT_TYPE type, string info, bool b_concat)
		{
		try
			{
			// Events without a connection are ignored. Of the rest, errors go to OnError, received
			// commands go to the base protocol, and other types are dropped.
			if (null == connection)
				return;

			switch (type)
				{
				case FTP_EVENT_TYPE.FTPEVENT_ERROR:	m_iTCCP.OnError(this, new Guid("B36E7B6A-DC4E-4DFF-B8F9-12166C9FFFB5"), info);	break;

				case FTP_EVENT_TYPE.FTPEVENT_COMMAND:
					{
					ReceiveData(info);
					}	break;
				}
			}
		catch (Exception exc)
			{
			m_iTCCP.OnError(this, new Guid("CCEC0AF3-05D7-4658-81E4-E90EC4657E46"), "Processing FTP event", exc);
			}
		}

	public	void			FtpCtrlStateChange(Ftp ftp, FtpConnection connection)
		{
		try
			{
			// The listener hears true only for the connected control state. A null connection is
			// treated as disconnected.
			if (null != connection)
				{
				m_iTCCP.OnTrace(this, "TCP/IP connection [" + connection.ConnectionID + "]: " + connection.StateCtrl);

				if (null != m_iTCCP_TCP)
					m_iTCCP_TCP.IsConnected(FTP_STATE_CTRL.FTPSTATE_CTRL_CONNECTED == connection.StateCtrl);
				}
			else
				{
				if (null != m_iTCCP_TCP)
					m_iTCCP_TCP.IsConnected(false);

				m_iTCCP.OnTrace(this, "TCP/IP connection: " + FTP_STATE_CTRL.FTPSTATE_CTRL_NOT_CONNECTED.ToString());
				}
			}
		catch (Exception exc)
			{
			m_iTCCP.OnError(this, new Guid("1E8DA896-6761-4E21-A2B2-C28C0DBB2526"), "Processing FTP state change", exc);
			}
        }

	public	void			FtpDataStateChange(Ftp ftp, FtpConnection connection)
		{
		}

	public	bool			FtpReceivedDataHook(Ftp ftp, FtpConnection connection, byte[] data, int size)
		{
		return false;
		}
    }
}
