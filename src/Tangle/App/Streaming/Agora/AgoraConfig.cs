/*
 * An immutable pair of the app ID and the Agora SDK log level for engine setup, both set only by
 * the constructor.
 */
using Agora.Rtc;

namespace Tangle.App.Streaming.Agora
{
    /// <summary>
    /// Rtc Engines Config
    /// </summary>
    public struct AgoraConfig
    {
        public readonly string appID;

        public readonly LOG_LEVEL agoraLogLevel;

        public AgoraConfig(string appID, LOG_LEVEL agoraLogLevel)
        {
            this.appID = appID;
            this.agoraLogLevel = agoraLogLevel;
        }
    }
}
