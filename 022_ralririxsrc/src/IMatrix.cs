/*
 * Declares two Error overloads: one takes an exception, the other error and info strings.
 */
using System;

namespace ralririx.src
{
    public interface IMatrix
    {
        void Error(Exception exc);
        void Error(string err, string info);
    }
}
