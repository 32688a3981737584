/*
 * Abstract base for client-side errors. Each subclass fixes an ErrorCode, an optional message and
 * inner error are set at construction, and ToString prints the inner chain recursively.
 */
namespace Tangle
{
    public abstract class ClientError
    {
        public abstract ErrorCode Code { get; }
        public ClientError InnerError { get; }
        public string Message = string.Empty;

        public ClientError(string message = "", ClientError innerError = null)
        {
            Message = message;
            InnerError = innerError;
        }

        public override string ToString()
        {
            return $"Error [Code: {Code}, Message: {Message}, \n Inner Error: {InnerError?.ToString()} \n]";
        }
    }
}
