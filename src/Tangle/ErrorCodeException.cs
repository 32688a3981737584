/*
 * Exception that carries an ErrorCode alongside the usual message and inner exception. The four
 * constructors cover each combination, and the overloads without a message pass an empty string to
 * the base.
 */
using System;

namespace Tangle
{
    public class ErrorCodeException : Exception
    {
        public readonly ErrorCode ErrorCode;

        public ErrorCodeException(ErrorCode errorCode) : base(String.Empty)
        {
            ErrorCode = errorCode;
        }

        public ErrorCodeException(ErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCodeException(ErrorCode errorCode, Exception exception) : base(String.Empty, exception)
        {
            ErrorCode = errorCode;
        }

        public ErrorCodeException(ErrorCode errorCode, string message, Exception exception) : base(message, exception)
        {
            ErrorCode = errorCode;
        }
    }
}
