/*
 * Drives an FTP control connection, or a plain TCP one, plus active-mode data transfers on top of
 * the Ftp base class and a single FtpConnection. Open connects asynchronously, waits on
 * m_connectOK and starts receiving; each received line then comes in through ProcessCommand, which
 * queues it in m_replyList and signals m_eventDataIn. unsafe_Command clears stale replies, sends a
 * line and lets Wait4Reply and CheckReply match an expected positive or negative code, retrying on
 * send failures and timeouts. Put, Get and List open a listening socket, announce it with PORT,
 * send the transfer command and block on event pairs that the accept callbacks set while moving
 * the bytes. Login, Command, Put, Get and List take lock(this), so they do not interleave; they
 * share state with the callbacks through fields such as m_err, m_fileLocal and the data sockets.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Text;
using System.Net;
using System.Net.Sockets;
using ftp;

namespace ftpclient
{ 
	/// <summary>
	/// This class implements access to an FTP server.
	/// </summary>
	public class FtpClient : Ftp
	{
		/// <summary>
		/// SLEEP_RECEIVE serves twice: as the initial m_sleepReceive and as the number of 200 ms
		/// sleeps Close(true) spends waiting for the receive thread before aborting it.
		/// </summary>
		private const int SLEEP_RECEIVE = 10; // 10 * 200 = 2000 ms.

		// Constructor & Destructor //
		#region constructor - destructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public FtpClient()
		{
			// All connection state starts empty. m_connection and m_replyList stay null until
			// OpenSingleIP creates them, so Login, ClearReceiveList and the transfer methods need
			// a successful Open first.
			this.m_connection = null;

			this.m_user     = ""; // default user
			this.m_passwrd  = ""; // default password

			this.m_byteRec  = null;
			this.m_byteSnd  = null;

			// creating events
			this.m_connectOK      = new ManualResetEvent(false);
			// Every event is manual-reset and starts unsignalled. Each stays set until it is
			// explicitly reset: Wait4Reply resets after each wait, Put, Get and List reset before
			// a transfer, OpenSingleIP before connecting, and Close on shutdown.
			this.m_eventDataIn    = new ManualResetEvent(false);
			this.m_listOK         = new ManualResetEvent(false);
			this.m_putOK          = new ManualResetEvent(false);
			this.m_getOK          = new ManualResetEvent(false);
			this.m_putFinished    = new ManualResetEvent(false);
			this.m_getFinished    = new ManualResetEvent(false);
			this.m_listFinished   = new ManualResetEvent(false);

			// While this is null, ProcessCommand drops incoming lines but still signals
			// m_eventDataIn.
			this.m_replyList    = null; // lock object
			this.m_sleepReceive = SLEEP_RECEIVE;

		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~FtpClient()
		{
			// no error checking
			this.Dispose();
		}


		/// <summary>
		/// Explicitly dispose FtpClient object.
		/// </summary>
		public override void Dispose()
		{
			// Setting m_b_dispose first makes any later OpenSingleIP return FTP_ERR_NOT_VALID, so
			// a disposed client cannot reconnect.
			this.m_b_dispose = true;
			this.Close(false);
			this.SetLogging(null);
			base.Dispose ();
			// Disposed once: the destructor would close again and report it to a listener that is gone.
			GC.SuppressFinalize(this);
		}

		#endregion


		/// <summary>
		/// Reply lines from the server, in arrival order. ProcessCommand adds to it and CheckReply
		/// and ClearReceiveList remove from it, all locking the list itself rather than this.
		/// </summary>
		protected ArrayList m_replyList;
		/// <summary>
		/// The local and remote file names of the running Put or Get are kept in fields because the
		/// accept callbacks receive only the IAsyncResult.
		/// </summary>
		protected string m_fileLocal;
		protected string m_fileRemote;
		/// <summary>
		/// Transfer buffers are allocated lazily at 1024 bytes by CreateDataReceiveBuffer and
		/// CreateDataSendBuffer and are reused by every later transfer.
		/// </summary>
		protected byte[] m_byteRec;
		protected byte[] m_byteSnd;
		/// <summary>
		/// Text of the most recent listing, rebuilt by callbackListAccepted and read by List(bool,
		/// ref string).
		/// </summary>
		protected string m_list;

		// FtpClient events:
		protected ManualResetEvent m_listOK;
		/// <summary>
		/// Set by ProcessCommand whenever a reply line is queued; Wait4Reply waits on it and resets
		/// it.
		/// </summary>
		protected ManualResetEvent m_eventDataIn;
	 
		// binary data transfer
		//
		protected ManualResetEvent m_putOK;      // initiate command has been send and replyed
		protected ManualResetEvent m_getOK;
		protected ManualResetEvent m_putFinished; // data transfer has been made
		protected ManualResetEvent m_getFinished;
		/// <summary>
		/// The accept callbacks set the *Finished events on every path through them, which is what
		/// releases the untimed WaitOne in unsafe_DataTransfer.
		/// </summary>
		protected ManualResetEvent m_listFinished;

		/// <summary>
		/// The single control connection. It is null before Open, after Close and after a failed
		/// OpenSingleIP.
		/// </summary>
		protected FtpConnection m_connection;

		public FtpConnection FtpConnection
		{
			get
			{
				return this.m_connection;
			}
		}

		/// <summary>
		/// Forwards to the connection's receive thread. m_connection must be non-null here, or the
		/// access throws NullReferenceException.
		/// </summary>
		public Thread ThreadReceive
		{
			get
			{
				return this.m_connection.ThreadReceive;
			}
			set
			{
				this.m_connection.ThreadReceive = value;
			}
		}

		// Method //

		#region connection method

		private void callbackCtrlConnected(IAsyncResult ar)
		{
			// Completes the BeginConnect started in OpenSingleIP. Unless ar or its state is null,
			// it sets m_connectOK even when EndConnect throws, so OpenSingleIP wakes either way
			// and tells success from failure by Socket.Connected.
			if (ar == null) return;
			try
			{
				if (ar.AsyncState == null) return;

				Socket listener = (Socket)ar.AsyncState;
				// After a connect timeout, OpenSingleIP sets m_b_disConnect and closes the socket,
				// so here EndConnect is skipped for that closed socket.
				if (!this.m_b_disConnect) listener.EndConnect(ar);
			}
			catch (Exception e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
			m_connectOK.Set();
		}

		#endregion connection


		#region receive commands method

		/// <summary>
		/// Returns true once a queued reply matches either code, and b_OK tells which: true for
		/// reply2Wait4OK, false for reply2Wait4NOK. When both codes are null there is nothing to
		/// wait for, and that counts as OK. It returns false when m_timeoutReply passes with no new
		/// data, or on an exception. A match replaces the ref string with the full reply line.
		/// </summary>
		private bool Wait4Reply(ref string reply2Wait4OK, ref string reply2Wait4NOK, ref bool b_OK)
		{
			try
			{
				if (reply2Wait4OK == null && reply2Wait4NOK == null)
				{
					b_OK    = true;
					return true;
				}
				bool r_wait    = true;
				b_OK    = false;
				// Replies that arrived before this call are checked first, so an answer that came
				// back quickly is not missed while waiting for the next signal.
				if (reply2Wait4OK != null && this.CheckReply(ref reply2Wait4OK))
				{
					b_OK    = true;
					return true;
				}
				if (reply2Wait4NOK != null && this.CheckReply(ref reply2Wait4NOK))
				{
					return true;
				}

				while (r_wait)
				{
					// A timeout makes r_wait false, but the list is still checked once more before
					// the loop ends. Each new line restarts the full timeout, so the total wait
					// can exceed m_timeoutReply while unrelated lines keep arriving.
					r_wait = this.m_eventDataIn.WaitOne(this.m_timeout.m_timeoutReply, true);
					// The event is reset before checking, so a line queued after this point sets
					// it again and wakes the next wait.
					this.m_eventDataIn.Reset();
					if (reply2Wait4OK != null && this.CheckReply(ref reply2Wait4OK))
					{
						b_OK    = true;
						return true;
					}
					if (reply2Wait4NOK != null && this.CheckReply(ref reply2Wait4NOK))
					{
						return true;
					}
				}
			}
			catch(Exception e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "Exception", e); 
			}
			return false;
		}

		public void ClearReceiveList()
		{
			// Drops unread replies so that the next command cannot match a line left over from an
			// earlier exchange. A debug event is raised only when something is actually discarded.
			lock(this.m_replyList)
			{
				if (this.m_replyList.Count != 0)
				{
					this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Clearing reply list !", true);
				}
				this.m_replyList.Clear();
			}
		}
		#endregion

		#region open - close

		public FTP_ERR Open(string ipServer, int portCtrlRemote)
		{
			// No local port binding and no confirmation string, so no server greeting is awaited.
			return this.Open(ipServer, portCtrlRemote, 0, null);
		}


		public FTP_ERR Open(string ipServer, int portCtrlRemote, int portCtrlLocal)
		{
			return this.Open(ipServer, portCtrlRemote, portCtrlLocal, null);
		}


		public FTP_ERR Open(string ipServer, int portCtrlRemote, int portCtrlLocal, string confirmation)
		{
			// ipServer may hold several addresses separated by ';'. Each is tried in turn with
			// OpenSingleIP, and the first success returns FTP_ERR_OK; if every attempt fails,
			// m_err holds the result of the last one. For example, "a;b" tries a and moves on to b
			// only if a fails.
			char[] splitter = {';'};
			this.m_err    = FTP_ERR.FTP_UNEXPECTED_ERROR;
			try
			{
			string[] ipAddresses    = ipServer.Split(splitter);
			for (int ii    = 0; ii < ipAddresses.Length; ii++)
			{
				if (this.OpenSingleIP(ipAddresses[ii],portCtrlRemote,portCtrlLocal, confirmation) == FTP_ERR.FTP_ERR_OK) return FTP_ERR.FTP_ERR_OK;
				}
			}
			catch (Exception e)
			{
				this.m_err    = this.Error(this.m_connection, FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e);
				this.Close(); // cleanup resources
			}
			return this.m_err;
		}


		private FTP_ERR OpenSingleIP(string ipServer, int portCtrlRemote, int portCtrlLocal, string confirmation)
		{
			// Connects to one literal IP address. IPAddress.Parse throws on host names, and that
			// ends as FTP_UNEXPECTED_ERROR. Every failure jumps to ERROR, whose Close releases the
			// half-built connection; on success m_err is still FTP_ERR_OK as set before the try.
			if (this.m_b_dispose) return FTP_ERR.FTP_ERR_NOT_VALID;

			// Closing first lets Open be called on a client that is already connected: the
			// previous connection is shut down, with QUIT in FTP mode.
			this.Close(); // cleanup resources
			
			this.m_portCtrlLocal  			= portCtrlLocal;
			this.m_portCtrlRemote 			= portCtrlRemote;

			// A fresh reply list per connection, so that replies from an earlier session are never
			// matched.
			this.m_replyList      = new ArrayList();

			this.m_err = FTP_ERR.FTP_ERR_OK;

			try
			{
				this.FtpEvent(null, FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Creating socket", false);
				this.m_ipAddrRemote   = IPAddress.Parse(ipServer);
				this.m_ipEndRemote    = new IPEndPoint(this.m_ipAddrRemote, this.m_portCtrlRemote);
				this.m_connection 		= new FtpConnection(this, new Socket(this.m_ipEndRemote.AddressFamily,
											SocketType.Stream, ProtocolType.Tcp), this.m_bufferSize);
				this.m_connection.IPLocal = this.m_ipLocal;
				this.m_connection.IPRemote = ipServer;
				this.m_connection.PortRemote = portCtrlRemote;
				this.m_connection.Encoding = this.m_encoding;

				if (this.m_connection.Socket == null)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "Error creating socket", null);
					goto ERROR;
				}
				// With a local port of 0 the OS chooses the local endpoint; otherwise m_ipLocal
				// must hold a parsable address.
				if (this.m_portCtrlLocal != 0)
				{
					this.m_ipAddrLocal   = IPAddress.Parse(this.m_ipLocal);
					this.m_ipEndLocal    = new IPEndPoint(this.m_ipAddrLocal, this.m_portCtrlLocal);
					this.m_connection.Socket.Bind(this.m_ipEndLocal);
				}

				// Create control connection socket
				LingerOption lin    = new LingerOption (true, 1);
				// With linger on and a 1 second limit, closing the socket waits up to one second
				// for unsent data.
				this.m_connection.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lin);

				this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG,"Connecting to server '" + ipServer + ":" + portCtrlRemote + "'", true);

				// Connect to the remote control port.
				this.m_connectOK.Reset();
				// With m_b_disConnect false, callbackCtrlConnected calls EndConnect; the flag is
				// set again on timeout and by Close.
				this.m_b_connect = true;
				this.m_b_disConnect   = false;
				this.m_connection.Socket.BeginConnect(this.m_ipEndRemote, new AsyncCallback(callbackCtrlConnected), this.m_connection.Socket);

				// Waits up to m_timeoutConnect. callbackCtrlConnected sets the event on both
				// success and failure.
				if (!this.m_connectOK.WaitOne(this.m_timeout.m_timeoutConnect, true))
				{
					this.m_b_disConnect = true;
					this.m_connection.Socket.Close();
					this.FtpEvent(this.m_connection, FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "... connecting to server - TIMEOUT", true);
					this.m_err = FTP_ERR.FTP_TIMEOUT;
					goto ERROR;
				}
				// Also reached when EndConnect threw, because the callback still set the event; a
				// failed connect is detected here.
				if (!this.m_connection.Socket.Connected)
				{
					this.m_err    = this.Error(this.m_connection, FTP_ERR.FTP_SOCKET_ERROR, "FAILED - Not connected", null);
					goto ERROR;
				}

				// Receiving must start before any command is sent, because replies reach
				// m_replyList only through ProcessCommand.
				this.m_connection.StartReceiving();
				this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Started listening " + (this.ASyncReceive ? " asynchroniously" : "thread [threadID=" + this.m_connection.ThreadReceive.ManagedThreadId.ToString() + "]"), true);

				// The greeting is skipped in TCP-only mode or when no confirmation string is
				// given. Otherwise a line whose first three characters equal confirmation must
				// arrive within m_timeoutReply; for example, confirmation "220" is matched by a
				// line beginning with 220.
				if(!this.m_b_useAsTcpIPOnly && confirmation != null && "" != confirmation)
				{
					bool b_waiting    = false;
					string reply2Wait4OK    = confirmation;
					string reply2Wait4NOK    = null;
					this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Waiting for server confirmation ...", true);
					if (this.Wait4Reply(ref reply2Wait4OK, ref reply2Wait4NOK, ref b_waiting)) 
						this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "... confirmed", true);
					else 
					{
						this.m_err    = this.Error(this.m_connection,FTP_ERR.FTP_TIMEOUT, "TIMEOUT - No server confirmation", null);
						goto ERROR;
					}
					this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Connected to FTP server", true);
					this.StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_OPEN);
				}
				this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Connected to TCP/IP server", true);
				this.StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_OPEN);
			}
			catch (SocketException e)
			{
				this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "SocketException", e);
				goto ERROR;
			}
			catch (Exception e)
			{
				this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e);
				goto ERROR;
			}
			return this.m_err;
ERROR:
			this.Close(); // cleanup resources                
			return this.m_err;
		}


		/// <summary>
		/// Creates datareceive buffer
		/// </summary>
		public void CreateDataReceiveBuffer()
		{
			try
			{
				// Allocates only on the first call; later calls keep the same buffer.
				this.m_byteRec	= ( m_byteRec==null ? new Byte[1024] : m_byteRec);
			}
			catch (Exception e)
			{
				Error(this.m_connection, FTP_ERR.FTP_UNEXPECTED_ERROR, "Error while creating data receive buffer.", e); 
			}
		}

		/// <summary>
		/// Creates data send buffer
		/// </summary>
		public void CreateDataSendBuffer()
		{
			try
			{
				this.m_byteSnd			= (m_byteSnd==null ? new Byte[1024] : m_byteSnd);
			}
			catch (Exception e)
			{
				Error(this.m_connection, FTP_ERR.FTP_UNEXPECTED_ERROR, "Error while creating data send buffer.", e); 
			}
		}

		/// <summary>
		/// Checks if the socket is still connected
		/// </summary>
		public bool IsConnected()
		{
			try
			{
				// Counts as connected only when the connection and its socket exist, the
				// connection reports Alive and the socket reports Connected. Socket.Connected
				// reflects the last socket operation, not a fresh probe.
				if (this.m_connection != null && this.m_connection.Socket != null && this.m_connection.Alive && this.m_connection.Socket.Connected) return true;
			}
			catch (Exception e)
			{
				Error(this.m_connection, FTP_ERR.FTP_UNEXPECTED_ERROR, "Error while checking the socket's connection state.", e); 
			}
			return false;
		}


		public FTP_ERR Close(bool b_wait4ReceiveThread)
		{
			// This can be called when nothing is open: with m_connection null, it only resets the
			// events, reports the CLOSED state and cleans up the data sockets.
			int count = 0;
			this.m_err			= FTP_ERR.FTP_ERR_OK;
			try
			{
				// Set first so that a pending connect callback skips EndConnect.
				this.m_b_disConnect = true;

				if (this.m_connection != null)
				{
					// Wait for the receive thread to stop
					if (b_wait4ReceiveThread)
					{
						// With b_wait4ReceiveThread set, it polls up to SLEEP_RECEIVE times at 200
						// ms, 2 seconds in total, for the receive thread reference to clear, then
						// aborts the thread.
						for (count = 0; this.m_connection.ThreadReceive != null && count < SLEEP_RECEIVE; count++)
						{
							Thread.Sleep(200);
						}
						if (this.m_connection.ThreadReceive != null)
						{
							this.m_connection.ThreadReceive.Abort();
							this.m_connection.ThreadReceive  = null;
						}
					}

					this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Closing connection", false);
					if (this.m_connection.Socket != null)
					{
						if (this.m_connection.Socket.Connected)
						{
							// QUIT goes through unsafe_Command with no expected reply, so
							// Wait4Reply returns at once and Close never waits for the server's
							// answer.
							if (!this.m_b_useAsTcpIPOnly)
							{
								string reply2Wait4OK   = null;
								this.unsafe_Command("QUIT", ref reply2Wait4OK, null);
							}
							this.m_connection.Socket.Shutdown(SocketShutdown.Both);
						}
						this.m_connection.Socket.Close();
						this.m_connection.Socket	= null;
					}
					this.m_connection.Dispose();
					this.m_connection 				= null;
				}

				// Clears transfer and data signals so a later session does not see ones left from
				// this session. The *OK events are reset by Put, Get and List themselves.
				if (this.m_putFinished != null)   this.m_putFinished.Reset();
				if (this.m_getFinished != null)   this.m_getFinished.Reset();
				if (this.m_listFinished != null)  this.m_listFinished.Reset();
				if (this.m_eventDataIn != null)   this.m_eventDataIn.Reset();
			}
			catch (SocketException e)
			{
				if (this.m_connection != null) this.m_connection.Socket = null;
				Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "SocketException", e);
			}
			catch(Exception e)
			{
				if (this.m_connection != null) this.m_connection.Socket = null;
				Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e);
			}
			// These steps run even after an exception, so the state ends CLOSED and the data
			// sockets are released.
			StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_CLOSED);
			this.unsafe_CleanUpDataTransfer();
			this.m_connection							= null;
			return this.m_err;
		}


		public FTP_ERR Close()
		{
			return this.Close(false);
		}

		public override FTP_ERR Close(FtpConnection connection)
		{
			// Ignores the connection argument and closes this client's single connection without
			// waiting for the receive thread.
			try
			{
				this.Close();
				return FTP_ERR.FTP_ERR_OK;
			}
			catch (Exception e)
			{
				this.Error(this.m_connection, FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception error", e);
			}
			return FTP_ERR.FTP_UNEXPECTED_ERROR;
		}

		public override void LostConnection(FtpConnection connection, bool b_safe2Remove)
		{
			try
			{
				// Only the current connection triggers Close; a connection object reported late,
				// after it was replaced, is ignored.
				if (this.m_connection == connection)  Close(connection);
			}
			catch (Exception e)
			{
				this.Error(this.m_connection, FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception error", e);
			}
		}
		#endregion


		#region login

		public FTP_ERR Login(string user, string passwrd)
		{
			FTP_ERR err;
			// In FTP mode this sends USER expecting 230 (logged in directly) or 331 (a password is
			// needed). On the 331 path, unsafe_Command returns FTP_ERR_NOK and PASS follows,
			// expecting 230, with the encrypt argument keeping the password out of the log as PASS
			// ***. m_user and m_passwrd are updated only after success. In TCP-only mode nothing
			// is sent and FTP_ERR_OK is returned.
			lock (this)
			{
				if (this.m_b_useAsTcpIPOnly) 
				{
					err    = FTP_ERR.FTP_ERR_OK;
					goto NORMALEXIT;
				}
				this.m_connection.LoggedIn  = false;
				this.m_connection.LoginUser = user;
				this.m_connection.LoginPassword = passwrd;
				string reply2Wait4OK        = "230";
				string reply2Wait4NOK       = "331";
				this.m_err = this.unsafe_Command("USER " + user, ref reply2Wait4OK, ref reply2Wait4NOK, "USER " + user);
				// FTP_ERR_NOK here means the negative code 331 matched, which for USER is the
				// normal password request, not a failure.
				if (FTP_ERR.FTP_ERR_NOK == this.m_err)
				{
					reply2Wait4OK        = "230";
					// No negative code is given, so any reply other than 230 leaves PASS to time
					// out and be resent for the remaining attempts.
					this.m_err = this.unsafe_Command("PASS " + passwrd, ref reply2Wait4OK, "PASS ***");
				}
				if (this.m_err == FTP_ERR.FTP_ERR_OK)
				{
					this.m_connection.LoggedIn   = true;
					this.m_user = this.m_connection.LoginUser;
					this.m_passwrd = this.m_connection.LoginPassword;
					this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Logged in to server [" + this.m_connection.IPRemote + "," + this.m_portCtrlRemote + "].");
					// Set the state to user logged in
					this.StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_LOGGED_IN);
				}
			}
			return this.m_err;
NORMALEXIT:
			return err;
		}
		#endregion


		#region command method

		private bool CheckReply(ref string reply)
		{
			// Scans m_replyList in arrival order for the first matching line: in FTP mode the
			// first three characters are compared, in TCP-only mode the whole line. On a match,
			// the ref argument is replaced by the full line and that line is removed from the
			// list; for example, reply "226" with a queued "226 Transfer complete" returns that
			// full text. A null reply counts as matched.
			bool found;
			try
			{
				if (reply == null) return true; // reply isn't given
				lock (this.m_replyList)
				{
					found    = false;
					foreach(string row in this.m_replyList)
					{
						if (!this.m_b_useAsTcpIPOnly)
							found    = (0 == reply.CompareTo(row.Substring(0, 3)));
						else
							found      = (0 == reply.CompareTo(row));
						if (found)
						{
							reply = (string)row.Clone();
							// Removing during foreach works only because the goto leaves the loop
							// at once; iterating further after Remove would throw.
							this.m_replyList.Remove(row);
							goto CHECK_SUCCESS;
						}
					}
				}
			}
			catch (Exception e)
			{
				this.Error(this.m_connection, FTP_ERR.FTP_UNEXPECTED_ERROR, "Checking reply", e);
			}
			return false;
CHECK_SUCCESS:
			return true;
		}

		private FTP_ERR unsafe_CommandRetry(string cmd, ref string reply2Wait4OK, ref string reply2Wait4NOK, ref bool b_OK, string encrypt)
		{
			// Makes one attempt: it encodes cmd with m_encoding, sends it and waits for either
			// reply. It returns FTP_ERR_OK whenever a reply matched and leaves b_OK to say which
			// one. A failed send or a missing reply becomes FTP_SOCKET_ERROR, logged with encrypt
			// in place of cmd when encrypt is given.
			this.m_err = FTP_ERR.FTP_ERR_OK;
			try
			{
				if (!this.m_connection.Alive) return FTP_ERR.FTP_ERR_NOT_VALID;
				byte[] byteCmd   = this.Encode(this.m_encoding, cmd);
				if (!this.m_connection.Send(byteCmd))
				{
					return this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "Unknown error while sending command " + (encrypt != null ? encrypt : cmd), null); 
				}

				if (!this.Wait4Reply(ref reply2Wait4OK, ref reply2Wait4NOK, ref b_OK))
				{
					return this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "TIMEOUT - No reply - Sending command " + (encrypt != null ? encrypt : cmd), null); 
				}
			}
			catch(Exception e)
			{
				return this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
			return this.m_err;
		}

		/// <summary>
		/// this function is a shortcut for calling unsafe_Command with ref param unused
		/// </summary>
		private FTP_ERR unsafe_Command(string cmd, string encrypt)
		{
			try
			{
				// A null OK code, together with the null NOK code the next overload adds, makes
				// Wait4Reply return immediately: the command is sent without waiting for any
				// reply.
				string reply2Wait4OK = null;
				return unsafe_Command(cmd, ref reply2Wait4OK, encrypt);
			}
			catch(Exception e)
			{
				return this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
		}

		/// <summary>
		/// this function is a shortcut for calling unsafe_Command with only 1 ref param
		/// </summary>
		private FTP_ERR unsafe_Command(string cmd, ref string reply2Wait4OK, string encrypt)
		{
			try
			{
				string reply2Wait4NOK = null;
				return unsafe_Command(cmd, ref reply2Wait4OK, ref reply2Wait4NOK, encrypt);
			}
			catch(Exception e)
			{
				return this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
		}

		// private method: can't be public
		private FTP_ERR unsafe_Command(string cmd, ref string reply2Wait4OK, ref string reply2Wait4NOK, string encrypt)
		{
			try
			{
				// Stale replies are dropped and the command is logged (as encrypt, if given)
				// before sending. In FTP mode each line gets CRLF.
				this.ClearReceiveList();
				if (encrypt == null) this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_RS, cmd, false);
				else this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_RS, encrypt, false);
				if (!this.m_b_useAsTcpIPOnly)
				{
					cmd = cmd + "\r\n";
					if (encrypt != null) encrypt = encrypt + "\r\n";
				}
				int nTry = 0;
				this.m_err = FTP_ERR.FTP_UNEXPECTED_ERROR; 
				bool b_OK = false;
				// Up to four attempts, for nTry 0 to 3, while the socket stays connected. Send
				// failures, timeouts and exceptions in unsafe_CommandRetry lead to a resend. For
				// example, a server that never answers gets the same command four times, each
				// followed by a wait of m_timeoutReply.
				while(this.m_connection.Socket.Connected && nTry <= 3 && this.m_err != FTP_ERR.FTP_ERR_OK)
				{
					if (nTry != 0) this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "RETRY [Sending command]: " + nTry);
					this.m_err = this.unsafe_CommandRetry(cmd, ref reply2Wait4OK, ref reply2Wait4NOK, ref b_OK, encrypt);
					// A matched negative code is final: FTP_ERR_NOK is returned here, skipping the
					// remaining attempts.
					if (this.m_err == FTP_ERR.FTP_ERR_OK && !b_OK) return FTP_ERR.FTP_ERR_NOK;
					nTry++;
				}
				// If the socket dropped, the retry result is replaced by FTP_ERR_NOT_VALID and the
				// control state is reported CLOSED.
				if (!this.m_connection.Socket.Connected)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOT_VALID, "Disconnected from server [" + this.m_connection.IPRemote + "].", null); 
					this.StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_CLOSED);
				}
			}
			catch(Exception e)
			{
				return this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
			return this.m_err;
		}

		#region public versions of private method

		public FTP_ERR Command(string cmd, string encrypt)
		{
			try
			{
				// The public Command overloads take lock(this), so a command cannot interleave
				// with Login, Put, Get or List running on another thread.
				lock (this)
				{
					this.m_err = this.unsafe_Command(cmd, encrypt);
				}
			}
			catch(Exception e)
			{
				return this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
			return this.m_err;
		} // Command were public


		public FTP_ERR Command(string cmd, ref string reply2Wait4OK, string encrypt)
		{
			try
			{
				lock (this)
				{
					this.m_err = this.unsafe_Command(cmd, ref reply2Wait4OK, encrypt);
				}
			}
			catch(Exception e)
			{
				return this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
			return this.m_err;
		} //command were public


		/// <summary>
		/// Sends a command to the FTP server.
		/// Can hide sensitive information (e.g. passwords) in the log.
		/// </summary>
		public FTP_ERR Command(string cmd, ref string reply2Wait4OK, ref string reply2Wait4NOK, string encrypt)
		{
			try
			{
				lock (this)
				{
					this.m_err = this.unsafe_Command(cmd, ref reply2Wait4OK, ref reply2Wait4NOK, encrypt);
					// Only this overload can see FTP_ERR_NOK, because the shorter overloads pass
					// no negative code; here it is also reported through Error.
					if (FTP_ERR.FTP_ERR_NOK == this.m_err) this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOK, "Got negative reply on command '" + (encrypt != null ? encrypt : cmd) + "'", null);
				}
			}
			catch(Exception e)
			{
				return this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
			return this.m_err;
		}
		#endregion //public versions of private methods

		#endregion
		
		#region reply method

		/// <summary>
		/// Processes data received from the server in the dataCallback.
		/// </summary>
		public override bool ProcessCommand(FtpConnection connection, string command)
		{
			try
			{
				// Queues every received line for CheckReply and signals m_eventDataIn to wake
				// Wait4Reply. It returns false on every path.
				if (this.m_replyList != null)
				{
					lock (this.m_replyList)
					{
						this.m_replyList.Add(command);
					}
				}
				this.m_eventDataIn.Set();
	    	}
		    catch(Exception e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Unexpected error in Ftp command processing", e); 
			}
			return false;
		}
		#endregion

		#region data transfer method (abort & callback)

		/// <summary>
		/// Aborts a data transfer command
		/// </summary>
		private void unsafe_DataTransferAbort()
		{
			try
			{
				// ABOR is sent without waiting for a reply, and any exception is swallowed, so
				// aborting never throws out of the cleanup paths.
				this.unsafe_Command("ABOR", null);
			}
			catch (Exception)
			{
			}
		}


		private FTP_ERR unsafe_DataTransfer(	string command, 
												ref string commandReply2Wait4OK, 
												ref string commandReply2Wait4NOK,
												AsyncCallback callbackAccepted, 
												ManualResetEvent transferAccepted, 
												ManualResetEvent transferFinished, 
												ref string transferReply2Wait4OK, 
												ref string transferReply2Wait4NOK)
		{
			// Active-mode sequence: listen on the control connection's local address, announce it
			// with PORT, send command expecting the command codes, and wait up to m_timeoutAccept
			// for the accept callback to set transferAccepted. After that it waits without limit
			// for transferFinished, closes the data sockets and finally waits for the transfer
			// codes. Every failure jumps to ERROR, which closes the data sockets, and m_err
			// carries the result.
			this.m_err = FTP_ERR.FTP_ERR_OK;
			try
			{
				// Find the ip address from the connect_sock
				string ip           = ((IPEndPoint)this.m_connection.Socket.LocalEndPoint).Address.ToString();

				// Create a data_sock endpoint (any port)
				IPEndPoint ep       = new IPEndPoint(((IPEndPoint)this.m_connection.Socket.LocalEndPoint).Address, 0);
				if (ep == null) 
				{
					this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Can't create an endpoint", null);
					goto ERROR;
				}

				// create a listening socket
				this.m_socketListen       = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				
				LingerOption lin    = new LingerOption (true, 1);
				this.m_socketListen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lin);

				this.m_socketListen.Bind(ep);
				this.m_socketListen.Listen(3);

				// Send the Port command
				string [] tokens  = ip.Split(new char[] {'.'}, 4);
				int port          = ((IPEndPoint) this.m_socketListen.LocalEndPoint).Port;
				string port_cmd   = "PORT " + tokens[0] + "," + tokens[1] + "," + tokens[2] + "," + tokens[3] + 
									"," + (port >> 8) + "," + (port & 0xFF);
				// 200 is awaited as acceptance of the port and 501 as rejection.
				string reply2Wait4OK = "200";
				string reply2Wait4NOK = "501";
				this.ClearReceiveList();
				this.m_err = this.unsafe_Command(port_cmd, ref reply2Wait4OK, ref reply2Wait4NOK, null); //send PORT command, out b_OK isn't used
				if (FTP_ERR.FTP_ERR_NOK == this.m_err) this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOK, "Got negative reply on command '" + port_cmd + "'", null);
				if (this.m_err != FTP_ERR.FTP_ERR_OK) goto ERROR;

				this.m_err = this.unsafe_Command(command, ref commandReply2Wait4OK, ref commandReply2Wait4NOK, null); //send (PUT|GET...) command, out b_OK isn't used
				if (FTP_ERR.FTP_ERR_NOK == this.m_err) this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOK, "Got negative reply on command '" + command + "'", null);
				if (this.m_err != FTP_ERR.FTP_ERR_OK) goto ERROR;

				StateDataChange(this.m_connection, FTP_STATE_DATA.FTP_STATE_DATA_PENDING);       // tell the world we have made the command
				
				FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Begin data transfer acceptance", true);
				// Begin accepting the data connection
				this.m_err = FTP_ERR.FTP_ERR_OK;
				// Cleared so that only the socket accepted for this transfer ends up in
				// m_socketAccept.
				this.m_socketAccept = null;
				transferAccepted.Reset();
				IAsyncResult ar = this.m_socketListen.BeginAccept(callbackAccepted, this);	//may throw exeption 
				if (ar == null)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Error beginning acceptance", null);
					goto ERROR;
				}

				// If unsafe_Accept fails, it never sets transferAccepted, so that failure also
				// ends here as a timeout.
				if (!transferAccepted.WaitOne(this.m_timeout.m_timeoutAccept, true))
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_TIMEOUT, "TIMEOUT - No reply on BeginAccept", null);
					goto ERROR; 
				}
				if (!this.m_connection.Socket.Connected)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOT_VALID, "Disconnected from server [" + this.m_connection.IPRemote + "].", null); 
					this.StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_CLOSED);
					goto ERROR;
				}
				// There is no timeout here; this relies on the accept callback setting
				// transferFinished on every path, including its error paths.
				transferFinished.WaitOne();
				if (!this.m_connection.Socket.Connected)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOT_VALID, "Disconnected from server [" + this.m_connection.IPRemote + "].", null); 
					this.StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_CLOSED);
					goto ERROR;
				}
				// The data sockets are closed before the final reply (such as 226) is read from
				// the control connection.
				this.unsafe_CleanUpDataTransfer();
				if (!this.m_connection.Socket.Connected)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOT_VALID, "Disconnected from server [" + this.m_connection.IPRemote + "].", null); 
					this.StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_CLOSED);
					goto ERROR;
				}
				bool b_OK    = false;
				// A matched negative code also fails here, because b_OK must be true.
				if (!this.Wait4Reply (ref transferReply2Wait4OK, ref transferReply2Wait4NOK, ref b_OK) || !b_OK)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "TIMEOUT - No transfer confirmation", null);
					goto ERROR;
				}
			}
			catch (SocketException e)
			{
				this.m_err    = this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "SocketException", e);
				goto ERROR;
			}
			catch (System.ApplicationException e)
			{
				this.m_err    = this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "ApplicationException", e);
				goto ERROR;
			}
			catch (Exception e)
			{
				this.m_err    = this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e);
				goto ERROR;
			}
			return this.m_err;
ERROR:
			this.unsafe_CleanUpDataTransfer();
			return this.m_err;
		}


		/// <summary>
		/// Acceptance of the data connection listening
		/// </summary>
		private FTP_ERR unsafe_Accept(ManualResetEvent actionOK, IAsyncResult ar)
		{
			try
			{
				// Runs on the accept callback's thread. EndAccept yields the data socket in
				// m_socketAccept, linger is set as on the control socket, and actionOK is set to
				// release unsafe_DataTransfer. Any failure returns an error without setting
				// actionOK.
				this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG,"Data transfer request accepted by server");
				if (this.m_socketListen == null)
				{
					return(this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR,"Error accepting - invalid 'listen' socket", null));
				}
				this.m_socketAccept = this.m_socketListen.EndAccept(ar);
				if (this.m_socketAccept == null)
				{
					return(this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR,"Error accepting - invalid 'accept' socket",null));
				}
				LingerOption lin = new LingerOption (true, 1);
				this.m_socketAccept.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lin);

				// Signal the main thread that a response has been received.
				actionOK.Set(); // send happened
			}
			catch (Exception e)
			{
				return(this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR,"Error accepting - exception.", e));
			}
			return FTP_ERR.FTP_ERR_OK;
		}

		/// <summary>
		/// Cleans up the data connection
		/// </summary>
		private void unsafe_CleanUpDataTransfer()
		{
			// Can be called repeatedly: each socket is closed only if present and then nulled.
			// Unless an exception intervenes, the data state ends IDLE.
			try
			{
				// Cleanup data connection sockets
				if (this.m_socketAccept != null)
				{
					// The accepted socket is shut down in both directions before Close; the
					// listener is simply closed.
					this.m_socketAccept.Shutdown(SocketShutdown.Both);
					this.m_socketAccept.Close();
					this.m_socketAccept = null;
				}
				if (this.m_socketListen != null)
				{
					// Close oncoming data connections until 
					// we shutdown
					this.m_socketListen.Close();
					this.m_socketListen = null;
				}

				this.StateDataChange(this.m_connection, FTP_STATE_DATA.FTP_STATE_DATA_IDLE);       // tell the world we are idle
			}
			catch (Exception e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Error cleaning up data transfer", e);
			}
		}

		#endregion

		#region put - get - list

		#region PUT

		private void callbackPutAccepted(IAsyncResult ar)
		{
			// Accept callback for STOR. It accepts the data connection and streams m_fileLocal to
			// it in chunks the size of m_byteSnd. Whether it succeeds or fails, it then closes the
			// file, sets m_putFinished and reports PUT_DONE.
			FileStream fs = null;
			try
			{
				this.m_err = this.unsafe_Accept(this.m_putOK, ar);
				if (this.m_err != FTP_ERR.FTP_ERR_OK) goto ERROR;
				if (!this.m_connection.Socket.Connected)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOT_VALID, "Disconnected from server [" + this.m_connection.IPRemote + "].", null); 
					this.StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_CLOSED);
					goto ERROR;
				}
				this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Opening file: " + this.m_fileLocal + "", true);

				// FileShare.None keeps other processes from opening the file while it is sent. A
				// missing or locked file throws and goes to the catch.
				fs = new FileStream(this.m_fileLocal, FileMode.Open, System.IO.FileAccess.Read, FileShare.None);
				if(fs==null)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_INVALID_FILE, "Can't open local file '" + this.m_fileLocal + "' for reading.", null); 
					goto ERROR;
				}
				FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Reading/sending file ...", true);
				StateDataChange(this.m_connection, FTP_STATE_DATA.FTP_STATE_DATA_PUT);

				this.CreateDataSendBuffer();
				// Read returns 0 at end of file, which ends the loop. Each send passes exactly
				// nread bytes, so a final partial chunk of 300 bytes sends 300, not 1024.
				int nread = fs.Read(this.m_byteSnd, 0, this.m_byteSnd.Length);
				while(this.m_connection.Socket.Connected && nread != 0)
				{
					this.m_socketAccept.Send(this.m_byteSnd, nread, SocketFlags.None);
					nread = fs.Read(this.m_byteSnd, 0, this.m_byteSnd.Length);
				}
				if (!this.m_connection.Socket.Connected)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOT_VALID, "Disconnected from server [" + this.m_connection.IPRemote + "].", null); 
					this.StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_CLOSED);
					goto ERROR;
				}
    			FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "... done", true);
	        }
		    catch(Exception e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
ERROR:
			if (fs != null) fs.Close();
			this.m_putFinished.Set();
			this.StateDataChange(this.m_connection, FTP_STATE_DATA.FTP_STATE_DATA_PUT_DONE);
		}


		// Transer a single file to an ftp site.
		public FTP_ERR Put(string fileRemote, string fileLocal)
		{
			if (this.m_b_useAsTcpIPOnly) return FTP_ERR.FTP_ERR_OK;
			this.m_fileLocal = fileLocal;
			this.m_fileRemote = fileRemote;
			this.m_err = FTP_ERR.FTP_ERR_OK;
			try
			{
				lock(this)
				{
					if (!File.Exists(fileLocal))
					{
						return this.Error(this.m_connection,FTP_ERR.FTP_INVALID_FILE, "Can't open local file '" + fileLocal + "'.", null); 
					}

					this.ClearReceiveList();
					this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Preparing for file upload.");

					// Begin processing data

					// TYPE I
					string reply2Wait4OK  = "200";
					string reply2Wait4NOK = "500";
					this.ClearReceiveList();
					this.m_err = this.unsafe_Command("TYPE I", ref reply2Wait4OK, ref reply2Wait4NOK, null);
					if (FTP_ERR.FTP_ERR_NOK == this.m_err) this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOK, "Got negative reply on command 'TYPE I'", null);
					if (this.m_err != FTP_ERR.FTP_ERR_OK) goto ERROR;
					// Both events are reset so signals from an earlier upload cannot release the
					// waits early.
					this.m_putOK.Reset();
					this.m_putFinished.Reset();
					reply2Wait4OK  = "150";
					string reply2Wait4OK2 = "226";
					reply2Wait4NOK = "500";
					string reply2Wait4NOK2 = "426";
					this.m_err = this.unsafe_DataTransfer("STOR " + this.m_fileRemote, ref reply2Wait4OK, ref reply2Wait4NOK, 
						new AsyncCallback(this.callbackPutAccepted), this.m_putOK, this.m_putFinished, ref reply2Wait4OK2, ref reply2Wait4NOK2);
					if (this.m_err != FTP_ERR.FTP_ERR_OK) goto ERROR; // error has been already written in log
				}
			}
			catch (SocketException e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "SocketException", e); 
			}
			catch(Exception e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
			// The goto ERROR jumps skip this block, so ABOR is sent only when the try ended by an
			// exception with m_err not OK.
			if (this.m_err != FTP_ERR.FTP_ERR_OK)
			{
				this.unsafe_DataTransferAbort();
			}
ERROR:
			this.unsafe_CleanUpDataTransfer();
			return this.m_err;
		}
		#endregion Put


		#region GET

		private void callbackGetAccepted(IAsyncResult ar)
		{
			// Accept callback for RETR. It writes everything read from the data socket into
			// m_fileLocal, which FileMode.Create creates or truncates, until Receive returns 0
			// when the server closes the data connection. On exit it sends ABOR if m_err is not
			// OK, closes the file, sets m_getFinished and returns the data state to IDLE.
			int size        = 1024; // 1 Kilo Byte

			FileStream fs   = null;
			this.m_err      = FTP_ERR.FTP_UNEXPECTED_ERROR;
			try
			{
				this.m_err = this.unsafe_Accept(this.m_getOK, ar);
				if (this.m_err != FTP_ERR.FTP_ERR_OK) goto ERROR;

				this.StateDataChange(this.m_connection,FTP_STATE_DATA.FTP_STATE_DATA_GET);
				this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Opening file: " + this.m_fileLocal, true);

				fs = new FileStream(this.m_fileLocal, FileMode.Create, FileAccess.Write, FileShare.None);
				if (fs == null)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_INVALID_FILE, "Can't open local file '" + this.m_fileLocal + "' for writing.", null); 
					goto ERROR;
				}

				this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Receiving/writing file ...", true);

				this.CreateDataReceiveBuffer();
				while(this.m_connection.Socket.Connected && (size = this.m_socketAccept.Receive(this.m_byteRec, 0, this.m_byteRec.Length, SocketFlags.None)) != 0)
				{
					// Only size bytes are written, so a short final read (say 100 of 1024) writes
					// no stale buffer contents.
					fs.Write(this.m_byteRec, 0, size);
				}
				if (!this.m_connection.Socket.Connected)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOT_VALID, "Disconnected from server [" + this.m_connection.IPRemote + "].", null); 
					this.StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_CLOSED);
					goto ERROR;
				}
        		this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Done", true);
				this.StateDataChange(this.m_connection,FTP_STATE_DATA.FTP_STATE_DATA_GET_DONE);
			}
			catch (SocketException e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "SocketException", e);
			}
			catch (System.ApplicationException e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "ApplicationException", e);
			}
			catch(Exception e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "Exception", e); 
			}

ERROR:
			if (this.m_err != FTP_ERR.FTP_ERR_OK)
			{
				this.unsafe_DataTransferAbort();
			}
			if (fs != null) fs.Close();
			this.m_getFinished.Set();
			this.StateDataChange(this.m_connection, FTP_STATE_DATA.FTP_STATE_DATA_IDLE);
		}
			

		// Transfer a single file from an ftp site.
		public FTP_ERR Get(string FileLocal, string FileRemote)
		{
			// Parameters are local then remote, the reverse of Put. The local path is not checked
			// and no TYPE command is sent, so the server's current transfer type applies. RETR
			// awaits 150 or 501, then 226 or 426.
			if (this.m_b_useAsTcpIPOnly) return FTP_ERR.FTP_ERR_OK;
			this.m_fileLocal = FileLocal;
			this.m_fileRemote = FileRemote;
			this.m_err = FTP_ERR.FTP_ERR_OK;
			try
			{
				lock(this)
				{
					this.ClearReceiveList();
					this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Preparing for file download.", false);

					// Begin processing data
					this.m_getOK.Reset();
					// Reset before the transfer, as in Put, so signals from an earlier download
					// cannot release the waits.
					this.m_getFinished.Reset();
					string reply2Wait4OK  = "150";
					string reply2Wait4OK2 = "226";
					string reply2Wait4NOK = "501";
					string reply2Wait4NOK2 = "426";
					this.m_err = this.unsafe_DataTransfer("RETR " + this.m_fileRemote, ref reply2Wait4OK, ref reply2Wait4NOK, 
														  new AsyncCallback(this.callbackGetAccepted), this.m_getOK, this.m_getFinished, ref reply2Wait4OK2, ref reply2Wait4NOK2);
					if (this.m_err != FTP_ERR.FTP_ERR_OK) goto ERROR; // error has been already written in log
				}
			}
			catch (SocketException e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "SocketException", e); 
			}
			catch(Exception e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
			if (this.m_err != FTP_ERR.FTP_ERR_OK)
			{
				this.unsafe_DataTransferAbort();
			}
ERROR:
			this.unsafe_CleanUpDataTransfer();
			return this.m_err;
		}
		#endregion //GET

		#region List

		private void callbackListAccepted(IAsyncResult ar)
		{
			// Accept callback for LIST and NLST. It decodes each received chunk with m_encoding,
			// appends it to m_list and raises one FTP_EVENT_TYPE_LIST event with the whole text.
			// An empty listing, where the first Receive returns 0, leaves m_list empty and raises
			// no LIST event.
			int size    = 1024; // 1 Kilo Byte

			try
			{
				this.m_err = this.unsafe_Accept(this.m_listOK, ar);
				if (this.m_err != FTP_ERR.FTP_ERR_OK) goto ERROR;

				this.StateDataChange(this.m_connection, FTP_STATE_DATA.FTP_STATE_DATA_LIST);
				
				this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Receiving files listing ...", true);
				// Emptied for each listing, so that the text from a previous listing is not
				// carried over.
				this.m_list = "";
				this.CreateDataReceiveBuffer();
				if ((size = this.m_socketAccept.Receive(this.m_byteRec, 0, this.m_byteRec.Length, SocketFlags.None)) != 0)
				{
					this.m_list    += this.Decode(this.m_encoding, this.m_byteRec, 0, size);
					while(this.m_connection.Socket.Connected && (size = this.m_socketAccept.Receive(this.m_byteRec, 0, this.m_byteRec.Length, SocketFlags.None)) != 0)
					{
						this.m_list    += this.Decode(this.m_encoding, this.m_byteRec, 0, size);
					}
	        		this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_LIST, this.m_list, false);
				}
				if (!this.m_connection.Socket.Connected)
				{
					this.m_err = this.Error(this.m_connection,FTP_ERR.FTP_ERR_NOT_VALID, "Disconnected from server [" + this.m_connection.IPRemote + "].", null); 
					this.StateCtrlChange(this.m_connection, FTP_STATE_CTRL.FTP_STATE_CTRL_CLOSED);
					goto ERROR;
				}
        		this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "... done", true);
				this.StateDataChange(this.m_connection, FTP_STATE_DATA.FTP_STATE_DATA_LIST_DONE);
			}
			catch (SocketException e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "SocketException", e);
			}
			catch (System.ApplicationException e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "ApplicationException", e);
			}
			catch (Exception e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_SOCKET_ERROR, "Exception", e);
			}
ERROR:
			if (this.m_err != FTP_ERR.FTP_ERR_OK)
			{
				this.unsafe_DataTransferAbort();
			}
			this.m_listFinished.Set();
			this.StateDataChange(this.m_connection, FTP_STATE_DATA.FTP_STATE_DATA_IDLE);
		}


		/// <summary>
		/// Retrieves a list of files from the current directory on 
		/// the FTP server.
		/// </summary>
		public FTP_ERR List(bool b_extended)
		{
			// b_extended selects LIST rather than NLST. The command awaits 150 or 426 and the
			// transfer awaits 226 or 451. Unlike in Put and Get, the ABOR after an exception is
			// sent under lock(this).
			if (this.m_b_useAsTcpIPOnly) return FTP_ERR.FTP_ERR_OK;
			this.m_err  = FTP_ERR.FTP_ERR_OK;
			try
			{
				lock(this)
				{
					this.ClearReceiveList();
					this.FtpEvent(this.m_connection,FTP_EVENT_TYPE.FTP_EVENT_TYPE_DEBUG, "Preparing for directory listing.");

					//begin list call back.
					// Begin processing data
					this.m_listOK.Reset();
					this.m_listFinished.Reset();
					string reply2Wait4OK = "150";
					string reply2Wait4OK2 = "226";
					string reply2Wait4NOK = "426";
					string reply2Wait4NOK2 = "451";
					this.m_err = this.unsafe_DataTransfer(b_extended ? "LIST" : "NLST", ref reply2Wait4OK, ref reply2Wait4NOK, 
														new AsyncCallback(this.callbackListAccepted), this.m_listOK, this.m_listFinished, ref reply2Wait4OK2, ref reply2Wait4NOK2);
					if (this.m_err != FTP_ERR.FTP_ERR_OK) goto ERROR; // error has been already written in log
				}
			}
			catch (SocketException e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "SocketException", e); 
			}
			catch(Exception e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
			if (this.m_err != FTP_ERR.FTP_ERR_OK)
			{
				lock(this)
				{
					this.unsafe_DataTransferAbort();
				}
			}
ERROR:
			this.unsafe_CleanUpDataTransfer();

			return this.m_err;
		}



		/// <summary>
		/// Retrieves a list of files from the current directory on 
		/// the FTP server.
		/// </summary>
		public FTP_ERR List(bool b_extended, ref string list)
		{
			// The text is copied from m_list after List returns. If the transfer failed before the
			// callback reset it, or in TCP-only mode, list receives whatever an earlier listing
			// left there.
			this.m_err = FTP_ERR.FTP_ERR_OK;
			try
			{
				this.m_err  = this.List(b_extended);
				list  = this.m_list.ToString();
			}
			catch (System.Exception e)
			{
				this.Error(this.m_connection,FTP_ERR.FTP_UNEXPECTED_ERROR, "Exception", e); 
			}
			return this.m_err;
		}
	#endregion //List

		#endregion //PUT - GET - LIST
	}
}
