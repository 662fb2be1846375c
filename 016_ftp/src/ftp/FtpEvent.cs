/// <summary>
/// FTP returns when some action succeded or failed 
/// </summary>
public enum FTP_ERR
{
	OK = 0x00,					// sucessfull
	UNKNOWN = 0x01,				// unknown error
	/// <summary>
	/// From here the values count on from UNKNOWN, so SOCKET is 2 and FILEOPEN is 9.
	/// </summary>
	SOCKET,						// socket error
	SYNC,						// miror state is wrong
	TIMEOUT,					// timoue occured
	NO_SERVER_CONFIRMATION,		// there is no confirmation from server
	DISCONNECTED,				// client lost connection
	ALREADY_LISTENING,			// ftp alerady listening
	NEGATIVE_REPLY,				// got negative reply
	FILEOPEN,					// file is already open
	WRONG_FORMAT,				// wrong format, command not sent
	// aliases: the callers' spellings (007, 008, 014, 017, 020)
	FTP_ERR_OK = OK,
	FTPERR_OK = OK,
	FTP_OK = OK,
	FTP_UNEXPECTED_ERROR = UNKNOWN,
	FTP_SOCKET_ERROR = SOCKET,
	FTP_SOCKET_ERR = SOCKET,
	FTP_TIMEOUT = TIMEOUT,
	FTP_DISCONNECTED = DISCONNECTED,
	FTP_ERR_NOT_VALID = DISCONNECTED,
	FTP_ERR_NOK = NEGATIVE_REPLY,
	FTP_INVALID_FILE = FILEOPEN,
}

/// <summary>
/// events used to notify client about different processes
/// </summary>
public enum FTP_EVENT_TYPE
{
	LISTEN_ABORT,		// listen abort
	SEND,				// send data
	RECEIVE,			// receive data
	MESSAGE,			// send message
	LIST,				// list of directory
	ERROR,				// error occured
	UNKNOWN_COMMAND,	// unknown command [info - full command]
	// aliases: the callers' spellings (007, 008, 014, 017, 020)
	DATA_OUT = SEND,
	FTP_EVENT_TYPE_RS = SEND,
	DATA_IN = RECEIVE,
	FTP_EVENT_DATACONN_RECEIVE = RECEIVE,
	FTPEVENT_COMMAND = RECEIVE,
	INFO = MESSAGE,
	FTP_EVENT_INFO = MESSAGE,
	FTP_EVENT_TYPE_DEBUG = MESSAGE,
	FTP_EVENT_TYPE_LIST = LIST,
	FTP_EVENT_ERROR = ERROR,
	FTPEVENT_ERROR = ERROR,
}

namespace ftp
{
    using System.Net.Sockets;

	/// <summary>
	/// Class used to notify client about ftp events
	/// </summary>
	public class FtpEvent
	{		
		public FtpConnection m_connection;
		public FTP_EVENT_TYPE m_type;
		public string m_info;
		public bool m_b_concat;		// true if this is concatenation of previous string (this is needed when we do notifications about receive data/send data)

		public FtpEvent(FtpConnection connection, FTP_EVENT_TYPE type, string info, bool b_concat)
		{
			m_connection = connection;
			m_type = type;
			m_info = info;
			m_b_concat = b_concat;
		}
	}

	public class FtpHook
	{
		public FtpConnection m_connection;
		public byte[] m_data;	// data hooked
		public int m_size;		// data size

		/// <summary>
		/// Copies the first size bytes, so the caller may reuse its buffer afterwards. A size of 0
		/// gives an empty array, and a size above data.Length throws.
		/// </summary>
		public FtpHook(FtpConnection connection, byte[] data, int size)
		{
			m_connection = connection;
			m_size = size;
			m_data = new byte[m_size];
			for (int i=0; i<m_size; i++) m_data[i] = data[i];
		}
	}
}
