/*
 * Wraps an exception as the inner exception of a new ErrorCodeException with a given error code,
 * optionally with a message.
 */
using System;

namespace Tangle
{
	public static class ExceptionExtensions
	{
		public static ErrorCodeException ToErrorCodeException(this Exception exception, ErrorCode errorCode, string message)
		{
			return new ErrorCodeException(errorCode, message, exception);
		}

		public static ErrorCodeException ToErrorCodeException(this Exception exception, ErrorCode errorCode)
		{
			return new ErrorCodeException(errorCode, exception);
		}
	}
}
