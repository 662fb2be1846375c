/*
 * Declares the callbacks a listener implements for ftp events, control and data state changes, and
 * received data.
 */
namespace ftp
{
    public interface IFtpEvent
    {
        void FtpEvent(Ftp ftp, FtpConnection connection, FTP_EVENT_TYPE type, string info, bool b_concat);
        /// <summary>
        /// These two state callbacks carry no state value, so the listener reads it from the
        /// objects passed.
        /// </summary>
        void FtpCtrlStateChange(Ftp ftp, FtpConnection connection);
        void FtpDataStateChange(Ftp ftp, FtpConnection connection);
        bool FtpReceivedDataHook(Ftp ftp, FtpConnection connection, byte[] data, int size);
    }
}
