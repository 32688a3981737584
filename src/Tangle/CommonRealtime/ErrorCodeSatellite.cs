namespace Tangle.CommonRealtime
{
    /// <summary>
    /// Error codes of the common realtime helpers, kept beside Tangle.ErrorCode in its realtime
    /// block (0x050000) after the provider codes.
    /// </summary>
    public static class ErrorCodeSatellite
    {
        public const ErrorCode ConnectingInProgress = (ErrorCode)0x050008;
    }
}
