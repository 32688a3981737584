/*
 * An immutable bundle of audio settings: spatial audio on or off, audio profile, audio scenario
 * and channel profile. All four are fixed by the constructor, so changing any setting means
 * building a new struct.
 */
using Agora.Rtc;

namespace Tangle.App.Streaming.Agora
{
    public struct AudioConfig
    {
        public readonly bool useSpatialAudio;
        public readonly AUDIO_PROFILE_TYPE audioQuality;
        public readonly AUDIO_SCENARIO_TYPE audioScenario;

        public readonly CHANNEL_PROFILE_TYPE agoraChannelProfile;

        public AudioConfig(bool useSpatialAudio, AUDIO_PROFILE_TYPE audioQuality, AUDIO_SCENARIO_TYPE audioScenario, CHANNEL_PROFILE_TYPE agoraChannelProfile)
        {
            this.useSpatialAudio = useSpatialAudio;
            this.audioQuality = audioQuality;
            this.audioScenario = audioScenario;
            this.agoraChannelProfile = agoraChannelProfile;
        }
    }
}
