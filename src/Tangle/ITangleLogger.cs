/*
 * Logging sink with six levels from Verbose to Fatal, each taking any object as its message, plus
 * a separate entry point for exceptions.
 */
using System;

namespace Tangle
{
    public interface ITangleLogger
    {
        void Verbose(object message);

        void Debug(object message);

        void Info(object message);

        void Warning(object message);

        void Error(object message);

        void Fatal(object message);

        void Exception(Exception exception);
    }
}
