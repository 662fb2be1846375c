namespace FlexPlugIn
{
    public enum CONNECTION_TYPE
    {
        TMS5500,
        TIS5500,
        TMS2500,
    }

    /// <summary>
    /// Members are unnumbered, so reordering changes their integer values.
    /// </summary>
    public enum VOTINGSTATE
    {
        STARTED,
        STARTEDMANUALLY,
        STOPPED,
        HANDLED,
		PAUSED
    };


    /// <summary>
    /// The explicit values are kept so a mode converts directly to and from its byte.
    /// </summary>
    public enum TMSMICRO_MODE
    {
        NO_REQUEST = 0x00,
        REQUEST = 0x01,
        REQUEST_NO_CLEAR = 0x02,
        DIRECT = 0x03,
        FIFO = 0x04,
        GROUP1 = 0x05,
        GROUP2 = 0x06,
        GROUP3 = 0x07,
        GROUP4 = 0x08,
        OVERRIDE = 0x09,
        /// <summary>
        /// The third mode the Confidea unit names beside DIRECT and REQUEST.
        /// </summary>
        DECISION = 0x0A,
        /// <summary>
        /// Takes the next value, 0x0B, so a mode is in range only when below this member.
        /// </summary>
        LAST_ENUM_VALUE_CHECK
    };

    /// <summary>
    /// Value of an agenda item's type column; 2 is an item that is voted on.
    /// </summary>
    public enum AGENDAITEMTYPE
    {
        VOTINGITEM = 2,
    };

    public enum TCCP_MICROPHONE_STATUS
    {
        MicStatusOff = 0,
        MicStatusOn = 1,
        MicStatusRequest = 2,
        MicStatusToggle = 3,
        MicStatusPressed = 4,
        MicStatusRequestAllOff = 5,
        MicStatusAllOffNoPresidentsNoRequests = 6,
        MicStatusAllOffPresidentsNoRequests = 7,
    }

    /// <summary>
    /// Every callback returns a bool for the caller to act on.
    /// </summary>
    public interface ITcpOBDAVIO
    {
        bool TcpOBDAVIOConnected(TcpOBDAVIO tcpOBDAVIO);
        bool TcpOBDAVIODisconnected(TcpOBDAVIO tcpOBDAVIO);
        bool TcpOBDAVIOCommandIn(TcpOBDAVIO tcpOBDAVIO, string command);
        bool TcpOBDAVIOCommandOut(TcpOBDAVIO tcpOBDAVIO, string command);
        bool TcpOBDAVIOError(TcpOBDAVIO tcpOBDAVIO, string error, string info);
    }
}
