/*
 * Wraps one accepted TCP socket that belongs to an Ftp instance: it reads bytes from the peer,
 * turns them into text lines for the owning Ftp object and writes replies back. Reading runs
 * either as a chain of BeginReceive callbacks (OnReceive) or as a dedicated polling thread
 * (ThreadReceiveProcess), chosen from Ftp.ASyncReceive when StartReceiving is called. Both paths
 * fill the shared m_buffer and pass it through HandleReceivedData and then HandleReceivedString,
 * which keeps an unfinished line in m_rxPartial between reads. Send writes directly or, when
 * Ftp.ASyncSend is set, queues the bytes for the TX thread started by the constructor. The
 * m_b_alive flag ties these paths together: the receive paths and queue threads clear it when the
 * peer goes away and report to Ftp.LostConnection, and Dispose clears it so the queue threads end.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Threading;
using System.Text;

namespace ftp
{
	/// <summary>
	/// Helper class to simplify the TCP/IP connection specifics.
	/// </summary>
	public class FtpConnection
	{
		#region class FtpConnectionMembers
		/// <summary>
		/// Both states start as DISCONNECTED in the constructor; this class only stores them and
		/// never changes them itself.
		/// </summary>
		protected FTP_STATE_CTRL				m_stateCtrl;
		protected FTP_STATE_DATA				m_stateData;

		/// <summary>
		/// These start as "" and 0 and are only set from outside; the remote address and port are
		/// the first parts of ConnectionID.
		/// </summary>
		protected string						m_ipLocal;
		protected string						m_ipRemote;
		protected int							m_portRemote;

		protected string						m_loginPasswrd;
		protected string						m_loginUser;

		protected System.Net.Sockets.Socket		m_socket;
		protected bool							m_b_loggedIn;
		protected string						m_connectionID;	// ip:port:socket
		protected Object						m_tag;
		protected Encoding						m_encoding;             

		private Ftp							m_ftp;

		// Thread handling and receiving of data
		protected Thread						m_threadReceive;
		/// <summary>
		/// Created only on the synchronous receive path in StartReceiving and set by
		/// ThreadReceiveProcess when it exits, so it stays null while ASyncReceive is used.
		/// </summary>
		protected ManualResetEvent				m_receiveFinished;
        private byte[]                          m_buffer;       // Buffer for storing incoming data.
        private string                          m_rxPartial = ""; // Incomplete command line kept between reads.

        // threads for handling RX and TX queueus
        private bool m_b_alive;
        /// <summary>
        /// Drained by ThreadRX, which passes each dequeued string to HandleReceivedString.
        /// </summary>
        private Queue m_queueRX;
        /// <summary>
        /// Wrapped with Queue.Synchronized because Send enqueues on the caller's thread while
        /// ThreadTX dequeues on its own.
        /// </summary>
        private Queue m_queueTX;
        private Thread m_threadRX;
        private Thread m_threadTX;
        /// <summary>
        /// Setting an event wakes the matching queue thread; the thread resets it before draining
        /// its queue.
        /// </summary>
        private ManualResetEvent m_eventRX;
        private ManualResetEvent m_eventTX;


        /// <summary>
        /// Cleared when a receive path or queue thread sees the peer go away, and by Dispose;
        /// IsConnected and Send return false once it is cleared.
        /// </summary>
        public bool Alive
        {            get { return m_b_alive; }
            set { m_b_alive = value; }
        }

		public FTP_STATE_CTRL StateCtrl
		{
			get { return (m_stateCtrl); }
			set { m_stateCtrl = value; }
		}

		public FTP_STATE_DATA StateData
		{
			get { return (m_stateData); }
			set { m_stateData = value; }
		}

		public string IPLocal
		{
			get
			{
				return (m_ipLocal);
			}
			set
			{
				m_ipLocal = value;
			}
		}

		public string IPRemote
		{
			get
			{
				return (m_ipRemote);
			}
			set
			{
				m_ipRemote = value;
			}
		}

		public int PortRemote
		{
			get
			{
				return (m_portRemote);
			}
			set
			{
				m_portRemote = value;
			}
		}

		public string LoginUser
		{
			get { return (m_loginUser); }
			set { m_loginUser = value; }
		}

		public string LoginPassword
		{
			get { return (m_loginPasswrd); }
			set { m_loginPasswrd = value; }
		}

		public bool LoggedIn
		{
			get { return (m_b_loggedIn); }
			set { m_b_loggedIn = value; }
		}
		
		/// <summary>
		/// Built anew on every read, so it shows whatever IPRemote and PortRemote hold at that
		/// moment.
		/// </summary>
		public string ConnectionID
		{
			get { return (getConnectionID()); }
		}

		public object Tag
		{
			get { return (m_tag); }
			set { m_tag = value; }
		}
	
		public System.Text.Encoding Encoding
		{
			get { return (m_encoding); }
			set { m_encoding = value; }
		}

		public Thread ThreadReceive
		{
			get { return (m_threadReceive); }
			set { m_threadReceive = value; }
		}

		public Socket Socket
		{
			get { return (m_socket); }
			set
			{
				// NoDelay turns off Nagle's algorithm, so short command replies leave at once
				// instead of waiting to be merged with later data.
				m_socket = value;
				if (m_socket != null)
				{
					m_socket.NoDelay = true;
				}
			}
		}
		#endregion

		/// <summary>
		/// Creates a new client connection
		/// </summary>
		/// <param name="ftp">a reference to the Ftp instance to which this connection belongs</param>
        /// <param name="socket">The accepted TCP/IP socket</param>
		/// <param name="bufferSize">the receiving buffer size</param>
        public FtpConnection(Ftp ftp, Socket socket, int bufferSize)
        {
			Socket				= socket;
			
            // The socket's own receive buffer is set to twice the size of m_buffer, the array each
            // single read fills.
            socket.ReceiveBufferSize = bufferSize * 2;

			m_ftp				= ftp;

            m_buffer            = new byte[bufferSize];

            StateCtrl			= FTP_STATE_CTRL.DISCONNECTED;
			StateData			= FTP_STATE_DATA.DISCONNECTED;

			m_ipLocal			= "";
			m_ipRemote			= "";
			m_portRemote		= 0;
			m_loginUser			= null;
			m_loginPasswrd		= null;
			m_b_loggedIn		= false;
            m_encoding          = Encoding.ASCII;   // strange but true !!

            // threads for handling RX and TX queueus
            m_b_alive = true;
            // Both queue threads start here, before StartReceiving, and keep looping until
            // m_b_alive is false or the socket is null.
            m_queueRX = new Queue(100);
            m_eventRX = new ManualResetEvent(false);
            m_threadRX = new Thread(new ThreadStart(ThreadRX));
            m_threadRX.Start();
            m_queueTX = Queue.Synchronized(new Queue(100));
            m_eventTX = new ManualResetEvent(false);
            m_threadTX = new Thread(new ThreadStart(ThreadTX));
            m_threadTX.Start();

        }

		/// <summary>
		/// Only clears the alive flag and signals the events through Dispose; the socket itself is
		/// not closed here.
		/// </summary>
		~FtpConnection()
		{
			Dispose();
		}

		/// <summary>
		/// Setting both events wakes the queue threads at once, so they see m_b_alive as false
		/// without waiting out their one-second timeout.
		/// </summary>
		public void Dispose()
		{
            // Stop handling RX and TX queueus
            m_b_alive = false;
            m_eventRX.Set();
            m_eventTX.Set();
        }

        /// <summary>
        /// This thread handles the receivd queue of messages (one or more).
        /// </summary>
        public void ThreadRX()
        {
            // Loops until the connection is marked dead; an exception while handling a message
            // marks it dead and reports the lost connection.
            while (m_b_alive && m_socket != null)
            {
                // The one-second timeout lets the loop recheck m_b_alive and the socket even when
                // the event is never set; the flags are checked again after waking because Dispose
                // sets the event too.
                if (m_eventRX.WaitOne(1000, true) && m_b_alive && m_socket != null)
                {
                    // Resetting before draining means a Set that happens during the drain is not
                    // lost: the item is either picked up by this loop or wakes the next wait.
                    m_eventRX.Reset();
                    try
                    {
                        // handle each message in the queue
                        while (m_queueRX.Count > 0)
                        {
                            string message = (string)m_queueRX.Dequeue();
                            HandleReceivedString(message);
                        }
                    }
                    catch (Exception)
                    {
                        m_b_alive = false;
                        // lost connection
                        if (m_ftp != null)
                        {
                            m_ftp.LostConnection(this, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This thread handles the sending queue of messages (one or more).
        /// </summary>
        public void ThreadTX()
        {
            while (m_b_alive && m_socket != null)
            {
                if (m_eventTX.WaitOne(1000, true) && m_b_alive && m_socket != null)
                {
                    // Same reset-then-drain order as ThreadRX, so data queued by Send while this
                    // loop runs is still sent.
                    m_eventTX.Reset();
                    try
                    {
                        // handle each message in the queue
                        while (m_queueTX.Count > 0)
                        {
                            byte[] data = (byte[])m_queueTX.Dequeue();
                            // Each queued array goes out in order with a blocking send; any
                            // failure ends the thread and reports a lost connection.
                            m_socket.Send(data, data.Length, SocketFlags.None);
                        }
                    }
                    catch (Exception)
                    {
                        m_b_alive = false;
                        // lost connection
                        if (m_ftp != null)
                        {
                            m_ftp.LostConnection(this, false);
                        }
                    }
                }
            }
        }
                
		/// <summary>
		/// With the constructor's defaults and a socket present the result is ":0:" followed by the
		/// socket handle, until IPRemote and PortRemote are assigned; without a socket the handle
		/// part is left off.
		/// </summary>
		public string getConnectionID()
		{
            if(Socket != null)
                return(m_ipRemote + ":" + m_portRemote.ToString() + ":" + Socket.Handle.ToString());
            
            return(m_ipRemote + ":" + m_portRemote.ToString());
		}

        public void StartReceiving()
        {
            try
            {
                // The mode is read once here; the async path re-arms itself from OnReceive, while
                // the sync path runs its own thread.
                if (m_ftp.ASyncReceive)
                {
                    m_socket.BeginReceive(m_buffer, 0, m_buffer.Length, SocketFlags.None, new AsyncCallback(OnReceive), null);
                }
                else
                {
                    // Does get us the discussed possibility to be able to abort receiving correct
                    m_receiveFinished = new ManualResetEvent(false);
                    m_receiveFinished.Reset();
                    m_threadReceive = new Thread(new ThreadStart(ThreadReceiveProcess));
                    // The thread name is taken from ConnectionID at this moment, so it keeps the
                    // address and port set before StartReceiving.
                    m_threadReceive.Name = this.ConnectionID;
                    m_threadReceive.Start();
                }
            }
            catch (Exception ex)
            {
                if (m_ftp != null)
                {
                    m_ftp.Error(this, FTP_ERR.SOCKET, "Error instantiating 'FtpReceive'", ex);
                }
            }
        }

        /// <summary>
        /// Only one receive is pending at a time: the data in m_buffer is handled before the next
        /// BeginReceive is issued, so the next read cannot overwrite it while it is still being
        /// handled.
        /// </summary>
        public void OnReceive(IAsyncResult ar)
        {
            try
            {
                if (Socket != null && Socket.Connected)
                {
                    // Read data from the client socket.
                    int bytesRead = 0; // number of received Bytes

                    try
                    {
                        bytesRead = Socket.EndReceive(ar);
                    }
#pragma warning disable 0168
                    catch (Exception ex)
                    {
                        // A failed EndReceive is treated like a zero-byte read, so it takes the
                        // lost-connection branch below.
                        bytesRead = -1; // Make sure we jump out below when we catch it here !!!
                    }
#pragma warning restore 0168
                    // A zero-byte read means the peer has shut down its side of the connection.
                    if (bytesRead > 0)
                    {
                        HandleReceivedData(bytesRead);
                    }
                    else // check existential activity
                    {
                        // When m_ftp is null there is no return, but the re-arm below needs m_ftp,
                        // so no new receive is started.
                        m_b_alive = false;
                        // lost connection
                        if (m_ftp != null)
                        {
                            m_ftp.LostConnection(this, false);
                            return; // get's us out of this thread
                        }
                    }

                    // Keep receiving
                    if (m_ftp != null && this.IsConnected() && ! m_ftp.m_b_disConnect)
                    {
                        // Reached only while the connection is still open, alive, and the owning
                        // Ftp has not asked to disconnect.
                        try
                        {
                            Socket.BeginReceive(m_buffer, 0, m_buffer.Length, SocketFlags.None, new AsyncCallback(OnReceive), null);
                        }
                        catch (Exception ex)
                        {
                            if (m_ftp != null)
                            {
                                m_ftp.Error(this, FTP_ERR.SOCKET, "Error begin-receiving data in 'Receive'", ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_ftp != null)
                {
                    m_ftp.Error(this, FTP_ERR.SOCKET, "Error receiving data in 'Receive'", ex);
                    m_ftp.Close(this);
                }
            }
        }

        /// <summary>
        /// True only when a socket exists, it reports Connected, and Alive is still set; an
        /// exception is reported and gives false.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                if (m_socket != null)
                {
                    if (m_socket.Connected && Alive)
                    {
                        return (true);
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_ftp != null)
                {
                    m_ftp.Error(this, FTP_ERR.SOCKET, "Error calling 'IsConnected'", ex);
                }
            }

            return (false);
        }

        /// <summary>
        /// Polls instead of blocking on Receive, so the loop can notice m_b_disConnect or a cleared
        /// Alive flag between reads.
        /// </summary>
        public void ThreadReceiveProcess()
        {
            try
            {
                m_ftp.FtpEvent(this, FTP_EVENT_TYPE.MESSAGE, "Receive thread is up and running, waiting for data", true);
                while (m_ftp != null && IsConnected() && !m_ftp.m_b_disConnect)
                {
                    // Data in queue?
                    if (Socket.Available > 0)
                    {
                        // Read incoming data
                        int bytesRead = Socket.Receive(m_buffer, 0, m_buffer.Length, SocketFlags.None);

                        // Handle it...
                        HandleReceivedData(bytesRead);
                    }
                    else if (Socket.Poll(0, SelectMode.SelectRead) && Socket.Available == 0)
                    {
                        // Readable with nothing to read: the other side has closed the connection.
                        m_b_alive = false;
                        // Poll reports readable while Available is zero only when the peer has
                        // closed, so this is the clean-close exit.
                        m_ftp.LostConnection(this, false);
                        break;
                    }

                    // Applied after each pass, including passes that read data, so the sleep value
                    // sets the polling rate.
                    Thread.Sleep(m_ftp.m_sleepReceive);
                }
            }
            catch (Exception ex)
            {
                if (m_ftp != null)
                {
                    m_ftp.Error(this, FTP_ERR.SOCKET, "Error receiving data in 'ThreadProc'", ex);
                }
            }

            // Each exit step has its own try, so a failure in one does not skip the later ones;
            // m_receiveFinished is set even when the loop ended by exception.
            try
            {
                m_receiveFinished.Set();
            }
            catch { }
            try
            {
                m_ftp.FtpEvent(this, FTP_EVENT_TYPE.MESSAGE, "Exiting receive", true);
            }
            catch { }
            try
            {
                ThreadReceive = null;
            }
            catch { }
        }

        /// <summary>
        /// Outside TCP-only mode this splits text into lines, keeping any tail without a newline
        /// for the next call; in TCP-only mode the raw text goes straight to FtpEvent.
        /// </summary>
        public void HandleReceivedString(string data)
        {
            char[] newLine = { '\n' };
            try
            {
                if (!m_ftp.UseAsTcpIpOnly)
                {
                    // Example: with an empty m_rxPartial and data "USER a\r\nPA", the last newline
                    // is at index 7, "PA" is kept for later, and "USER a\r\n" splits into "USER
                    // a\r" and ""; a later "SS b\r\n" completes "PASS b". Text with no newline
                    // gives an index of -1, so all of it is kept and nothing is processed.
                    data = m_rxPartial + data;
                    int lastNewLine = data.LastIndexOf('\n');
                    m_rxPartial = data.Substring(lastNewLine + 1);
                    string[] messages = data.Substring(0, lastNewLine + 1).Split(newLine);
                    foreach (string msg in messages)
                    {
                        // Skips the empty piece that Split yields after the final newline.
                        if (msg != null && msg != "")
                        {
                            // Strip Carriage Return
                            string ftpmessage = msg.Replace("\r", "");

                            // Check for empty messages originating from line continuations (RFC 25....p. 5)
                            if (ftpmessage != null && ftpmessage != "")
                            {
                                // Each line is handed to ProcessCommand first and only then
                                // reported as a RECEIVE event.
                                m_ftp.ProcessCommand(this, ftpmessage); //parse commands line by line
                                m_ftp.FtpEvent(this, FTP_EVENT_TYPE.RECEIVE, ftpmessage, false);
                                // In synchronous mode each line is followed by a pause of the same
                                // length as the receive loop's sleep.
                                if (!m_ftp.ASyncReceive)
                                {
                                    Thread.Sleep(m_ftp.m_sleepReceive);
                                }

                                // check for quit request
                                if (ftpmessage.CompareTo("QUIT") == 0)
                                {
                                    // goodbye ...
                                    if (m_ftp != null)
                                    {
                                        // QUIT is matched on the whole line and is case sensitive;
                                        // the 221 reply overrides async sending so it is written
                                        // on the socket before Close runs.
                                        Send(m_ftp.Encode(m_ftp.Encoding, "221"), true);
                                    }
                                    // Close...
                                    m_ftp.Close(this);
                                    // Any lines after QUIT in the same batch are dropped.
                                    break;
                                }
                            }
                            else
                            {
                                // Reached for a line that was only a carriage return, which
                                // becomes empty once "\r" is stripped.
                                m_ftp.Error(this, FTP_ERR.UNKNOWN, "Empty command in reply list!", null); 
                            }
                        }
                    }
                }
                else
                {
                    // No line buffering here: m_rxPartial is neither read nor changed in TCP-only
                    // mode.
                    m_ftp.FtpEvent(this, FTP_EVENT_TYPE.RECEIVE, data, false); 
                }
            }
            catch (Exception ex)
            {
                m_ftp.Error(this, FTP_ERR.UNKNOWN, "Unexpected error in Ftp HandleReceivedString", ex);
            }
        }

        /// <summary>
        /// Non-positive counts are ignored; callers pass how many bytes of m_buffer were filled by
        /// the last read.
        /// </summary>
        public void HandleReceivedData(int bytes)
        {
            try
            {
                if (bytes > 0)
                {
                    // When the hook returns true it has taken the bytes, and they are not decoded
                    // or parsed as commands.
                    if (!m_ftp.FtpReceivedDataHook(this, m_buffer, bytes))
                    {
                        // Decoded with this connection's encoding, ASCII unless changed through
                        // the Encoding property.
                        string data = m_ftp.Decode(m_encoding, m_buffer, 0, bytes);
                        HandleReceivedString(data);
                    }
                }
            }
            catch (Exception ex)
            {
                m_ftp.Error(this, FTP_ERR.UNKNOWN, "Unexpected error in Ftp HandleReceivedData", ex);
            }
        }

        /// <summary>
        /// True means the bytes were written or queued, not that the peer got them; a dead
        /// connection or a SocketException gives false, while other exceptions reach the caller.
        /// </summary>
        public bool Send(byte[] data, bool b_overruleASync)
        {
            try
            {
                if (Alive && m_socket != null)
                {
                    // Writing directly blocks the caller until the socket accepts the data;
                    // otherwise the bytes join the TX queue and the event wakes ThreadTX.
                    if ( ! m_ftp.ASyncSend || b_overruleASync )
                        m_socket.Send(data, data.Length, SocketFlags.None);
                    else
                    {
                        // queue for later transmission
                        m_queueTX.Enqueue(data);
                        m_eventTX.Set();
                    }

                    return (true);
                }
            }
            catch (SocketException)
            {
            }

            return (false);
        }
        /// <summary>
        /// Follows the ASyncSend setting, so with async sending on the data is only queued when
        /// this returns.
        /// </summary>
        public bool Send(byte[] data)
        {
            return Send(data, false);
        }
    }
}
