namespace ftp
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Net.Sockets;
	using System.Threading;

	/// <summary>
	/// Summary description for Ftp.
	/// </summary>
	public class Ftp
	{	
		// =========================================================================
		// ===================== FTP COMMAND DEFINITIONS
		// =========================================================================
		public const string IP_ALL	= "0.0.0.0";

		public const string CMD_USER			= "USER";
		public const string CMD_PASS			= "PASS";
		public const string CMD_QUIT			= "QUIT";			// kind of aborts session
		public const string CMD_SYST			= "SYST";
		public const string CMD_PORT			= "PORT";
		public const string CMD_CWD				= "CWD";
		public const string CMD_TYPE			= "TYPE";
		public const string CMD_TYPE_TEXT		= "TYPE A";
		public const string CMD_TYPE_BINARY		= "TYPE I";
		public const string CMD_NLST			= "NLST";
		public const string CMD_LIST			= "LIST";
		public const string CMD_PWD				= "PWD";
		public const string CMD_XPWD			= "XPWD";
		public const string CMD_RETR			= "RETR";
		public const string CMD_STOR			= "STOR";
		public const string CMD_ABOR			= "ABOR";
		public const string CMD_DELE			= "DELE";
		public const string CMD_RMD				= "RMD";
		public const string CMD_XRMD			= "XRMD";
		public const string CMD_MKD				= "MKD";
		public const string CMD_XMKD			= "XMKD";
		public const string CMD_RNFR			= "RNFR";
		public const string CMD_RNTO			= "RNTO";
		public const string CMD_ALLO			= "ALLO";

		// =========================================================================
		// ===================== FTP MESSAGE DEFINITIONS
		// =========================================================================
		public const string MSG_PASSREQUIRED		= "331";
		/// <summary>
		/// Several names share one reply code, for example 530, 500, 150, 226, 250 and 550. A reply
		/// compared against one of them also matches every other name with the same value.
		/// </summary>
		public const string MSG_BANNER				= "220";
		public const string MSG_LOGINFAILED			= "530";
		public const string MSG_LOGGED				= "230";
		public const string MSG_NOTLOGGED			= "530";
		public const string MSG_CMDUNKNOWN			= "500";
		public const string MSG_CWDSUCCESS			= "250";
		public const string MSG_TYPEFAILED			= "500";
		public const string MSG_TYPEOK				= "200";
		public const string MSG_PORTSUCCESS			= "200";
		public const string MSG_PORTFAILED			= "501";
		public const string MSG_DIROPEN				= "150";
		public const string MSG_DIRERROR			= "426";
		public const string MSG_DIRFAILED			= "451";
		public const string MSG_DIROK				= "226";
		public const string MSG_PWDSUCCESS			= "257";
		public const string MSG_RETRDISABLED		= "500";
		public const string MSG_RETRSUCCESS			= "150";
		public const string MSG_RETRFAILED			= "501";
		public const string MSG_RETRABORTED			= "426";
		public const string MSG_RETROK				= "226";
		public const string MSG_STORDISABLED		= "500";
		public const string MSG_STORSUCCESS			= "150";
		public const string MSG_STORFAILED			= "501";
		public const string MSG_STORABORTED			= "426";
		public const string MSG_STOROK				= "226";
		public const string MSG_STORERROR			= "426";
		public const string MSG_QUIT				= "221";
		public const string MSG_DELEOK				= "250";
		public const string MSG_DELEFAILED			= "450";
		public const string MSG_DELESYNTAX			= "501";
		public const string MSG_DELENOTEXISTS		= "550";
		public const string MSG_RMDOK				= "250";
		public const string MSG_RMDNOTEXISTS		= "550";
		public const string MSG_RMDFAILED			= "550";
		public const string MSG_RMDSYNTAX			= "501";
		public const string MSG_MKDOK				= "257";
		public const string MSG_MKDALREADY			= "550";
		public const string MSG_MKDFAILED			= "550";
		public const string MSG_MKDSYNTAX			= "501";
		public const string MSG_RNFRNOTEXISTS		= "550";
		public const string MSG_RNFRSYNTAX			= "501";
		public const string MSG_RNFROK				= "350";
		public const string MSG_RNTOALREADY			= "553";
		public const string MSG_RNTOOK				= "250";
		public const string MSG_RNTOFAILED			= "450";
		public const string MSG_RNTOSYNTAX			= "501";

		protected bool m_b_useAsTcpIPOnly;
		protected bool m_b_asyncReceive;
		protected bool m_b_asyncSend;
		protected Socket m_socketListen;
		protected Socket m_socketAccept;
        protected int m_bufferSize;
		protected FTP_ERR m_err;

		public string m_ipLocal;
		private string m_hostName;
		protected int m_portCtrlLocal;
		protected IPAddress m_ipAddrLocal;
		protected IPEndPoint m_ipEndLocal;

		protected int m_portCtrlRemote;
		protected IPAddress m_ipAddrRemote;
		protected IPEndPoint m_ipEndRemote;
		
		protected IFtpEvent m_iEvent;		// interface that catches events
		protected bool m_b_connect;
		private bool m_b_alive = true;

		public bool m_b_disConnect;			// true if FTP was explicitly disconnected and we don't need to mention this disconnection as an error
		public bool m_b_dispose;			// true if dispose is called

		public ManualResetEvent m_connectOK;	// event that notifies that connection is established (or failed)
		
		protected Encoding m_encoding;		// encoding that should be used to transmission

		private bool m_b_hookData;			// hook data if this flag is set

		public string m_user;
		public string m_passwrd;
		public FtpTimeout m_timeout;		// FTP timeout setting

		/// <summary>
		/// Sleeping time for the receive thread in milliseconds.
		/// 
		/// This value is related to idle CPU time, the lower is the faster
		/// the FTP server will handle incomming commands and change its states
		/// </summary>
		public int m_sleepReceive;

		/// <summary>
		/// User data in FTP class
		/// </summary>
		private object m_userData;

		/// <summary>
		/// Null means logging is off, and every Log call then returns without writing.
		/// </summary>
		private StreamWriter m_swFtpLog;		// log file writer (or null)
		private bool m_b_onlyDataLogging;		// true if only received data is logged

		/// <summary>
		/// Property allows you to set the transmition Encoding is needed
		/// </summary>
		public Encoding Encoding
		{
			get { return m_encoding; }
			set { m_encoding = value; }
		}	

		/// <summary>
		/// Property indicates if we use FTP or aa a simple TCP/IP communication channel
		/// </summary>
		public bool UseAsTcpIpOnly
		{
			get { return m_b_useAsTcpIPOnly; }
			set { m_b_useAsTcpIPOnly = value; }
		}

		/// <summary>
		/// Property allows you to set receive type (async = true; sync = false)
		/// </summary>
		public bool ASyncReceive
		{
			get { return m_b_asyncReceive; }
			set { m_b_asyncReceive = value; }
		}

		/// <summary>
		/// Property allows you to set send type (async = true; sync = false)
		/// </summary>
		public bool ASyncSend
		{
			get { return m_b_asyncSend; }
			set { m_b_asyncSend = value; }
		}

		/// <summary>
		/// Property allows you to change buffer size
		/// If you want optimal sending and receiving speed buffer size must be the same size as 
		/// transmited data
		/// </summary>
		public int BufferSize
		{
			get { return m_bufferSize; }
			set { m_bufferSize = value; }
		}				
				
		/// <summary>
		/// Property that allows you to set user data
		/// </summary>
		public object UserData
		{
			get			{return m_userData;}
			set			{m_userData = value;}
		}	

		/// <summary>
		/// Property that returns name of local IP address.
		/// </summary>
		public string IPLocal
		{
			get			{return m_ipLocal;}
			// Assigning through this property has no effect.
			set			{}
		}

		/// <summary>
		/// Property that returns our host name.
		/// </summary>
		public string HostName
		{
			get			{return m_hostName;}
			set			{}
		}

		/// <summary>
		/// Property that returns local port.
		/// </summary>
		public int PortCtrlLocal
		{
			get			{return m_portCtrlLocal;}
			set			{}
		}

		/// <summary>
		/// Property that returns remote port.
		/// </summary>
		public int PortCtrlRemote
		{
			get			{return m_portCtrlRemote;}
			set			{}
		}

		/// <summary>
		/// Property that allows you to set receive sleep time in milliseconds
		/// </summary>
		public int SleepReceive
		{
			get { return m_sleepReceive; }
			set { m_sleepReceive = value; }
		}

		/// <summary>
		/// Property that returns true if we'll receive an event for each part of received data
		/// </summary>
		public bool HookData
		{
			get { return m_b_hookData; }
			set { m_b_hookData = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public Ftp()
		{
			// initialize ftp class
			m_encoding				= Encoding.ASCII;		// default encoding is ASCII
			m_b_useAsTcpIPOnly		= false;
			m_b_asyncReceive		= false;
			m_b_asyncSend			= false;
			m_socketListen			= null;
			m_socketAccept			= null;
			m_ipAddrLocal			= null;
			m_ipEndLocal			= null;
			m_ipAddrRemote			= null;
			m_ipEndRemote			= null;
			m_iEvent				= null;
			// Default buffer size in bytes.
			m_bufferSize			= 2048;

			IPHostEntry	IPHostEntry;
			// Takes the first address the resolver returns for this host. On a machine with
			// several addresses, which one is chosen depends on resolver order.
			IPHostEntry = Dns.GetHostByName(Dns.GetHostName());
			m_ipLocal = IPHostEntry.AddressList[0].ToString();
			m_hostName = IPHostEntry.HostName;
		
			m_connectOK				= new ManualResetEvent(false);
			m_timeout				= new FtpTimeout();

			m_swFtpLog				= null;
			m_b_onlyDataLogging		= false;

			m_b_dispose				= false;
		}

		// -----------------------------------------------------------------
		// Dispose
		// -----------------------------------------------------------------
		public virtual void Dispose()
		{
			try
			{
				// The writer is cleared so later Log calls see null and write nothing.
				m_b_alive = false;
				if (m_swFtpLog != null)
				{
					m_swFtpLog.Close();
					m_swFtpLog = null;
				}
			}
			catch {}
		}

		/// <summary>
		/// Method that allows catching of FTP events
		/// </summary>
		/// <param name="iEvent">interface for catching events</param>
		/// <returns>previous event interface</returns>
		public IFtpEvent CatchEvent(IFtpEvent iEvent)
		{
			// The previous listener is returned so the caller can restore it later.
			IFtpEvent iEventOld = m_iEvent;
			m_iEvent = iEvent;
			return iEventOld;
		}

		/// <summary>
		/// Method that allows you to change FTP timeouts
		/// </summary>
		/// <param name="timeout">timeout </param>
		public void SetTimeout(FtpTimeout timeout)
		{
			// Values are copied, so later changes to the passed object have no effect.
			// m_timeoutReceiveFinished keeps its current value.
			m_timeout.m_timeoutConnect = timeout.m_timeoutConnect;
			m_timeout.m_timeoutReply = timeout.m_timeoutReply;
			m_timeout.m_timeoutAccept = timeout.m_timeoutAccept;
		}

		/// <summary>
		/// Method that allows you to change logging setting
		/// </summary>
		/// <param name="loggingFile">log file name or null: File or directories must not be opened and path must exist</param>
		/// <param name="b_onlyDataLogging">true: only data is logged (without date and time information)</param>
		public void SetLogging(string loggingFile, bool b_onlyDataLogging)
		{
			try
			{
				// The flag is set before the file is swapped, so it applies even if the new file
				// cannot be opened.
				m_b_onlyDataLogging		= b_onlyDataLogging;

				// The old file is always closed first, so passing null turns logging off.
				if (m_swFtpLog != null)
				{
					m_swFtpLog.Close();
					m_swFtpLog = null;
				}
				if (loggingFile != null)
				{
					// create path if it doesn't exist
					string path = Path.GetDirectoryName(loggingFile);
					// GetDirectoryName gives an empty string for a bare file name and null for a
					// root path. In both cases no directory is created.
					if (path != null && "" != path && Directory.Exists(path) == false)
					{
						Directory.CreateDirectory(path);
					}

					// An open failure is swallowed here; logging simply stays off.
					try
					{
						m_swFtpLog = new StreamWriter(loggingFile);
					}
					catch {}

					if (m_swFtpLog != null)
					{
						// Every write reaches the file at once, even if the writer is never
						// closed.
						m_swFtpLog.AutoFlush = true;
					}
				}
			}
			catch (Exception error)
			{
				// If the old writer was already closed, m_swFtpLog is null and this message is
				// dropped.
				Log(IP_ALL, FTP_EVENT_TYPE.ERROR, "Exception error while setting logging file. [" + error.Message + "]");
			}
		}

		/// <summary>
		/// Method that allows you to change logging setting
		/// This is deprecated method, but it is here due to backward compatability
		/// </summary>
		/// <param name="loggingFile">log file name or null</param>
		public void SetLogging(string loggingFile)
		{
			SetLogging(loggingFile, false);
		}
		
		/// <summary>
		/// Method that encrypts password so it looks like a simple text
		/// This shouldn't be replaced with a real cryptography, instead you should replace functions inside this function
		/// </summary>
		/// <param name="passwd">password to be encripted</param>
		/// <returns>encrpyted password</returns>
		public string PasswordEncrypt(string passwd)
		{
			try
			{
				// init values
				string	encrypt = "";
				int		val;
				char	chr;

				// check every character
				foreach (char s in passwd)
				{
					chr = s;
					// Each character is stored as 255 minus its code, in two hex digits. Digits
					// are prepended, so the output is reversed. Example: "AB" gives 'A' 65 to BE
					// and 'B' 66 to BD, so the result is "BDBE". Only codes 0 to 255 give two
					// digits and round-trip. A null password is caught and returns null.
					val = 255 - chr;

					encrypt = val.ToString("X2") + encrypt;
				}

				return encrypt;
			}
			catch {}
			return null;
		}

		/// <summary>
		/// This function is called when FTP event should be reported.
		/// First it sends notification to interface and then to the log system
		/// </summary>
		/// <param name="connection">connection that initiated event</param>
		/// <param name="type">event type</param>
		/// <param name="info">information (can be null)</param>
		/// <param name="b_concat">true if event + info should be concated with previous event (for example receive data)</param>
		public void FtpEvent(FtpConnection connection, FTP_EVENT_TYPE type, string info, bool b_concat)
		{
			try
			{
				// Logging comes before the listener, so the entry is written even if the listener
				// throws. Without a connection, the entry is tagged with IP_ALL.
				Log(connection != null ? connection.ConnectionID : IP_ALL, type, info);

				if (m_iEvent != null)
				{
					m_iEvent.FtpEvent(this, connection, type, info, b_concat);
				}
			}
			catch (Exception error)
			{
				Log(connection != null ? connection.ConnectionID : IP_ALL, FTP_EVENT_TYPE.ERROR, "Exception error during event notification. [" + error.Message + "]");
			}
		}

		/// <summary>
		/// Same as FtpEvent(connection, type, info, false): the event is not concated with the previous one
		/// </summary>
		public void FtpEvent(FtpConnection connection, FTP_EVENT_TYPE type, string info)
		{
			FtpEvent(connection, type, info, false);
		}

		/// <summary>
		/// Method that hooks event that was occured
		/// </summary>
		/// <returns>true if event was hooked and diplayed</returns>
		public bool FtpReceivedDataHook(FtpConnection connection, byte[] data, int size)
		{
			bool b_hooked = false;
			try
			{
				// Returns false when there is no listener, when HookData is off, or when the
				// listener throws.
				if (m_iEvent != null && HookData == true)
				{
					b_hooked = m_iEvent.FtpReceivedDataHook(this, connection, data, size);
				}
			}
			catch (Exception error)
			{
				Log(connection != null ? connection.ConnectionID : IP_ALL, FTP_EVENT_TYPE.ERROR, "Exception error during FtpReceivedDataHook. [" + error.Message + "]");
			}
			return b_hooked;
		}

		/// <summary>
		/// Method that decrypts password previously encrypted
		/// This shouldn't be replaced with a real cryptography, instead you should replace functions inside this function
		/// </summary>
		/// <param name="encrypt">encrypted password</param>
		/// <returns>decrypted password</returns>
		public string PasswordDecrypt(string encrypt)
		{
			try
			{
				// init values
				string	passwd	= "";
				string	hex;
				int		val;
				char	chr;
				int		pos		= 0;
				
				// check every character
				int length = encrypt.Length / 2;
				for (int i = 0; i < length; i++)
				{
					// cut 2 character long hex value
					hex = encrypt.Substring(pos, 2);

					// convert it to int
					val = Int32.Parse(hex, NumberStyles.HexNumber);

					// convert back to the original character
					chr = (char)(255 - val);

					passwd = chr + passwd;

					pos += 2;
				}

				return passwd;
			}
			catch {}
			return null;
		}

		/// <summary>
		/// This method handles errors that can be generated within ftp process.
		/// </summary>
		/// <param name="connection">connection that caused an error</param>
		/// <param name="errNew">error type</param>
		/// <param name="error">specific information about the error</param>
		/// <param name="e">exception that can be generated or null</param>
		/// <returns>error type</returns>
		public FTP_ERR Error(FtpConnection connection, FTP_ERR errNew, string error, Exception e )
		{
			// The error is always stored. Notification is skipped after an explicit disconnect.
			// errNew is returned so callers can write return Error(...).
			m_err = errNew;
			if (m_b_disConnect == false)
			{
				if (e != null)
				{
					error = error + " [Method=" + e.TargetSite + "/Msg=" + e.Message + "]";
				}				
				FtpEvent(connection, FTP_EVENT_TYPE.ERROR, error, false);				
			}
			return m_err;
		}

		/// <summary>
		/// This function is called when FTP state changes.
		/// First it changes state of connection object (if it isn't null), then
		/// it sends info to log, and then it sends notification to user interface
		/// </summary>
		/// <param name="connection">connection that changes state</param>
		/// <param name="stateCtrlNew">new state of the session</param>
		public void StateCtrlChange(FtpConnection connection, FTP_STATE_CTRL stateCtrlNew)
		{
			try
			{
				if (connection != null)
				{
					// The state is set before the listener runs, so the listener reads the new
					// state.
					connection.StateCtrl = stateCtrlNew;
				}
				
				// This calls the prefix overload directly because the ip overload has no case for
				// state changes. In data-only logging mode this line is not written.
				Log(m_swFtpLog, FTP_EVENT_TYPE.MESSAGE, "S [" + (connection != null ? connection.ConnectionID : IP_ALL) +
						"/" + m_portCtrlRemote + "]", stateCtrlNew.ToString());

				if (m_iEvent != null)
				{
					m_iEvent.FtpCtrlStateChange(this, connection);
				}
			}
			catch (Exception error)
			{
				Log(connection != null ? connection.ConnectionID : IP_ALL, FTP_EVENT_TYPE.ERROR, "Exception error during ctrl state notification. [" + error.Message + "]");
			}
		}

		/// <summary>
		/// This function is called when FTP state changes.
		/// First it changes state of connection object (if it isn't null), then
		/// it sends notification to user interface
		/// </summary>
		/// <param name="connection">connection that changes state</param>
		/// <param name="stateDataNew">new state of the transfer</param>
		public void StateDataChange(FtpConnection connection, FTP_STATE_DATA stateDataNew)
		{
			try
			{
				if (connection != null)
				{
					// Unlike control state changes, data state changes write no log entry.
					connection.StateData = stateDataNew;
				}

				if (m_iEvent != null)
				{
					m_iEvent.FtpDataStateChange(this, connection);
				}
			}
			catch (Exception error)
			{
				Log(connection != null ? connection.ConnectionID : IP_ALL, FTP_EVENT_TYPE.ERROR, "Exception error during data state notification. [" + error.Message + "]");
			}
		}

		public void Log(string ip, FTP_EVENT_TYPE type, string log)
		{
			Log(ip, m_swFtpLog, type, log);
		}

		public void Log(string ip, StreamWriter swFtpLog, FTP_EVENT_TYPE type, string log)
		{
			// Only these four types are written. LIST, LISTEN_ABORT and UNKNOWN_COMMAND reach the
			// listener but never the log.
			switch(type)
			{
				case FTP_EVENT_TYPE.MESSAGE:
					Log(swFtpLog, type, "M [" + ip + "/" + m_portCtrlRemote + "]", log);
					break;

				case FTP_EVENT_TYPE.SEND:
					Log(swFtpLog, type, "> [" + ip + "/" + m_portCtrlRemote + "]", log);
					break;

				case FTP_EVENT_TYPE.ERROR:
					Log(swFtpLog, type, "# [" + ip + "/" + m_portCtrlRemote + "]", log);
					break;

				case FTP_EVENT_TYPE.RECEIVE:
					Log(swFtpLog, type, "< [" + ip + "/" + m_portCtrlRemote + "]", log);
					break;
			}
		}
		
		public void Log(StreamWriter swFtpLog, FTP_EVENT_TYPE type, string prefix, string log)
		{
			try
			{
				if (swFtpLog == null) return;

				// Locking the writer keeps entries from several threads from interleaving.
				lock (swFtpLog)
				{
					string log1;
	                
					// Data-only mode writes received text exactly as given, with no timestamp,
					// prefix or added line breaks.
					if (m_b_onlyDataLogging == true)
					{
						// write log only if we are receiving, if this isn't
						// receive event, return
						if (FTP_EVENT_TYPE.RECEIVE != type) return;
					
						log1 = log;
					}
					else
					{
						DateTime dateTime = DateTime.Now;						
						// A null log throws here, so nothing is written. Empty pieces are dropped,
						// so "\r\n" endings and blank lines add nothing.
						string[] lines = log.Split(new char[] {'\n'});
						log1 = "";

						// Year, month and day are not zero-padded. Hour, minute and second use two
						// digits and milliseconds use three.
						prefix = ( dateTime.Year + "/" + dateTime.Month + "/" + dateTime.Day ) + "-" + dateTime.Hour.ToString("00") +
							":" +  dateTime.Minute.ToString("00") + ":" + dateTime.Second.ToString("00") + "." + dateTime.Millisecond.ToString("000") +
							" - " + prefix;
	                
						int prefixLength = prefix.Length;
						int iLine = 0;
						foreach (string line in lines)
						{
							if ("" != line)
							{
								if (iLine == 0)
								{
									log1 = log1 + prefix + line;
								}
								else
								{
									// Later lines are indented by the prefix width so they line up
									// under the first line's text. Example: "USER x\r\nPASS y\r\n"
									// becomes two lines with the second one indented.
									for (int j = 0; j < prefixLength; j ++)
									{
										log1 += " ";
									}
									log1 += line;
								}
	    	                
								// A line that still ends in '\r' only needs '\n' to complete
								// "\r\n". Any other line gets the full "\r\n". The line cannot be
								// empty here.
								if ('\r' == line[line.Length - 1])
								{
									log1 += "\n";
								}
								else
								{
									log1 += "\r\n";
								}
							}
						
							iLine ++;
						}
					}
					
					swFtpLog.Write(log1);
				}
			}
			catch {}
		}

		/// <summary>
		/// The base version only reports UNKNOWN and returns false. Client and server classes
		/// override it.
		/// </summary>
		public virtual bool ProcessCommand(FtpConnection connection, string command)
		{
			// called by ftp server/client when some command should be processed
			try
			{
				Error(null, FTP_ERR.UNKNOWN, "'ProcessCommand' is not implemented by the derived class", null);
			}
			catch (Exception error)
			{
				Error(null, FTP_ERR.UNKNOWN, "Unexpected error in Ftp command processing", error);
			}

			return false;
		}

		/// <summary>
		/// The base version only reports UNKNOWN and returns it. Derived classes are expected to
		/// free the connection's resources.
		/// </summary>
		public virtual FTP_ERR Close(FtpConnection connection)
		{
			// called when connection to client was lost and ftp should free resources, this method should
			// call directly ftp server/client Close method
			try
			{
				Error(null, FTP_ERR.UNKNOWN, "'Close' is not implemented by the derived class", null);
			}
			catch (Exception error)
			{
				Error(null, FTP_ERR.UNKNOWN, "Unexpected error in Ftp Close", error);
			}

			return FTP_ERR.UNKNOWN;
		}

		public virtual void LostConnection(FtpConnection ftpConnection, bool b_safe2Remove)
		{
		}

		public byte[] Encode(Encoding encoding, string cmd)
		{
			try
			{
				// With a .NET encoding such as the default ASCII, characters it cannot map become
				// '?'. Without an encoding, each character keeps only its low byte, one byte per
				// character. Null cmd is reported and returns null.
				if (null != encoding)
				{
					return encoding.GetBytes(cmd);
				}
				else
				{
					// encode strings
					byte[] encoded = new Byte[cmd.Length];
					for (int i = 0; i < cmd.Length; i ++)
					{
						encoded[i] = (byte)cmd[i];
					}
					return encoded;
				}
			}
			catch (Exception error)
			{
				Error(null, FTP_ERR.UNKNOWN, "Exception", error);
			}
			return null;
		}

		public string Decode(Encoding encoding, byte[] byteMsg, int offset, int length)
		{
			try
			{
				// Without an encoding, each byte becomes the character with the same code. A
				// length of 0 then returns null, not an empty string. An out-of-range offset or
				// length is reported and returns null.
				if (null != encoding)
				{
					return encoding.GetString(byteMsg, offset, length);
				}
				else
				{
					// decode strings
					string msg = null;
					for (int i = offset; i < offset + length; i++)
					{
						msg += (char)byteMsg[i];
					}
					return msg;
				}
			}
			catch (Exception error)
			{
				Error(null, FTP_ERR.UNKNOWN, "Exception", error);
			}
			return null;
		}
	}
}
