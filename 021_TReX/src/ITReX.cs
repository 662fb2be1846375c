using System;

namespace TReX
{
    /// <summary>
    /// What the TReX engine asks of the window that plays: markers and requests from outside, the
    /// playing offset and the working directory.
    /// </summary>
    public interface ITReX
    {
        void AddMarker(string type, string id, string name, string info);
        void RemoteRequest(string request, string param);
        TimeSpan GetTimeOffset();
        string GetWorkingDirectory();
    }

    /// <summary>
    /// Errors reported to the window, as an exception or as a message with detail.
    /// </summary>
    public interface IError
    {
        void Error(Exception exc);
        void Error(string err, string info);
    }
}
