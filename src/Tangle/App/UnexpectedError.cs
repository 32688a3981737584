using System;
using JalroLix.AbsurdServer;

namespace Tangle.App
{
    /// <summary>
    /// A failure modality that creates an alert the user must take action to address
    /// and encourages them to send information to the engineers so that we can attempt
    /// to resolve the problem and strengthen the code.
    /// </summary>
    public struct UnexpectedError
    {
        /// <summary>
        /// The exception that caused the unexpected error, or null if not applicable.
        /// Above all that would be code interrupted by exception, but any code state
        /// that cannot be expected to be robust can warrant creation of one of these.
        /// </summary>
        public readonly Exception Exception;

        /// <summary>
        /// Null is allowed for errors that have no exception.
        /// </summary>
        public UnexpectedError(Exception exception)
        {
            Exception = exception;
        }

        public override string ToString()
        {
            // Gives the full exception text including its stack trace, or an empty string when
            // there is no exception.
            return Exception?.ToString() ?? string.Empty;
        }
    }
    
}
