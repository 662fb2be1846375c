/*
 * Callback contract through which the connection reports messages, errors, exceptions, state
 * changes and watchdog counters.
 */
using System;

namespace FlexPlugIn
{
    public interface IMySQLConnection
    {
        void Info(string info);
        void Error(string error);
        void Exception(Exception exc, string info);
        void State(MySQLConnectionState state, string info);
        void Watchdog(string[] keys, int[] values);
    }
}
