/*
 * Connection states reported to the callback, outcomes of a sent query, and notification kinds.
 */
namespace FlexPlugIn
{
	public enum MySQLConnectionState
	{
		IDLE = 0,
		INITIALIZED,
		OPENED,
		CONNECTING,
		CONNECTED,
		DISCONNECTED,
	};
	public enum QUERY_RESULT
	{
		OK = 0,
		LOST_CONNECTION,
		ERROR,
		EXCEPTION,
	};
	public enum MySQLNotification
	{
		INFO = 0,
		ERROR,
		EXCEPTION,
		STATE,
	};
}
