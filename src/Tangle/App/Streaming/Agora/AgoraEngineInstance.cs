using System;
using Agora.Rtc;
using AgoraStreaming;

namespace Tangle.App.Streaming.Agora
{
    /// <summary>
    /// The app's RTC engine with its one event handler, set up from AgoraConfig (the app id comes
    /// from the remote config's "agoraappid") and AudioConfig. Camera and microphone stay off until
    /// a stream publishes them.
    /// </summary>
    public class AgoraEngineInstance : IDisposable
    {
        public readonly IRtcEngine Engine;
        public readonly AgoraEventHandler EventHandler;
        /// <summary>
        /// What the channel publishes: the camera or, while sharing, the screen, and the microphone.
        /// </summary>
        public readonly ChannelMediaOptions Options = new ChannelMediaOptions();
        public readonly VideoConfig VideoConfig = new VideoConfig();
        public readonly AudioConfig AudioConfig = new AudioConfig(false, AUDIO_PROFILE_TYPE.AUDIO_PROFILE_SPEECH_STANDARD,
            AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_MEETING, CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_COMMUNICATION);

        private const string AppIdPlaceholder = "YOUR_APP_ID";

        public AgoraEngineInstance(IRemoteConfiguration config, ITangleLogger logger)
        {
            var agoraConfig = new AgoraConfig(
                config.AppAttributes.ServicesConfig.TryGetValue("agoraappid", out var appId) ? appId : AppIdPlaceholder,
                LOG_LEVEL.LOG_LEVEL_WARN);
            Engine = RtcEngine.CreateAgoraRtcEngine();
            int result = Engine.Initialize(new RtcEngineContext
            {
                appId = agoraConfig.appID, channelProfile = AudioConfig.agoraChannelProfile, audioScenario = AudioConfig.audioScenario
            });
            if (result != 0)
                logger.Error("Agora engine failed to initialize: " + result);
            Engine.SetLogLevel(agoraConfig.agoraLogLevel);
            EventHandler = new AgoraEventHandler(logger);
            Engine.InitEventHandler(EventHandler);
            Engine.RegisterVideoFrameObserver(new AgoraVideoFrameObserver(EventHandler), OBSERVER_MODE.RAW_DATA);
            Engine.SetAudioProfile(AudioConfig.audioQuality, AudioConfig.audioScenario);
            Engine.EnableAudio();
            Engine.EnableVideo();
            Engine.EnableLocalAudio(false);
            Engine.EnableLocalVideo(false);
            Options.publishMicrophoneTrack.SetValue(true);
            Options.publishCameraTrack.SetValue(true);
            Options.publishScreenTrack.SetValue(false);
        }

        public void Dispose() => Engine.Dispose();
    }
}
