using System;
using OneOf;

namespace Tangle
{
    // This requires OneOf so that it has a custom Union implementation,
    // This greatly simplifies its use as we can instead use
    // this to avoid opening pandoras box of errors.
    public class UnfurlError : OneOfBase<UrlIsNotUri, UnfurlRequestFailed>
    {
        /// <summary>
        /// Wraps either failure of a link unfurl so callers can match on the exact case.
        /// </summary>
        public UnfurlError(OneOf<UrlIsNotUri, UnfurlRequestFailed> error) : base(error)
        {
        }

        public static implicit operator UnfurlError(UrlIsNotUri value) => new UnfurlError(value);

        public static implicit operator UnfurlError(UnfurlRequestFailed value) => new UnfurlError(value);
    }

    /// <summary>
    /// Carries the exception that caused the failed request; the value may be null if constructed
    /// with null.
    /// </summary>
    public class UnfurlRequestFailed
    {
        public readonly Exception Exception;

        public UnfurlRequestFailed(Exception exception)
        {
            Exception = exception;
        }
    }
}
