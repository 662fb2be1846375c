/// <summary>
/// Control connection states, ordered from no connection through login; each step presumes the
/// previous one.
/// </summary>
public enum FTP_STATE_CTRL
{
    DISCONNECTED,
    CONNECTED,
    LOGGED_IN
}
