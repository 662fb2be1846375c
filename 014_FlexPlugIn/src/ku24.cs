/*
 * Runs a framed command link to a remote device over a raw TCP connection, built on an FTP client
 * base class. Each outgoing frame is '%', the command, a four-digit hex additive checksum and a
 * carriage return, and the sender then waits for a single ACK byte. Start launches two threads.
 * One reopens the connection and sends live checks. The other passes received frames to the
 * ITcpOBDAVIO callbacks. FtpEvent runs on each receive: it rebuilds frames, acknowledges them,
 * queues them and wakes the command thread. A small helper saves a web page to a file.
 */
using System;
using System.Threading;
using System.Net;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Collections;
using FlexInterop;
using FlexPlugIn;
using System.Data.OleDb;
using System.Net.Sockets;
using tccp;

namespace FlexPlugIn {	                     
	/// <summary>
	/// Ready is false only while DownloadFile runs. It becomes true afterwards whether the download
	/// succeeded or threw, so it signals completion, not success.
	/// </summary>
	internal class WebPageSaver {
		public bool		 Ready;
		private WebClient client;
		
		public WebPageSaver() {
			client = new WebClient();
		}
		
		public void SaveWebPage(string url, string file) {
			try	{
				Ready = false;
				client.DownloadFile(new Uri(url), file);
				Ready = true;
			}
			catch(Exception) {
				Ready = true;
			}
		}
		
		private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
			Ready = true;
		}
	}

	public class TcpOBDAVIO : ftpclient.FtpClient, ftp.IFtpEvent
	{
		/// <summary>
		/// Worked example of a frame: Format("12") sums '1' (0x31) and '2' (0x32) to 0x63, which
		/// gives "%120063\r".
		/// </summary>
		private const char		OBDAVIO_STX = '%';
		private const char  	OBDAVIO_ETX = '\r';
		public const string		CMD_PREFIX = "0";
		public const string		TMS_PREFIX = "1";
		public const string		TIS_PREFIX = "2";
		private const string 	OBDAVIO_CMD_CONNECT_REQUEST = "0";
		public const string     TMS_CMD_CONNECT_REQUEST = "10I9999";
		public const string     TIS_CMD_CONNECT_REQUEST = "20I9999";
		private const string    TMS_CMD_LIVECHECK       = "12";
		private const string    TIS_CMD_LIVECHECK       = "22";
		
		/// <summary>
		/// In milliseconds. It is used as the ACK wait, as the pause between connect-loop passes
		/// and as the command thread's wait for a signal.
		/// </summary>
		private const int       TIMEOUT_ACK = 3000;
		private const char      ACK         = (char)0x06;
        
		private ITcpOBDAVIO		    m_iTcpOBDAVIO;
		private bool 			m_b_reConnect;
		private Thread			m_threadConnect;
		
		private string 			m_ipRemote;
		private int 			m_portRemote;
		
		private Queue			m_queueCommand;
		private Thread			m_threadCommand;
		private ManualResetEvent m_evtCommand;
		
		private CONNECTION_TYPE m_connectionType;
		
		public CONNECTION_TYPE ConnectionType { 
			get { return m_connectionType; }
			set { m_connectionType = value;} }

		public ManualResetEvent 	m_ack;
		private bool				m_b_wait4ACK;
		private string			    m_sendLock;
		/// <summary>
		/// Counts connect-loop passes since data was last received. It is reset by every receive
		/// and by every successful Open.
		/// </summary>
		private int                 m_liveChecks;
		/// <summary>
		/// Holds an unfinished frame that starts with '%' until the rest arrives in a later
		/// receive.
		/// </summary>
		private string              m_rxRest = "";
		
		public TcpOBDAVIO(ITcpOBDAVIO iTcpOBDAVIO)
		{
			m_iTcpOBDAVIO = iTcpOBDAVIO;
			
			m_ack = new ManualResetEvent(false);
			m_sendLock = "";
			m_b_wait4ACK = false;
			
			m_evtCommand = new ManualResetEvent(false);
			m_queueCommand = Queue.Synchronized(new Queue());
			
			UseAsTcpIpOnly = true;
			ASyncReceive = true;
			// Registers this instance as the event sink, so receives and control-state changes
			// reach FtpEvent and FtpCtrlStateChange.
			CatchEvent(this);
		}

		/// <summary>
		/// Returns true only for FTP_OK. Every other result is reported through TcpOBDAVIOError
		/// with a short reason, and the method returns false.
		/// </summary>
		private bool CheckReturn(FTP_ERR ret, string method)
		{
			try
			{
				switch(ret) {
				case FTP_ERR.FTP_OK:
					return true;
				case FTP_ERR.FTP_DISCONNECTED: 
					m_iTcpOBDAVIO.TcpOBDAVIOError(this, "Error calling method '" + method + "'.", 
											"Disconnected.");
					break;
				case FTP_ERR.FTP_SOCKET_ERR: 
					m_iTcpOBDAVIO.TcpOBDAVIOError(this, "Error calling method '" + method + "'.", 
											"Socket error.");
					break;
				default:
					m_iTcpOBDAVIO.TcpOBDAVIOError(this, "Error calling method '" + method + "'.", 
											"Unknown error.");
					break;
				}
			}catch(Exception e) {
				m_iTcpOBDAVIO.TcpOBDAVIOError(this, "TcpOBDAVIO exception error", e.ToString());
			}
			return false;
		}

		/// <summary>
		/// Runs once every 3000 ms while m_b_reConnect is set. When disconnected, it clears any
		/// partial frame and tries Open; a failure reports Disconnected and is retried on the next
		/// pass. When connected, TMS5500 and TIS5500 send a live check and close if it gets no ACK.
		/// TMS2500 closes after five passes without received data, about 15 s. A close leads to a
		/// reopen on the next pass.
		/// </summary>
		public void ThreadConnect()
		{
			try {
				while(m_b_reConnect) {
					if(!IsConnected()) {
						m_rxRest = "";
						if(FTP_ERR.FTP_OK != Open(m_ipRemote, m_portRemote)) {
							m_iTcpOBDAVIO.TcpOBDAVIODisconnected(this);
						} else {
							m_liveChecks = 0;
						}
					} else {
                        switch(ConnectionType) {
                        case CONNECTION_TYPE.TMS5500:
                            if(!Command(TMS_CMD_LIVECHECK)) {
                                Close();
                            }
                            break;
                        case CONNECTION_TYPE.TIS5500:
                            if(!Command(TIS_CMD_LIVECHECK)) {
                                Close();
                            }
                            break;
                        case CONNECTION_TYPE.TMS2500:
						    m_liveChecks++;
						    if(5 <= m_liveChecks) {
							    Close();
                            }
                            break;
                        default:
                            break;
                        }
					}
					Thread.Sleep(TIMEOUT_ACK);
				}
			}catch(Exception e) {
				// Exceptions that occur after Stop has cleared the flag, such as those raised by
				// Abort, are not reported.
				if (m_b_reConnect)
				{
					m_iTcpOBDAVIO.TcpOBDAVIOError(this, "TcpOBDAVIO exception error", e.ToString());
				}
			}
			m_threadConnect = null;
		}
		
		public void Start(string ip, int portRemote, CONNECTION_TYPE connectionType)
		{
			try {
				m_b_reConnect = true;
				
				m_ipRemote = ip;
				m_portRemote = portRemote;
				ConnectionType = connectionType;
				
				// Drops any frames left over from a previous session.
				m_queueCommand.Clear();
				
				// A thread is created only when none is running. A repeated Start therefore only
				// changes the target and type, which the running connect thread uses at its next
				// Open.
				if(null == m_threadCommand || !m_threadCommand.IsAlive)
				{
					m_threadCommand = new Thread(new ThreadStart(ThreadCommand));
					m_threadCommand.Start();
				}
				
				if(null == m_threadConnect || !m_threadConnect.IsAlive)
				{
					m_threadConnect = new Thread(new ThreadStart(ThreadConnect));
					m_threadConnect.Start();
				}
			}catch(Exception e) {
				m_iTcpOBDAVIO.TcpOBDAVIOError(this, "TcpOBDAVIO exception error", e.ToString());
			}
		}
	
		public void Stop()
		{
			// The flag is cleared first so that both loops end and any exceptions raised during
			// shutdown stay silent.
			m_b_reConnect = false;
			if(IsConnected()) {
				Close();
			}
			if(null != m_threadCommand && m_threadCommand.IsAlive)
			{
				m_threadCommand.Abort();
				m_threadCommand = null;
			}
			if(null != m_threadConnect && m_threadConnect.IsAlive)
			{
				m_threadConnect.Abort();
				m_threadConnect = null;
			}
		}
		
		/// <summary>
		/// Sums the characters from start to stop inclusive, skipping any above 0x7F. The ushort
		/// total wraps modulo 65536 in the default unchecked context and is then formatted with the
		/// given format string.
		/// </summary>
		private string CRC16(string data, int start, int stop, string format)
		{
			ushort	crc16 = 0;
			
			try {
				for(int i = start; i <= stop; i++)
				{
					if(0x7F >= data[i])
					{
						crc16 += data[i];
					}
				}
				
				return crc16.ToString(format);
			}catch(Exception e) {
				m_iTcpOBDAVIO.TcpOBDAVIOError(this, "TcpOBDAVIO exception error", e.ToString());
			}
			return null;
		}

		private string CreateIP(string ip)
		{
			char[] split = {'.'};
			try {
				string[] ipSplit = ip.Split(split);
				if(4 != ipSplit.Length) {
					return null;
				}
				
				string value = null;
				int    pos4Num;
				for(int i = 0; i < ipSplit.Length; i++) 
				{
					pos4Num = int.Parse(ipSplit[i]);
					value += pos4Num.ToString("D03");
					if(i < ipSplit.Length - 1) {
						value += ".";
					}
				}
				
				return value;
			}catch(Exception e) {
				m_iTcpOBDAVIO.TcpOBDAVIOError(this, "TcpOBDAVIO exception error", e.ToString());
			}

			return null;
		}

		public virtual string Format(string command)
		{
			try {
				if(null == command || 0 == command.Length)
				{
					return null;
				}
				string	crc16 = CRC16(command, 0, command.Length - 1, "X04");
				command = OBDAVIO_STX.ToString() + command + crc16 + OBDAVIO_ETX.ToString();

				return command;
			}catch(Exception e) {
				m_iTcpOBDAVIO.TcpOBDAVIOError(this, "TcpOBDAVIO exception error", e.ToString());
			}
			
			return null;
		}

		public bool Command(string command)
		{
			string cmd;

			try {
				if(IsConnected())
				{
					// Serialises senders so that only one command waits for an ACK at a time.
					// m_sendLock must keep the same instance for the whole lifetime, because it
					// is the lock object.
					lock(m_sendLock) {
						m_ack.Reset();
						m_b_wait4ACK = true;
						// The ACK flag is set before sending so that FtpEvent recognises an ACK
						// that arrives quickly. The Reset stops an earlier ACK from satisfying
						// this wait.
						cmd = Format(command);
						// The frame is reported to the callback even when the send then fails.
						m_iTcpOBDAVIO.TcpOBDAVIOCommandOut(this, cmd);
						if(CheckReturn(base.Command(cmd, null), "Command")) {
							// Returns true only if the ACK arrives within 3000 ms. A timeout, a
							// send error or no connection all give false.
							if(m_ack.WaitOne(TIMEOUT_ACK, true))
							{
								return true;
							}
						}
					}
				}
			}catch(Exception e) {
				m_iTcpOBDAVIO.TcpOBDAVIOError(this, "TcpOBDAVIO exception error", e.ToString());
			}

			return false;
		}
	
		public void FtpEvent(ftp.Ftp ftp, ftp.FtpConnection connection, FTP_EVENT_TYPE type, string data, bool b_concat) {

			char[] 			split ={OBDAVIO_ETX};
			char[]          split2 = {ACK};
			string[] 		slice;
			ftpclient.FtpClient client;
			
			try {
				switch(type) {
				case FTP_EVENT_TYPE.FTP_EVENT_DATACONN_RECEIVE:
					// Any received data counts as a sign of life for the TMS2500 check.
					m_liveChecks = 0;
					// The ACK is taken only while a command is waiting. Trim removes ACK
					// characters from the two ends only.
					if(m_b_wait4ACK && -1 != data.IndexOf(ACK))
					{
						m_b_wait4ACK = false;
						m_ack.Set();
						data = data.Trim(split2);
					}
					// One receive can hold several ETX-terminated frames, and a frame can also be
					// cut across two receives. An unfinished last frame is kept and joined to the
					// next receive.
					data = m_rxRest + data;
					m_rxRest = "";
					slice = data.Split(split);
					// Splitting "%A1\r%B" gives "%A1" and "%B", so "%B" is kept for the next
					// receive. If the data ends with the terminator, the last piece is empty and
					// nothing is kept.
					if("" != slice[slice.Length - 1] && OBDAVIO_STX == slice[slice.Length - 1][0])
					{
						m_rxRest = slice[slice.Length - 1];
						slice[slice.Length - 1] = "";
					}
					foreach(string strSlice in slice) 
					{
						if("" != strSlice)
						{
							client = (ftpclient.FtpClient)ftp;
							// Every non-empty piece is acknowledged. Pieces that do not start with
							// '%' are acknowledged but then dropped.
							client.Command(ACK.ToString(), null);
						
							if(OBDAVIO_STX == strSlice[0])
							{
								// The frame is queued with its '%' and checksum but without the
								// terminator; the checksum is not verified here.
								m_queueCommand.Enqueue(strSlice);
								m_evtCommand.Set();
							}
						}
						
					}
					break;
				default:
					break;
				}
			}catch(Exception e) {
				m_iTcpOBDAVIO.TcpOBDAVIOError(this, "TcpOBDAVIO exception error", e.ToString());
			}
		}

		/// <summary>
		/// Waits up to 3000 ms for a signal, then drains the queue in arrival order, calling
		/// TcpOBDAVIOCommandIn on this thread rather than in the receive path. On a timeout it just
		/// rechecks m_b_reConnect.
		/// </summary>
		public void ThreadCommand()
		{
			try {
				while(m_b_reConnect) {
					if(m_evtCommand.WaitOne(TIMEOUT_ACK, true)) {
						// The event is reset before draining, so a frame queued during the drain
						// signals again and is handled on the next pass.
						m_evtCommand.Reset();
						
						while(m_queueCommand.Count > 0) {
							m_iTcpOBDAVIO.TcpOBDAVIOCommandIn(this, (string)m_queueCommand.Dequeue());
						}
					}
					Thread.Sleep(0);
				}
			}catch(Exception e) {
				if (m_b_reConnect)
				{
					m_iTcpOBDAVIO.TcpOBDAVIOError(this, "TcpOBDAVIO exception error", e.ToString());
				}
			}
			m_threadCommand = null;
		}

		/// <summary>
		/// A connected control state reports Connected. A closed state or a null connection reports
		/// Disconnected, and other states are ignored.
		/// </summary>
		public void FtpCtrlStateChange(ftp.Ftp ftp, ftp.FtpConnection connection) {
			try {
				if(null != connection) {
					switch(connection.StateCtrl) {
					case FTP_STATE_CTRL.FTP_STATE_CONNECTED:
						m_iTcpOBDAVIO.TcpOBDAVIOConnected(this);
						break;
					case FTP_STATE_CTRL.FTP_STATE_CLOSED:
						m_iTcpOBDAVIO.TcpOBDAVIODisconnected(this);
						break;
					default:
						break;
					}
				} else {
					m_iTcpOBDAVIO.TcpOBDAVIODisconnected(this);
				}
			}catch(Exception e) {
				m_iTcpOBDAVIO.TcpOBDAVIOError(this, "TcpOBDAVIO exception error", e.ToString());
			}
		}

		public void FtpDataStateChange(ftp.Ftp ftp, ftp.FtpConnection connection) {}
		
		public bool FtpReceivedDataHook(ftp.Ftp ftp, ftp.FtpConnection connection, byte[] data, int size) {
			return false;
		}
	}
}
