/// <summary>
/// Data connection states; BEGIN/END pairs bracket a single file or listing transfer.
/// </summary>
public enum FTP_STATE_DATA
{
    DISCONNECTED,
    CONNECTED,
    LISTENING,
    FILE_RECEIVE_BEGIN,
    FILE_RECEIVE_END,
    FILE_SEND_BEGIN,
    FILE_SEND_END,
    LIST_RECEIVE_BEGIN,
    LIST_RECEIVE_END
}
