/*
 * Hosts a pool of 100 Lewis request processors behind an FtpServer used as a TCP listener, and
 * reports their activity to the host through FlexPlugInEvent and FlexPlugInError. Start opens the
 * listener and a WinForms timer. FtpCtrlStateChange gives each newly opened connection a free
 * Lewis and stores it in connection.Tag, and FtpReceivedDataHook passes the received bytes to that
 * Lewis's LewisWrap. LewisWrap calls back into Lewis to send cached files or text, to look up
 * SHTML tag values in a TagList, or to raise events. Files are read once from the base directory
 * into two FileCache lists, one holding bytes and one holding text, and the timer closes idle
 * connections and frees disconnected pool entries.
 */
using System;
using System.IO;
using System.Collections;
using System.Net.Sockets;
using System.Windows.Forms;
using LewisWrap;
using ftp;
using ftpserver;
using FlexInterop;

namespace FlexPlugIn 
{
	/// <summary>
	/// Implements IFtpEvent so that m_srv delivers its info, error, control-state and received-data
	/// callbacks here. The event-arg fields are shared objects that are overwritten before each
	/// event, so the host sees only the values of the latest call.
	/// </summary>
	public class FlexPlugInLewis : FlexPlugInBase, IFtpEvent
	{
		/// <summary>
		/// Event type names passed to the host's FlexPlugInEvent. Connected, disconnected, error
		/// and info are raised by this class; the rest are raised by Lewis.
		/// </summary>
		public const string EVENT_CONNECTED             = "connected";
		public const string EVENT_DISCONNECTED          = "disconnected";
		public const string EVENT_ERROR					= "error";
		public const string EVENT_INFO					= "info";
		public const string EVENT_TRACE					= "trace";
		public const string EVENT_PAGE					= "page";
		public const string EVENT_FILE					= "file";
		public const string EVENT_SCRIPT				= "script";
		public const string EVENT_SHTML					= "shtml";
		public const string EVENT_SETPARAM				= "setparam";

		///				Event arguments
		public const string ARG_INFO					= "Info";
		/// <summary>
		/// Keys under which values are added to the FlexArgList objects. Trace, Name, Value and Tag
		/// are used only by Lewis; IP and ConnectionID are used by both classes.
		/// </summary>
		public const string ARG_TRACE					= "Trace";
		public const string ARG_ERROR					= "Error";
		public const string ARG_IP						= "IP";
		public const string ARG_PORT					= "Port";
		public const string ARG_CONNECTIONID			= "ConnectionID";
		public const string ARG_NAME					= "Name";
		public const string ARG_VALUE					= "Value";
		public const string ARG_TAG						= "Tag";

		private FtpServer					m_srv;
		/// <summary>
		/// Passed as the third argument to every Lewis.Process call.
		/// </summary>
		private bool						m_b_parseAllFileTypes;
        
        ///             Event arguments
        private FlexArgList               m_eventArgList;
        /// <summary>
        /// Handles into m_eventArgList. Setting a handle's Value changes what the list carries on
        /// the next event.
        /// </summary>
        protected FlexArg                   m_eventArgInfo;
        protected FlexArg                   m_eventArgError;
        private FlexArg                   m_eventArgIP;
        private FlexArg                   m_eventArgPort;
        private FlexArg                   m_eventArgConnectionID;
		/// <summary>
		/// Both caches get the base directory set in Start. The data cache keeps raw bytes for
		/// LewisSendFile and LewisGetFileLength, and the text cache keeps strings for
		/// LewisGetFileText.
		/// </summary>
		private FileCache					m_fileCacheData;
		private FileCache					m_fileCacheText;
		/// <summary>
		/// Set by ResetCache and acted on only in the FileCacheData and FileCacheText getters, so a
		/// cache is cleared at its next read rather than at the time of the call.
		/// </summary>
		private bool						m_b_resetCacheData;
		private bool						m_b_resetCacheText;
		private int						m_portRemote;
		private int						m_portLocal;
		private string					m_baseDirectory;
		/// <summary>
		/// Fixed pool filled in the constructor. Entries are never added or removed afterwards,
		/// only flagged free or busy. The list itself is the lock object for pool scans.
		/// </summary>
		private ArrayList					m_lewisList;
		/// <summary>
		/// A System.Windows.Forms timer, so Tick runs on the thread that pumps messages. Its
		/// interval is read from ConnectionTimeOut only when Start runs.
		/// </summary>
		private Timer						m_connectionTimer;
		/// <summary>
		/// Idle limit in milliseconds, compared against TotalMilliseconds. A new value set after
		/// Start affects the idle check at once, but the tick interval changes only at the next
		/// Start.
		/// </summary>
		private int						m_connectionTimeout;
		/// <summary>
		/// Fixed SHTML values that LewisSHTML checks before it asks the host.
		/// </summary>
		private TagList					m_tagList;

		public override string Type()
		{
			return "lewis";
		}
		public override string Version()
		{
			return "0.01 - 2007/10/8";
		}
		public override string Author()
		{
			return "Plugin Developer";
		}
		public override string Description()
		{
			return "Flex plugin - Lewis plugin";
		}

		public FileCache FileCacheData
		{
			get
			{
				// Because the clear happens here, a reset requested while a request is running
				// takes effect at that request's next cache lookup.
				if (m_b_resetCacheData)
				{
					m_fileCacheData.Clear();
					m_b_resetCacheData = false;
				}

				return m_fileCacheData;
			}
		}
		public FileCache FileCacheText
		{
			get
			{
				if (m_b_resetCacheText)
				{
					m_fileCacheText.Clear();
					m_b_resetCacheText = false;
				}

				return m_fileCacheText;
			}
		}
		public bool ParseAllFileTypes
		{
			get
			{
				return m_b_parseAllFileTypes;
			}
			set
			{
				m_b_parseAllFileTypes = value;
			}
		}
        public FlexArg EventArgConnectionID
        {
            get
            {
                return m_eventArgConnectionID;
            }
        }
		/// <summary>
		/// Counts busy entries under the pool lock. An entry whose socket has closed still counts
		/// until FtpCtrlStateChange or the next timer tick marks it free.
		/// </summary>
		public int NumberOfConnections
		{
			get
			{
				int numberConnections = 0;

				lock(m_lewisList)
				{
					foreach(Lewis lewis in m_lewisList)
						if (lewis.IsFree == false)
							numberConnections += 1;
				}

				return numberConnections;
			}
		}
		public int ConnectionTimeOut
		{
			get
			{
				return m_connectionTimeout;
			}
			set
			{
				m_connectionTimeout = value;
			}
		}
		public TagList TagList
		{
			get
			{
				return m_tagList;
			}
		}

		public FlexPlugInLewis(IFlexPlugIn iFlexPlugIn, Control parentControl)
			: base(iFlexPlugIn, parentControl)
		{
			try
			{
                ///						Initialise variables
                m_b_parseAllFileTypes = false;

                ///						Initialise event arg
                m_eventArgList = new FlexArgList();
                m_eventArgInfo = m_eventArgList.Add(ARG_INFO, "");
                m_eventArgError = m_eventArgList.Add(ARG_ERROR, "");
                m_eventArgIP = m_eventArgList.Add(ARG_IP, "");
                m_eventArgPort = m_eventArgList.Add(ARG_PORT, "");
                m_eventArgConnectionID = m_eventArgList.Add(ARG_CONNECTIONID, "");

                ///						Initialise the ftp server subclass
                m_srv = new FtpServer();
                m_srv.HookData = true;
                m_srv.UseAsTcpIpOnly = true;
                m_srv.ASyncReceive = false;
                m_srv.CatchEvent(this);

				///						Create a number of lewis plug in instances
				m_lewisList = new ArrayList();
				// Every pool entry shares m_srv and starts with no connection. A 101st concurrent
				// connection finds no free entry, and FtpCtrlStateChange reports an error.
				for (int i = 0; i < 100; i++)
					m_lewisList.Add(new Lewis(this, m_iFlexPlugIn, m_srv, null));

                ///                     New file cache
				m_fileCacheData = new FileCache(false);
				m_fileCacheText = new FileCache(true);
				m_b_resetCacheData = false;
				m_b_resetCacheText = false;

				// Default of 3000 ms; it is used as the timer interval unless changed before
				// Start.
				m_connectionTimeout = 3000;
				m_tagList = new TagList();
			}
			catch(Exception exception)
			{
				iFlexPlugIn.FlexPlugInError(this, "FlexPlugInLewis exception error", exception.ToString());
			}
		}
		
		/// <summary>
		/// Force a lewis instance to be closed if nothing happens within the connection time-out
		/// </summary>
		private void CloseTimedoutLewis()
		{
			try
			{
				TimeSpan deltaTime;
				// Skips entries that are sending, because IsSending is true only inside
				// LewisSendFile and LewisSendText. Closing only asks the server to drop the
				// socket: the entry stays busy until it is seen disconnected.
				foreach(Lewis lewis in m_lewisList)
				{
					if (lewis.IsFree == false && lewis.IsSending == false)
					{
						deltaTime = DateTime.Now - lewis.LastAction;
						// Example: with a 3000 ms timeout, a busy entry whose LastAction is 3.2 s
						// old is closed, while one that is 2.9 s old waits for a later tick.
						if (deltaTime.TotalMilliseconds > m_connectionTimeout)
						{
							lewis.LewisTrace("Connection timeout, closing down...");
							lewis.LewisClose();
						}
					}
				}
            }
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInLewis exception error", exception.ToString());
			}
		}
		private void DisposeDisconnectedLewis()
		{
			try
			{
				Lewis lewis;
				// Only flips IsFree and disposes nothing, so the entry's LewisWrap is reused by
				// the next connection. IsConnected is queried only on busy entries, which had a
				// connection assigned when they were handed out.
				for (int i = 0; i < m_lewisList.Count; i++)
				{
					lewis = (Lewis) m_lewisList[i];
					if (lewis.IsFree == false)
						if (lewis.IsConnected == false)
						{
							lewis.IsFree = true;
						}
				}
			}
			catch(Exception exception)
			{
                m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInLewis exception error", exception.ToString());
			}
		}
		private void m_connectionTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				// Both passes run under the same lock used when entries are handed out, so no
				// entry is assigned while it is being closed or freed. Closing runs first, so an
				// entry closed in this tick can be freed in the same tick if its socket already
				// reports disconnected.
				lock(m_lewisList)
				{
					CloseTimedoutLewis();
					DisposeDisconnectedLewis();
				}
			}
			catch(Exception exception)
			{
                m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInLewis exception error", exception.ToString());
			}
		}
		public void SetLogging(string fileName)
		{
			try
			{
				m_srv.SetLogging(fileName);
			}
			catch(Exception exception)
			{
                m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInLewis exception error", exception.ToString());
			}
		}

		// ********************************************************************************************************************
		// ********************							[ Base class functions ]					*********************
		// ********************************************************************************************************************
		//
		public override bool Dispose()
		{
			try
			{
				// The timer is stopped before the server and pool are disposed, so no tick runs
				// against disposed entries. Each Lewis closes its own connection and its
				// LewisWrap. If a step throws, the later steps are skipped and false is returned.
				m_connectionTimer?.Stop();
				m_connectionTimer?.Dispose();
				m_srv.Dispose();
				foreach(Lewis lewis in m_lewisList)
					lewis.Dispose();

				base.Dispose();

				return true;
			}
			catch(Exception exception)
			{
                m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInLewis exception error", exception.ToString());
				return false;
			}
		}

		public bool Start(int portRemote, int portLocal, string baseDirectory)
		{
			try
			{
				m_portRemote = portRemote;
				// A local port of 0 means 80. Example: Start(x, 0, dir) passes 80 as the second
				// Listen argument and stores 80, so Restart reuses 80.
				m_portLocal = portLocal==0? 80: portLocal;
				m_baseDirectory = baseDirectory;

				// Set before listening, so the first request already resolves files against the
				// new directory.
				m_fileCacheData.BaseDirectory = m_baseDirectory;
				m_fileCacheText.BaseDirectory = m_baseDirectory;

				m_srv.Listen(m_portRemote, m_portLocal);

				// Any earlier timer is removed first, so repeated Start or Restart calls never
				// leave two timers each calling the tick handler.
				if (m_connectionTimer != null)
				{
					m_connectionTimer.Stop();
					m_connectionTimer.Dispose();
					m_connectionTimer = null;
				}

				m_connectionTimer = new Timer();
                m_connectionTimer.Interval = ConnectionTimeOut;
				m_connectionTimer.Tick += new EventHandler(m_connectionTimer_Tick);
				m_connectionTimer.Start();

				return true;
			}
			catch(Exception exception)
			{
                m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInLewis exception error", exception.ToString());
			}

			return true;	// Always good
		}

		public bool Stop()
		{
			try
			{
				// Keeps the pool entries as they are and leaves the timer object in place. Start
				// disposes and replaces that timer later.
				m_connectionTimer?.Stop();
				m_srv.Close();
				
				return true;
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error", exception.ToString());
			}

			return false;
		}
		public bool Restart()
		{
			try
			{
				Stop();
				// Both resets are flagged before Start, so every file is read from disk again at
				// its next lookup. Start reuses the stored ports and directory.
				ResetCache(true, true);
				Start(m_portRemote, m_portLocal, m_baseDirectory);

				return true;
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error", exception.ToString());
			}

			return false;
		}
		public bool ResetCache(bool b_resetCacheData, bool b_resetCacheText)
		{
			try
			{
				// Only records flags. A later call with false for a cache cancels a reset of that
				// cache that has not yet been applied.
				m_b_resetCacheData = b_resetCacheData;
				m_b_resetCacheText = b_resetCacheText;
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInLewis exception error", exception.ToString());
			}

			return true;
		}
		public bool ReadTagListFromFile(string fileName)
		{
			// Appends to the existing list without clearing it. Because GetTagValue returns the
			// first match, an earlier tag with the same name keeps winning.
			return m_tagList.ReadTagListFromFile(fileName);
		}

		// ********************************************************************************************************************
		// ********************							[ IFtpEvent functions ]						*********************
		// ********************************************************************************************************************
		//
		public virtual void FtpEvent(Ftp ftp, FtpConnection connection, FTP_EVENT_TYPE type, string info, bool b_concat)
		{
			try
			{
				// Only info and error events are forwarded; every other event type is ignored.
				switch(type)
				{
					case FTP_EVENT_TYPE.FTP_EVENT_INFO:
                        m_eventArgInfo.Value = info;
                        m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_INFO, m_eventArgList, info);

						break;
					case FTP_EVENT_TYPE.FTP_EVENT_ERROR:
                        m_eventArgError.Value = info;
                        m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_ERROR, m_eventArgList, info);

						break;
				}
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInLewis exception error", exception.ToString());
			}
		}
		public virtual void FtpCtrlStateChange(Ftp ftp, FtpConnection connection)
		{
			try
			{
				Lewis lewis = null;
				if (connection != null)
				{
                    // Read before the state switch, so that the closed case can find the entry
                    // that was attached when the connection opened.
                    lewis = (Lewis)connection.Tag;
                    m_eventArgIP.Value = connection.IPRemote;
                    m_eventArgPort.Value = connection.PortRemote.ToString();
                    m_eventArgConnectionID.Value = connection.ConnectionID;
                }
				else
				{
					m_eventArgIP.Value = "0.0.0.0";
                    m_eventArgPort.Value = "0";
                    m_eventArgConnectionID.Value = "0.0.0.0:0";
				}

				// With a null connection the placeholder values are set but no case matches, so no
				// event is raised.
				switch(connection?.StateCtrl)
				{
					case FTP_STATE_CTRL.FTP_STATE_OPEN:
                        // The connected event fires before a pool entry is assigned to the
                        // connection.
                        m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CONNECTED, m_eventArgList, "Connected");

						lock(m_lewisList)
						{
							// Takes the first free entry in list order. The return inside the loop
							// leaves the method at once, and the lock statement releases the lock.
							foreach(Lewis l in m_lewisList)
							{
								if (l.IsFree == true)
								{
									l.IsFree = false;
									l.Connection = (FtpClientConnection) connection;
									l.LastAction = DateTime.Now;

									connection.Tag = l;

									return;
								}
							}
							// Reached only when every entry is busy; the connection gets no pool
							// entry.
							m_iFlexPlugIn.FlexPlugInError(this, "Runned out of lewis instances.", "Error while assign a lewis instance for a new connection.");
						}
						break;
					case FTP_STATE_CTRL.FTP_STATE_CLOSED:
						// The entry's Connection is not cleared here, and disconnected is raised
						// only if an entry was attached.
						if (lewis != null)
                        {
                            lewis.IsFree = true;
                            m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DISCONNECTED, m_eventArgList, "Disconnected");
                        }
						break;
				}
			}
			catch(Exception exception)
			{
                m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInLewis exception error", exception.ToString());
			}
		}
		public virtual void FtpDataStateChange(Ftp ftp, FtpConnection connection)
		{
		}

		///	FTP_EVENT_HOOK_DATA_RECEIVED subscribe to this.
		///
		public bool FtpReceivedDataHook(Ftp ftp, FtpConnection connection, byte[] data, int size)
		{
			try
			{
                Lewis lewis = null;
                if (connection != null)
                {
                    lewis = (Lewis)connection.Tag;
                    m_eventArgIP.Value = connection.IPRemote;
                    m_eventArgPort.Value = connection.PortRemote.ToString();
                    m_eventArgConnectionID.Value = connection.ConnectionID;
                }
                else
                {
                    m_eventArgIP.Value = "0.0.0.0";
                    m_eventArgPort.Value = "0";
                    m_eventArgConnectionID.Value = "0.0.0.0:0";
                }

				if (lewis != null)
                {
					// Refreshed before processing, so the idle timeout counts from the last data
					// received.
					lewis.LastAction = DateTime.Now;
					// The request is processed on the GUI thread, so that the events it raises (shtml) are answered before the reply is sent
					MethodInvoker process = delegate
					{
						// A true result from Process makes the server close this connection.
						// Invoke blocks until the delegate has run, so the hook returns only after
						// processing.
						if (lewis.Process(data, size, m_b_parseAllFileTypes) == true)
							((FtpServer) ftp).Close(connection);
					};
					if (m_parentControl != null && m_parentControl.InvokeRequired)
						m_parentControl.Invoke(process);
					else
						process();
                }
			}
			catch(Exception exception)
			{
                m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInLewis exception error", exception.ToString());
			}

			// Returns true on every path, including when an exception was caught.
			return true;
		}
	}

	/// <summary>
	/// One pool entry: a LewisWrap plus the callbacks that the wrapper can call. Each entry has its
	/// own FlexArgList, so its events carry its own client IP and connection ID rather than the
	/// plugin's shared arguments.
	/// </summary>
	public class Lewis
	{
		private bool				m_b_free;
		private FlexPlugInLewis	m_lewisPlugIn;
		private IFlexPlugIn		m_iFlexPlugIn;
		private FtpServer			m_srv;
		private FtpClientConnection m_connection;
		private LewisWrap.LewisWrap		m_lewisWrap;
		private DateTime			m_lastAction;
		///			Event arguments
        private FlexArgList       m_eventArgList;
        private FlexArg           m_eventArgName;
        private FlexArg           m_eventArgValue;
        private FlexArg           m_eventArgIP;
        private FlexArg           m_eventArgConnectionID;
        private FlexArg           m_eventArgTrace;
        private FlexArg           m_eventArgTag;

		private bool				m_b_sending;

		public bool IsFree
		{
			get
			{
				return m_b_free;
			}
			set
			{
				m_b_free = value;
			}
		}
		public FtpClientConnection Connection
		{
			get
			{
				return m_connection;
			}
			set
			{
				m_connection = value;
				// Keeps the event arguments in step, so trace, page and other events carry the
				// current client.
				m_eventArgIP.Value = value != null? value.IPRemote: "0.0.0.0";
				m_eventArgConnectionID.Value = value != null? value.ConnectionID: "0.0.0.0:0";
			}
		}
		public bool IsConnected
		{
			get
			{
				// Requires a connection to be assigned. Entries created in the pool start with
				// null.
				return m_connection.IsConnected();
			}
		}
		public bool IsSending
		{
			get
			{
				return m_b_sending;
			}
			set
			{
				m_b_sending = value;
			}
		}
		public DateTime LastAction
		{
			get
			{
				return m_lastAction;
			}
			set
			{
				m_lastAction = value;
			}
		}

		public Lewis(FlexPlugInLewis lewisPlugIn, IFlexPlugIn iFlexPlugIn, FtpServer srv, FtpClientConnection connection)
		{
			IsFree = true;
			m_lewisPlugIn = lewisPlugIn;
			m_iFlexPlugIn = iFlexPlugIn;
			m_srv = srv;
			m_connection = connection;

			m_b_sending = false;

			try
			{
                ///				Initialise event arg
                m_eventArgList = new FlexArgList();
                m_eventArgName = m_eventArgList.Add(FlexPlugInLewis.ARG_NAME, "");
                m_eventArgValue = m_eventArgList.Add(FlexPlugInLewis.ARG_VALUE, "");
                m_eventArgIP = m_eventArgList.Add(FlexPlugInLewis.ARG_IP, connection != null? connection.IPRemote.ToString(): "0.0.0.0");
                m_eventArgConnectionID = m_eventArgList.Add(FlexPlugInLewis.ARG_CONNECTIONID, connection != null? connection.ConnectionID: "0.0.0.0:0");
                m_eventArgTrace = m_eventArgList.Add(FlexPlugInLewis.ARG_TRACE, "");
                m_eventArgTag = m_eventArgList.Add(FlexPlugInLewis.ARG_TAG, "");

                // Binds the nine methods below as the callbacks that the wrapper may call.
                m_lewisWrap = new LewisWrap.LewisWrap(new DelegateLewisTrace(this.LewisTrace),
                                           			new DelegateLewisSetParam(this.LewisSetParam),
                                           			new DelegateLewisSendFile(this.LewisSendFile),
                                           			new DelegateLewisSendText(this.LewisSendText),
                                           			new DelegateLewisGetFileLength(this.LewisGetFileLength),
                                           			new DelegateLewisGetFileText(this.LewisGetFileText),
                                           			new DelegateLewisClose(this.LewisClose),
                                           			new DelegateLewisScript(this.LewisScript),
                                           			new DelegateLewisSHTML(this.LewisSHTML));
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Exception error", exception.ToString());
			}
		}
		public unsafe bool Process(byte[] data, int size, bool b_parseAllFileTypes)
		{
			// fixed pins the array for the duration of the call, so the garbage collector cannot
			// move it while LewisWrap reads through the pointer.
			fixed (byte* p_data = data)
				return m_lewisWrap.Process(p_data, size, b_parseAllFileTypes);
		}
		public void Dispose()
		{
			try
			{
				m_srv.Close(m_connection);
				m_lewisWrap.Dispose();
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Exception error", exception.ToString());
			}
		}

		public void LewisTrace(string trace)
		{
			try
			{
				m_eventArgTrace.Value = trace;
				m_iFlexPlugIn.FlexPlugInEvent(m_lewisPlugIn, FlexPlugInLewis.EVENT_TRACE, m_eventArgList, trace);
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Exception error", exception.ToString());
			}
		}
		public bool LewisSetParam(string paramName, string paramValue)
		{
			try
			{
				m_eventArgName.Value = paramName;
				m_eventArgValue.Value = paramValue;
				// Always returns true, including when raising the event throws.
				m_iFlexPlugIn.FlexPlugInEvent(m_lewisPlugIn, FlexPlugInLewis.EVENT_SETPARAM, m_eventArgList, paramName + "=" + paramValue);
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Exception error", exception.ToString());
			}

			return true;
		}
		public bool LewisSendFile(string fileName, bool b_base64)
		{
			bool b = false;

			// Set outside the try and cleared after the catch, so IsSending is reset even when the
			// send throws.
			IsSending = true;
			try
			{
				m_eventArgName.Value = fileName;
				m_iFlexPlugIn.FlexPlugInEvent(m_lewisPlugIn, FlexPlugInLewis.EVENT_FILE, m_eventArgList, fileName);

				// Sends the cached bytes unchanged. Returns false when the file cannot be found or
				// when a step throws.
				FileCacheEntryData fileData = m_lewisPlugIn.FileCacheData.GetEntry(fileName) as FileCacheEntryData;
				if (fileData != null && fileData.Data != null)
				{
					m_connection.Send(fileData.Data);
					b = true;
				}
				else
					m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Error when sending file", "File = " + fileName);
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Exception error", exception.ToString());
			}
			IsSending = false;

			return b;
		}
		public int LewisGetFileLength(string fileName)
		{
			try
			{
				// Looking up a length loads the file into the data cache as a side effect. Both a
				// missing file and an empty file give 0.
				FileCacheEntryData fileData = m_lewisPlugIn.FileCacheData.GetEntry(fileName) as FileCacheEntryData;
				if (fileData != null)
					if (fileData.Data != null)
						return fileData.Data.Length;
				
				FileCacheEntryText fileText = m_lewisPlugIn.FileCacheText.GetEntry(fileName) as FileCacheEntryText;
				if (fileText != null)
					if (fileText.Text != null)
						return fileText.Text.Length;
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Exception error", exception.ToString());
			}

			return 0;
		}
		public string LewisGetFileText(string fileName)
		{
			try
			{
				m_eventArgName.Value = fileName;
				m_iFlexPlugIn.FlexPlugInEvent(m_lewisPlugIn, FlexPlugInLewis.EVENT_PAGE, m_eventArgList, fileName);

				// An empty file yields an entry whose Text is null, so this returns null without
				// reporting an error, while a missing file returns null and reports one.
				FileCacheEntryText fileText = m_lewisPlugIn.FileCacheText.GetEntry(fileName) as FileCacheEntryText;
				if (fileText == null)
					m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Error when getting text from file", "File = " + fileName);
				else if (fileText.Text != null)
					return fileText.Text;
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Exception error", exception.ToString());
			}

			return null;
		}
		public bool LewisSendText(string text)
		{
			bool b = false;

			IsSending = true;
			try
			{
				// Keeps only the low 8 bits of each char. For example, 'é' (U+00E9) becomes 0xE9,
				// while U+20AC becomes 0xAC. Text built by FileCacheEntryText therefore goes back
				// to its original bytes.
				byte[] buf = new byte[text.Length];
				for (int i = 0; i < text.Length; i++)
					buf[i] = (byte) text[i];

				b = m_connection.Send(buf);
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Exception error", exception.ToString());
			}
			IsSending = false;

			return b;
		}
		public bool LewisClose()
		{
			try
			{
				// Only the socket is closed. The entry stays busy until a state change or the
				// timer frees it.
				m_srv.Close(m_connection);
				
				return true;
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Exception error", exception.ToString());
			}

			return false;
		}
		public bool LewisScript(string script)
		{
			try
			{
				m_eventArgName.Value = script;
				m_iFlexPlugIn.FlexPlugInEvent(m_lewisPlugIn, FlexPlugInLewis.EVENT_SCRIPT, m_eventArgList, script);
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Exception error", exception.ToString());
			}

			// Returns false even after the event has been raised.
			return false;
		}
		public string LewisSHTML(string shtmlTag)
		{
			try
			{
				// Tags from the tag list take precedence. Only unknown tags are passed to the
				// host, and the reply is whatever ValueOut holds once the event returns.
				string tagValue = m_lewisPlugIn.TagList.GetTagValue(shtmlTag);
				if (tagValue != null)
					return tagValue;

				m_eventArgTag.Value = shtmlTag;
				m_iFlexPlugIn.FlexPlugInEvent(m_lewisPlugIn, FlexPlugInLewis.EVENT_SHTML, m_eventArgList, shtmlTag);

				return m_eventArgTag.ValueOut;
			}
			catch(Exception exception)
			{
				m_iFlexPlugIn.FlexPlugInError(m_lewisPlugIn, "Exception error", exception.ToString());
			}

			return null;
		}
	}

	public class FileCacheEntry
	{
		protected string			m_fileName;
		
		public string FileName
		{
			get
			{
				return m_fileName;
			}
		}

		public FileCacheEntry(string fileName)
		{
			m_fileName = fileName;
		}
	}
	public class FileCacheEntryData : FileCacheEntry
	{
		private byte[]			m_data;

		public byte[] Data
		{
			get
			{
				return m_data;
			}
		}

		public FileCacheEntryData(string fileName, byte[] data)
			: base(fileName)
		{
			m_data = data;
		}
	}
	public class FileCacheEntryText : FileCacheEntry
	{
		/// <summary>
		/// Built by mapping each byte to the char with the same code, so byte 0xE9 becomes 'é'.
		/// Empty data leaves the text null.
		/// </summary>
		public string			m_text;

		public string Text
		{
			get
			{
				return m_text;
			}
		}

		public FileCacheEntryText(string fileName, byte[] data)
			: base(fileName)
		{
			m_text = null;
			for (int i = 0; i < data.Length; i++)
				m_text += ((char) data[i]).ToString();
		}
	}
	/// <summary>
	/// A list of entries keyed by the full composed path, searched linearly. Entries are removed
	/// only by Clear, so changes made on disk stay unseen until a reset.
	/// </summary>
	public class FileCache : ArrayList
	{
		private bool				m_b_text;
		private string				m_baseDirectory;

		public string	BaseDirectory
		{
			get
			{
				return m_baseDirectory;
			}
			set
			{
				m_baseDirectory = value;
			}
		}

		public FileCache(bool b_text)
		{
			m_b_text = b_text;
		}

		public FileCacheEntry FindData(string fileName)
		{
			try
			{
				// Uses an exact, case-sensitive string comparison. "A.htm" and "a.htm" are
				// therefore cached as separate entries even when they name the same file.
				foreach(FileCacheEntry fileData in this)
					if (fileName == fileData.FileName)
						return fileData;
			}
			catch(Exception exception)
			{
				throw exception;
			}

			return null;
		}
		public FileCacheEntry GetEntry(string fileName)
		{
			FileStream fileStream = null;
			FileCacheEntry fileData;
		
			try
			{
				char[] splitChar = {'\\', '/'};

				// A name without a leading separator gets one added. Example: "index.htm" becomes
				// "\index.htm", so the path becomes BaseDirectory + "\index.htm". An empty name
				// throws here, and the exception reaches the caller's handler.
				if ('\\' != fileName[0] && '/' != fileName[0])
					fileName = "\\" + fileName;

				string filePathName = BaseDirectory + fileName;
				// A path that leads out of the base directory is looked up by its file name alone, inside it.
				if (File.Exists(filePathName) == false || Path.GetFullPath(filePathName).StartsWith(Path.GetFullPath(BaseDirectory).TrimEnd(splitChar) + Path.DirectorySeparatorChar) == false)
				{
					int lastIndex = fileName.LastIndexOfAny(splitChar);
					if (-1 == lastIndex)
						return null;

					// Example: "sub/../../x.htm" is reduced to "x.htm" and looked up as
					// BaseDirectory + "\x.htm".
					fileName = fileName.Substring(lastIndex + 1);
					filePathName = BaseDirectory + "\\" + fileName;
					if (File.Exists(filePathName) == false)
						return null;
				}

				// The cache key is the path after any fallback, so a file reached through the
				// fallback is cached under its fallback path.
				fileData = FindData(filePathName);
				if (fileData == null)
				{
					// Reads the whole file at once. The cache's text flag decides whether it is
					// stored as bytes or converted to a string.
					fileStream = new FileStream(filePathName, FileMode.Open, FileAccess.Read, FileShare.Read);
					byte[] data = new byte[fileStream.Length];
					fileStream.Read(data, 0, (int) fileStream.Length);
					fileStream.Close();

					if (m_b_text)
						fileData = new FileCacheEntryText(filePathName, data);
					else
						fileData = new FileCacheEntryData(filePathName, data);

					Add(fileData);
				}
			}
			catch(Exception exception)
			{
				throw exception;
			}

			return fileData;
		}
	}

	/// <summary>
	/// Holds name and value pairs. Lookups return the first match, compared case-sensitively.
	/// </summary>
	public class TagList : ArrayList
	{
		public Tag Add(string name, string value)
		{
			try
			{
				Tag tag = new Tag(name, value);
				if (tag != null)
				{
					base.Add(tag);

					return tag;
				}
			}
			catch(Exception exception)
			{
				throw exception;
			}

			return null;
		}
		public string GetTagValue(string name)
		{
			try
			{
				foreach(Tag tag in this)
					if (name == tag.Name)
						return tag.Value;
			}
			catch(Exception exception)
			{
				throw exception;
			}

			return null;
		}
        public bool ReadTagListFromFile(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                    // With no resolver, external resources referenced by the document are not
                    // resolved.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(fileName);
                    System.Xml.XmlElement xmlElement = xmlDocument.DocumentElement;

                    string name, value;
                    // Reads every "tag" child of the root element, taking its name attribute and
                    // its inner text. A tag with no name attribute is skipped, and false is
                    // returned only when the file does not exist.
                    foreach (System.Xml.XmlNode xmlNode in xmlElement.SelectNodes("tag"))
                    {
                        name = xmlNode.Attributes["name"] != null ? xmlNode.Attributes["name"].InnerText : null;
                        value = xmlNode.InnerText != null ? xmlNode.InnerText : null;
                        if (name != null && value != null)
                            Add(name, value);
                    }

                    return true;
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }

            return false;
        }
	}
	/// <summary>
	/// An immutable name and value pair.
	/// </summary>
	public class Tag
	{
        private string m_name;
        private string m_value;

        public string Name
		{
			get
			{
				return m_name;
			}
		}
		public string Value
		{
			get
			{
				return m_value;
			}
		}

        public Tag(string name, string value)
        {
            m_name = name;
            m_value = value;
        }
    }
}
