/*
 * Declares Error overloads taking an exception or error and info strings.
 */
using System;

namespace ralririx.src
{
    public interface ITimeLine
    {
        void Error(Exception exc);
        void Error(string err, string info);
    }
}
