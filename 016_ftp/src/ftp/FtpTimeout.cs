namespace ftp
{
	/// <summary>
	/// Structure that contains FTP timeout setting
	/// </summary>
	public class FtpTimeout
	{
		/// <summary>
		/// Values are milliseconds. A new FtpTimeout starts from these defaults, and each field can
		/// then be changed on its own.
		/// </summary>
		public const int FTP_WAIT_CONNECT = 3000;				// 3 sec
		public const int FTP_WAIT_REPLY = 3000;					// 3 sec
		public const int FTP_WAIT_ACCEPT = 3000;				// 3 sec
		public const int FTP_WAIT_RECEIVEFINISHED = 3000;		// 3 sec

		public int m_timeoutConnect;
		public int m_timeoutReply;
		public int m_timeoutAccept;
		public int m_timeoutReceiveFinished;

		/// <summary>
		/// Constructor
		/// </summary>
		public FtpTimeout()
		{
			m_timeoutConnect		= FTP_WAIT_CONNECT;
			m_timeoutReply			= FTP_WAIT_REPLY;
			m_timeoutAccept			= FTP_WAIT_ACCEPT;
			m_timeoutReceiveFinished= FTP_WAIT_RECEIVEFINISHED;
		}
	}
}
