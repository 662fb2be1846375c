/// <summary>
/// Models the control connection as disconnected, connected or logged in; each extra name is an
/// alias with the same underlying value as its base state, so any spelling compares equal.
/// </summary>
public enum FTP_STATE_CTRL
{
    DISCONNECTED,
    CONNECTED,
    LOGGED_IN,
    // aliases: the callers' spellings (007, 008, 014, 017, 020)
    CLOSE = DISCONNECTED,
    FTP_STATE_CLOSED = DISCONNECTED,
    FTP_STATE_CTRL_CLOSED = DISCONNECTED,
    FTPSTATE_CTRL_NOT_CONNECTED = DISCONNECTED,
    OPEN = CONNECTED,
    FTP_STATE_OPEN = CONNECTED,
    FTP_STATE_CONNECTED = CONNECTED,
    FTP_STATE_CTRL_OPEN = CONNECTED,
    FTPSTATE_CTRL_CONNECTED = CONNECTED,
    LOGGEDIN = LOGGED_IN,
    FTP_STATE_CTRL_LOGGED_IN = LOGGED_IN
}
