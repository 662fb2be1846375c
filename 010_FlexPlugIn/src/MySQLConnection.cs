/*
 * Wraps the native MySQL C client library through P/Invoke, keeping one client handle and one
 * connection, with three background threads around it. Messages and state changes are queued, and
 * the notification thread hands them to the IMySQLConnection callback about once a second. The
 * watchdog thread periodically passes activity counters to the same callback. Callers set the
 * parameters with start, which also creates the handle, and then call open, so that the connect
 * thread keeps connecting or pinging. Queries and the connect thread share the handle through the
 * m_free2Send mutex, so a query and a connect or ping attempt do not overlap. close stops
 * connecting and frees the handle, and Dispose stops the other two threads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Data;
using System.Threading;

namespace FlexPlugIn
{
	public class MySQLConnection
	{
		/// <summary>
		/// These are compared against mysql_errno results. MYSQL_ERROR_CR_UNKNOWN is what
		/// NotifyMySQLError returns when the error number could not be read.
		/// </summary>
		public const int MYSQL_ERROR_CR_UNKNOWN = -1;
		public const int MYSQL_ERROR_CR_COMMANDS_OUT_OF_SYNC = 2014;
		public const int MYSQL_ERROR_CR_SERVER_GONE_ERROR = 2006;
		public const int MYSQL_ERROR_CR_SERVER_LOST = 2013;

		#region Local data definitions
		private string location = null;
		private string username = null;
		private string password = null;
		private string databaseName = null;
		private int port;
		
		/// <summary>
		/// Handle from mysql_init. It is IntPtr.Zero before start and after close, and
		/// syncConnectOnce replaces it after an interop exception.
		/// </summary>
		private IntPtr m_mysql;
		/// <summary>
		/// Non-zero after a successful connect until a failed ping, a new connect attempt or close
		/// clears it; isConnected reads only this field.
		/// </summary>
		private IntPtr m_mysql_conn;
		private Thread m_threadConnect;
		private Thread m_threadNotification;
		private Thread m_threadWatchdog;
		/// <summary>
		/// Keeps the notification and watchdog threads looping and restarting themselves; only
		/// Dispose and the finalizer clear it.
		/// </summary>
		private bool m_b_alive;
		private bool m_b_notify;
		/// <summary>
		/// Keeps the connect thread looping and restarting; open sets it and close clears it.
		/// </summary>
		private bool m_b_connect;
		private Queue m_notificationQueue;
		private IMySQLConnection m_iMySQLConnection;
		private int m_connectRetryCount;
		private int m_connectRetryTimeout;
		/// <summary>
		/// Held by executeQuery for its whole run, or by the connect thread for one connect or
		/// ping.
		/// </summary>
		private Mutex m_free2Send;
		/// <summary>
		/// Reset when a connect begins, and set when it succeeds or when the connection is dropped.
		/// </summary>
		private ManualResetEvent m_online;
		#endregion

		/// <summary>
		/// The index order is fixed and the counters rely on it: 0 Alive, 1 Connect, 2 Ping, 3
		/// LockIn, 4 LockOut.
		/// </summary>
		private string[] m_watchdogKeys;
		private int[] m_watchdogValues;
		private int m_watchDogTimeout;

		#region "Functions in MySQL"
		[DllImport("libmysql.dll")]
		private static extern IntPtr mysql_init(IntPtr mysql);
		[DllImport("libmysql.dll")]
		private static extern IntPtr mysql_fetch_lengths(IntPtr result);
		[DllImport("libmysql.dll")]
		private static extern IntPtr mysql_store_result(IntPtr mysql);
		[DllImport("libmysql.dll")]
		private static extern IntPtr mysql_fetch_row(IntPtr result);
		[DllImport("libmysql.dll")] 
		private static extern IntPtr mysql_real_connect(IntPtr mysql, string host, string user, 
			string passwd, string db, uint port, string unix_socket, uint client_flag);
		[DllImport("libmysql.dll")] 
		private static extern uint mysql_field_count(IntPtr mysql);
		[DllImport("libmysql.dll")] 
		private static extern IntPtr mysql_error(IntPtr mysql);
		[DllImport("libmysql.dll")]
		private static extern int mysql_errno(IntPtr mysql);
		[DllImport("libmysql.dll")]
		private static extern int mysql_real_query(IntPtr mysql, string query, uint length);
		[DllImport("libmysql.dll")]
		private static extern int mysql_close(IntPtr mysql);
		[DllImport("libmysql.dll")] 
		private static extern ulong mysql_thread_id(IntPtr mysql);
		[DllImport("libmysql.dll")]
		private static extern IntPtr mysql_get_client_info();
		[DllImport("libmysql.dll")] 
		private static extern IntPtr mysql_get_server_info(IntPtr mysql);
		[DllImport("libmysql.dll")]
		private static extern ulong mysql_num_rows(IntPtr result);
		[DllImport("libmysql.dll")]
		private static extern IntPtr mysql_fetch_field(IntPtr result);
		[DllImport("libmysql.dll")]
		private static extern void mysql_free_result(IntPtr result);
		[DllImport("libmysql.dll")]
		private static extern int mysql_options(IntPtr mysql, uint option, uint optionValue);
		[DllImport("libmysql.dll")]
		private static extern int mysql_next_result(IntPtr mysql);
		[DllImport("libmysql.dll")]
		private static extern int mysql_ping(IntPtr mysql);
		[DllImport("libmysql.dll")]
		private static extern int mysql_insert_id(IntPtr mysql);
		#endregion

		#region "Member info and accessor functions"
		/// <summary>
		/// While false, the notification thread leaves messages queued, and it delivers them once
		/// this is set true again.
		/// </summary>
		public bool EnableNotification
		{
			get { return m_b_notify; }
			set { m_b_notify = value; }
		}
		public int Port
		{
			get { return port; }
		}
		public string Location
		{
			get { return location; }
		}
		public string Username
		{
			get { return username; }
		}
		public string Password
		{
			get { return password; }
		}
		public string DatabaseName
		{
			get { return databaseName; }
		}
		/// <summary>
		/// Number of connect attempts executeQuery makes before failing; with 0 it fails without
		/// trying.
		/// </summary>
		public int ConnectRetryCount
		{
			get { return m_connectRetryCount; }
			set { m_connectRetryCount = value; }
		}
		/// <summary>
		/// Milliseconds between connect-thread cycles, and between executeQuery connect attempts.
		/// </summary>
		public int ConnectRetryTimeout
		{
			get { return m_connectRetryTimeout; }
			set { m_connectRetryTimeout = value; }
		}
		/// <summary>
		/// Milliseconds between watchdog reports. It is read on each loop, so a change takes effect
		/// after the current sleep.
		/// </summary>
		public int WatchdogTimeout
		{
			get { return m_watchDogTimeout; }
			set { m_watchDogTimeout = value; }
		}
		#endregion

		#region Constructor and destructor
		/// <summary>
		/// Starts the notification and watchdog threads at once, so callbacks can arrive before
		/// start or open is called.
		/// </summary>
		public MySQLConnection(IMySQLConnection iMySQLConnection)
		{
			// Initialize handles.
			m_iMySQLConnection = iMySQLConnection;
			m_mysql = IntPtr.Zero;
			m_mysql_conn = IntPtr.Zero;
			m_b_connect = false;
			m_threadConnect = null;
			m_threadNotification = null;
			m_threadWatchdog = null;
			m_connectRetryCount = 3;
			m_connectRetryTimeout = 2000;
			m_online = new ManualResetEvent(false);
			// Created unowned; LockSending and ThreadConnect take it.
			m_free2Send = new Mutex(false);
			
			// Create notification queue and a thread that handles that
			EnableNotification = true;
			// Filled by the caller's and the connect thread, emptied by the notification thread.
			m_notificationQueue = Queue.Synchronized(new Queue());
			m_b_alive = true;
			m_threadNotification = new Thread(new ThreadStart(this.ThreadNotification));
			m_threadNotification.Start();

			// Create watchdog-thread
			m_watchdogKeys = new string[5];
			m_watchdogValues = new int[5];
			m_watchdogKeys[0] = "Alive";
			m_watchdogKeys[1] = "Connect";
			m_watchdogKeys[2] = "Ping";
			m_watchdogKeys[3] = "LockIn";
			m_watchdogKeys[4] = "LockOut";
			m_watchdogValues[0] = 0;
			m_watchdogValues[1] = 0;
			m_watchdogValues[2] = 0;
			m_watchdogValues[3] = 0;
			m_watchdogValues[4] = 0;
			m_watchDogTimeout = 3000;
			m_threadWatchdog = new Thread(new ThreadStart(this.ThreadWatchdog));
			m_threadWatchdog.Start();
		}
		~MySQLConnection()
		{
			m_b_alive = false;
			Dispose();
		}
		/// <summary>
		/// Clearing m_b_alive first stops the aborted threads from starting replacements in their
		/// exit code. The connect thread is stopped by close, not here.
		/// </summary>
		public void Dispose()
		{
			m_b_alive = false;
			if (m_threadNotification != null && m_threadNotification.IsAlive)
			{
				m_threadNotification.Abort();
				m_threadNotification = null;
			}
			if (m_threadWatchdog != null && m_threadWatchdog.IsAlive)
			{
				m_threadWatchdog.Abort();
				m_threadWatchdog = null;
			}
		}
#endregion

		#region Notification
		/// <summary>
		/// Returns the error number so syncQuery can tell a lost server from other errors; for
		/// errno 2006 the message ends in "(nr=2006)".
		/// </summary>
		private int NotifyMySQLError()
		{
			string error;
			int errno = MYSQL_ERROR_CR_UNKNOWN;

			// Get MySQL error and ID.
			try
			{
				// Get MySQL last error number.
				errno = mysql_errno(m_mysql);
	
				// Get MySQL last error message.
				error = Marshal.PtrToStringAnsi(mysql_error(m_mysql));
				if (error == null || error == "")
				{
					error = "MySQL error without message";
				}
				// Notify.
				this.NotifyError(error + " (nr=" + errno.ToString() + ")");
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while creating MySQL error message.");
			}
			return errno;
		}
		private void NotifyInfo(string info)
		{
			m_notificationQueue.Enqueue(new NotificationInfo(info));
		}
		private void NotifyError(string error)
		{
			m_notificationQueue.Enqueue(new NotificationError(error));
		}
		private void NotifyException(Exception exc, string info)
		{
			m_notificationQueue.Enqueue(new NotificationException(exc, info));
		}
		private void NotifyState(MySQLConnectionState state, string info)
		{
			m_notificationQueue.Enqueue(new NotificationState(state, info));
		}
		#endregion

		#region Public online functions
		// Set MySQL configuration
		public bool start(string location,
								 string username,
								 string password,
								 string databaseName,
								 int port)
		{
			// Only stores the settings and creates a fresh handle; connecting begins with open.
			// Closing first stops any connect thread and frees the previous handle, and errors
			// from that are ignored.
			this.location = location;
			this.username = username;
			this.password = password;
			this.databaseName = databaseName;
			this.port = port;
			try
			{
				try 
				{
					// Close MySQL if it's open.
					this.close();
				}
				catch (Exception) { }

				// (Re)initialise MySQL.
				this.syncInitialize();
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while starting MySQL");
			}
			return false;
		}
		private bool syncInitialize()
		{
			try
			{
				// mysql_init with a null argument allocates a new handle.
				m_mysql = mysql_init(IntPtr.Zero);
				if (m_mysql == IntPtr.Zero)
				{
					this.NotifyError("Error during MySQL initialization. Impossible to continue. MySQL is unavailable.");
					return false;
				}
				return true;
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while initializing MySQL");
			}
			return false;
		}
		public bool open()
		{
			try
			{
				// Set before the thread starts so that its loop condition holds from the first
				// check.
				m_b_connect = true;

				// Start connecting thread.
				if (m_threadConnect == null || !m_threadConnect.IsAlive)
				{
					m_threadConnect = new Thread(new ThreadStart(this.ThreadConnect));
					m_threadConnect.Start();
				}

				// Notify that we are open for business.
				this.NotifyState(MySQLConnectionState.OPENED, "Connection has been opened.");
				return true;
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while opening MySQL");
			}
			return false;
		}
		public bool isConnected()
		{
			return (IntPtr.Zero != m_mysql_conn);
		}
		/// <summary>
		/// Returns 0 on success, 1 when mysql_real_connect returned NULL, and -1 after an
		/// exception. In the last case the handle is closed and recreated, so the next attempt
		/// starts from a fresh handle.
		/// </summary>
		private int syncConnectOnce()
		{
			try
			{
				// The connection field is cleared before the call, so isConnected is false while
				// connecting and stays false on failure.
				m_online.Reset();
				m_mysql_conn = IntPtr.Zero;
				m_mysql_conn = mysql_real_connect(m_mysql, this.location, this.username, 
					this.password, this.databaseName, (uint)(this.port), "NULL", 131072);
				if (IntPtr.Zero != m_mysql_conn)
				{
					m_online.Set();
					return 0;
				}
				this.NotifyError("Error while connecting to MySQL. 'mysql_real_connect' returned NULL.");
				return 1;
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Error while connecting to MySQL. 'mysql_real_connect' threw an exception.");
			}
			this.syncDeInitialize();
			this.syncInitialize();

			// We are seriously in it now... Something is really wrong.
			// We need to de-init and re-init MySQL.
			return -1;
		}
		/// <summary>
		/// Counts the attempt in the watchdog Connect slot, then reports CONNECTING, followed by
		/// CONNECTED for result 0 or DISCONNECTED for any other result.
		/// </summary>
		private int syncConnect()
		{
			int connected = -1;
			try
			{
				m_watchdogValues[1]++;

				// Notify that we are connecting.
				this.NotifyState(MySQLConnectionState.CONNECTING, "Connecting to MySQL database.");
				// Try once.
				connected = this.syncConnectOnce();
				if (connected < -1)
				{
					// Try twice
					connected = this.syncConnectOnce();
				}
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while connecting to MySQL");
			}
			// Set correct state after this mess.
			this.SetStateFromConnect(connected);
			return connected;
		}
		/// <summary>
		/// Drops only the connection pointer. The handle stays open, so the next cycle of
		/// ThreadConnect reconnects with it.
		/// </summary>
		private bool syncDisconnect() 
		{
			try
			{
				m_mysql_conn = IntPtr.Zero;
				m_online.Set();
				return true;
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while disconnecting from MySQL");
			}
			return false;
		}
		/// <summary>
		/// Counts the ping. A non-zero mysql_ping reports the MySQL error and marks the connection
		/// dropped, so the connect thread reconnects on its next cycle.
		/// </summary>
		private bool syncPing()
		{
			bool b_OK;
			try 
			{
				m_watchdogValues[2]++;
				
				b_OK = (0 == mysql_ping(m_mysql));
				if (!b_OK) 
				{
				    NotifyMySQLError();
				}
				else
				{
					return true;
				}
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while pinging MySQL");
			}
			syncDisconnect();
			return false;
		}
		private void SetStateFromConnect(int connected)
		{
			try
			{
				if (connected == 0)
				{
					this.NotifyState(MySQLConnectionState.CONNECTED, "Connected to MySQL database.");
				}
				else
				{
					this.NotifyState(MySQLConnectionState.DISCONNECTED, "Disconnected from MySQL database.");
				}
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while setting MySQL state");
			}
		}
		/// <summary>
		/// Drains the whole queue every second in FIFO order, choosing the callback by the
		/// notification's runtime type. If a callback throws, the loop ends and the thread replaces
		/// itself while m_b_alive is set; the failing notification was already dequeued and is not
		/// delivered again.
		/// </summary>
		public void ThreadNotification()
		{
			try
			{
				while (m_b_alive)
				{
					if (m_b_notify)
					{
						while (m_notificationQueue.Count > 0)
						{
							Notification notification = (Notification)m_notificationQueue.Dequeue();
							if (notification is NotificationInfo)
							{
								m_iMySQLConnection.Info(notification.m_info);
							}
							if (notification is NotificationError)
							{
								m_iMySQLConnection.Error(notification.m_info);
							}
							if (notification is NotificationException)
							{
								m_iMySQLConnection.Exception(((NotificationException)notification).m_exception, notification.m_info);
							}
							if (notification is NotificationState)
							{
								m_iMySQLConnection.State(((NotificationState)notification).m_state, notification.m_info);
							}
						}
					}
					Thread.Sleep(1000);
				}
			}
			catch (Exception) {}
			if (m_b_alive)
			{
				m_threadNotification = new Thread(new ThreadStart(this.ThreadNotification));
				m_threadNotification.Start();
			}
			else
			{
				m_threadNotification = null;
			}
		}
		/// <summary>
		/// Zeroes all five counters, including Alive.
		/// </summary>
		public void ResetWatchDog()
		{
			for (int i = 0; i < m_watchdogValues.Length; i++)
				m_watchdogValues[i] = 0;
		}
		/// <summary>
		/// Each report passes the live arrays, so the callback receives the same instances that the
		/// counters keep changing.
		/// </summary>
		public void ThreadWatchdog()
		{
			try
			{
				while (m_b_alive)
				{
					m_watchdogValues[0]++;
					
					m_iMySQLConnection.Watchdog(m_watchdogKeys, m_watchdogValues);
					Thread.Sleep(m_watchDogTimeout);
				}
			}
			catch (Exception) {}
			if (m_b_alive)
			{
				m_threadWatchdog = new Thread(new ThreadStart(this.ThreadWatchdog));
				m_threadWatchdog.Start();
			}
			else
			{
				m_threadWatchdog = null;
			}
		}
		/// <summary>
		/// Tries the mutex without waiting. While a query holds it, the cycle is skipped and the
		/// thread sleeps again; otherwise it connects when no connection exists, or pings the live
		/// one. With the default 2000 ms this repeats about every two seconds.
		/// </summary>
		public void ThreadConnect()
		{
			try
			{
				this.NotifyInfo("MySQL connecting thread is up and running.");
				while (m_b_connect)
				{
					// Only try if we don't run a query.
					if (m_free2Send.WaitOne(TimeSpan.Zero, true) == true)
					{
						if (!this.isConnected())
						{
							this.syncConnect();
						}
						else
						{
							this.syncPing();
						}
						m_free2Send.ReleaseMutex();
					}
					Thread.Sleep(m_connectRetryTimeout);
				}
			}
			catch (Exception exc)
			{
				// Once close has cleared m_b_connect the abort is expected, so it is not reported.
				if (m_b_connect) this.NotifyException(exc, "Exception error in MySQL connecting thread.");
			}
			if (m_b_connect)
			{
				m_threadConnect = new Thread(new ThreadStart(this.ThreadConnect));
				m_threadConnect.Start();
			}
			else
			{
				m_threadConnect = null;
			}
		}
		/// <summary>
		/// Clears the connection pointer and the handle on every path, so later calls see a closed
		/// state.
		/// </summary>
		private bool syncDeInitialize()
		{
			// A closed handle has no connection.
			m_mysql_conn = IntPtr.Zero;
			try
			{
				int error = mysql_close(m_mysql);
				m_mysql = IntPtr.Zero;
				if (error == 0)
				{
					return true;
				}
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Error while de-initializing MySQL");
			}
			m_mysql = IntPtr.Zero;
			return false;
		}
		public bool close()
		{
			try
			{
				// Cleared before the abort so that the aborted thread does not start a replacement
				// in its exit code.
				m_b_connect = false;
				if (m_threadConnect != null && m_threadConnect.IsAlive)
				{
					m_threadConnect.Abort();
					m_threadConnect = null;
				}
				// Close MySQL if it's open.
				this.syncDeInitialize();
			}
			catch (Exception exc)
			{
				m_mysql = IntPtr.Zero;
				this.NotifyException(exc, "Exception error when closing MySQL.");
			}
			return false;
		}
		#endregion
		
		#region Public functions requiring/supporting connection.
		public string getClientInfo()
		{
			try
			{
				// Version string of the client library; it needs no handle.
				return Marshal.PtrToStringAnsi(mysql_get_client_info());
			}
			catch(Exception exc)
			{
				this.NotifyException(exc, "Exception error while getting client info.");
			}
			return null;
		}
		public string getServerInfo()
		{
			try
			{
				// Reads from the current handle created by start.
				return Marshal.PtrToStringAnsi(mysql_get_server_info(m_mysql));
			}
			catch(Exception exc)
			{
				this.NotifyException(exc, "Exception error while getting server info.");
			}
			return null;
		}
		public long getThreadId()
		{
			try
			{
				return (long)mysql_thread_id(m_mysql);
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while getting thread id.");
			}
			return -1;
		}
		private QUERY_RESULT syncQuery(string query)
		{
			try
			{
				// The length passed is the byte count of the text as it is marshalled (Default is
				// the encoding of that: the ANSI code page on Windows, UTF-8 under Mono).
				int error = mysql_real_query(m_mysql, query, (uint)System.Text.Encoding.Default.GetByteCount(query));
				if (0 == error)
				{
					return QUERY_RESULT.OK;
				}
				else
				{
					// Only server gone (2006) and server lost (2013) become LOST_CONNECTION; any
					// other error number, including 2014, becomes ERROR.
					error = this.NotifyMySQLError();
					if (error == MYSQL_ERROR_CR_SERVER_GONE_ERROR || error == MYSQL_ERROR_CR_SERVER_LOST)
					{
						return QUERY_RESULT.LOST_CONNECTION;
					}
					else
					{
						return QUERY_RESULT.ERROR;
					}
				}
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while querying MySQL");
			}
			return QUERY_RESULT.EXCEPTION;
		}
		/// <summary>
		/// Waits for a connection and throws on any failure; on success it returns an empty
		/// DataTable rather than null.
		/// </summary>
		public DataTable executeQuery(string query)
		{
		    DataTable table = null;
			try
		    {
				if (!this.executeQuery(query, out table, true))
				{
					throw new Exception("Error executing query");
				}
				return (table == null) ? new DataTable() : table;
		    }
		    catch (Exception exc)
		    {
		        throw exc;
		    }
		}
		/// <summary>
		/// With true it blocks until the mutex is owned and counts LockIn; with false it releases
		/// the mutex and counts LockOut. Holding it keeps ThreadConnect from connecting or pinging
		/// during a query.
		/// </summary>
		private bool LockSending(bool b_lock)
		{
			try
			{
				if (b_lock)
				{
					if (m_free2Send.WaitOne() == false)
					{
						return false;
					}
					m_watchdogValues[3]++;
					return true;
				}
				m_free2Send.ReleaseMutex();
				m_watchdogValues[4]++;
				return true;
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while locking/unlocking the sending.");
			}
			return false;
		}
		// Generic function to execute an SQL query with return data
		public bool executeQuery(string query, out DataTable datatable, bool b_wait4Online)
		{
			// Every path, failures included, ends at b_Error, so the mutex taken below is
			// released.
			bool b_success = false;
			bool b_next = true;
			bool b_somethingReturned = false;

			datatable = null;
			try
			{
				if (!this.LockSending(true))
				{
					goto b_Error;
				}
				Boolean b_connected;
				b_connected = this.isConnected();
				if (!b_connected)
				{
					// A closed connection has no handle to connect with: only start() makes one.
					if (!b_wait4Online || m_mysql == IntPtr.Zero)
					{
						goto b_Error;
					}
					
					// Wait for connection.
					int i = 0;
					int con = -1;
					// With the defaults (3 attempts, 2000 ms), a server that stays down costs
					// three connects and 6000 ms of sleeping before failing. con starts at -1, so
					// zero attempts also fails.
					while (!b_connected && i < m_connectRetryCount)
					{
						con = this.syncConnect();
						if (con == 0)
						{
							break;
						}
						Thread.Sleep(m_connectRetryTimeout);
						i++;
					}
					if (con != 0)
					{
						goto b_Error;
					}
				}
				b_somethingReturned = false;
				ArrayList tables = new ArrayList();
				
				QUERY_RESULT queryResult = this.syncQuery(query);
				b_success = (queryResult == QUERY_RESULT.OK);
				if (!b_success)
				{
					goto b_Error;
				}

				// Every result set of a multi-statement query adds its columns and rows to this
				// one table, and tables receives that same instance each time.
				datatable = new DataTable("table");
				b_next = true;
				while (b_next)
				{
					IntPtr Context = mysql_store_result(m_mysql);
					if (Context != IntPtr.Zero)
					{
						uint cols;
			
						cols = mysql_field_count(m_mysql);
						UInt64 rows;
						rows = mysql_num_rows(m_mysql);
						IntPtr FieldDescription;
						int i;
						for (i = 0; i < (long)cols; i++)
						{
							FieldDescription = mysql_fetch_field(Context);
							IntPtr data;
							// The column name pointer is the first member of each MYSQL_FIELD
							// structure returned by mysql_fetch_field.
							data = Marshal.ReadIntPtr(FieldDescription);
							string s;
							s = Marshal.PtrToStringAnsi(data);
							
							datatable.Columns.Add(s);
						}
						IntPtr row;
						string[] strArr;
						row = mysql_fetch_row(Context);
						while (row != IntPtr.Zero)
						{
							b_somethingReturned = true;
							IntPtr[] dataPtr;
							strArr = new string[cols];
							// A row is an array of cols char pointers. Each non-null value is read
							// with its length from mysql_fetch_lengths rather than up to a
							// terminator, and SQL NULL becomes "".
							dataPtr = (IntPtr[])makeArray(typeof(IntPtr), row, (int)cols);
							IntPtr lengthPtr;
							lengthPtr = mysql_fetch_lengths(Context);
							// The lengths are C unsigned long: 4 bytes on Windows, pointer-sized elsewhere.
							int lengthSize = (Environment.OSVersion.Platform == PlatformID.Win32NT) ? 4 : IntPtr.Size;
							for (int j = 0; j < cols; j++)
							{
								if (dataPtr[j] != IntPtr.Zero)
								{
									// Example: on Windows the length of column 2 is the Int32 at
									// byte offset 8; on other 64-bit platforms it is the Int64 at
									// offset 16.
									strArr[j] = Marshal.PtrToStringAnsi(dataPtr[j], (lengthSize == 4) ? Marshal.ReadInt32(lengthPtr, 4 * j) : (int)Marshal.ReadInt64(lengthPtr, 8 * j));
								}
								else
								{
									strArr[j] = "";
								}
							}
							datatable.Rows.Add(strArr);
							row = mysql_fetch_row(Context);
						}
					    tables.Add(datatable);
					}
					mysql_free_result(Context);
					// mysql_next_result returns 0 while another result set follows; any other
					// value ends the loop.
					b_next = (0 == mysql_next_result(m_mysql));
				}
				// When no row arrived, datatable keeps the table holding only its columns.
				if (b_somethingReturned)
				{
				    datatable = (DataTable)tables[tables.Count - 1];
				}

				b_success = true;
			}
			catch (Exception exc)
			{
				this.NotifyException(exc, "Exception error while executing MySQL query.");
			}
		b_Error:
			this.LockSending(false);
			return b_success;
		}
		/// <summary>
		/// Returns the id generated by the last insert on this handle; interop failures are
		/// rethrown with the MySQL error text.
		/// </summary>
		public int getLastInsertID()
		{
			try
			{
				return mysql_insert_id(m_mysql);
			}
			catch (Exception exc)
			{
				throw new Exception(Marshal.PtrToStringAnsi(mysql_error(m_mysql)), exc);
			}
        }
		
		/// <summary>
		/// Copies length consecutive native values of type, starting at arrayPtr. For IntPtr in a
		/// 64-bit process, element 3 is read at arrayPtr + 24.
		/// </summary>
		private static Array makeArray(Type type, IntPtr arrayPtr, int length)
		{
			int size = Marshal.SizeOf(type);
			Array arr = Array.CreateInstance(type, length);
			IntPtr current;
			object obj;
			for (int i = 0; i < length; i++)
			{
				current = new IntPtr((long)arrayPtr + size * i);
				obj = Marshal.PtrToStructure(current, type);
				arr.SetValue(obj, i);
			}
			return arr;
		}
		#endregion
	}
}
