/*
 * Holds fixed video encoder presets and picks one for a requested quality type. VideoQuality
 * bundles a resolution, frame rate, bitrate and degradation preference. VideoConfig builds four
 * presets per instance, and GetQuality chooses among them with a switch that falls back to the
 * full-quality webcam preset.
 */
using Agora.Rtc;

namespace Tangle.App.Streaming.Agora
{
    public struct VideoQuality
    {
        public readonly EncoderResolutions Resolution;
        public readonly int FrameRate;
        /// <summary>
        /// Kilobits per second: the presets below range from 150 for low webcam to 1600 for screen
        /// share.
        /// </summary>
        public readonly int Bitrate; // kbps
        public readonly DEGRADATION_PREFERENCE DegradationPreference;

        public VideoQuality(EncoderResolutions resolution, int frameRate, int bitrate, DEGRADATION_PREFERENCE degradationPreference)
        {
            Resolution = resolution;
            FrameRate = frameRate;
            Bitrate = bitrate;
            DegradationPreference = degradationPreference;
        }
    }

    /// <summary>
    /// Encoder presets: the camera at full quality (also Normal), balanced (the second, simulcast
    /// stream) and low, and the screen share.
    /// </summary>
    public class VideoConfig
    {
        public readonly VideoQuality ScreenShareQuality = new VideoQuality(EncoderResolutions._1280x960, 7, 1600, DEGRADATION_PREFERENCE.MAINTAIN_QUALITY);
        public readonly VideoQuality WebcamQuality = new VideoQuality(EncoderResolutions._640x480, 15, 600, DEGRADATION_PREFERENCE.MAINTAIN_BALANCED);
        public readonly VideoQuality WebcamBalancedQuality = new VideoQuality(EncoderResolutions._320x240, 15, 250, DEGRADATION_PREFERENCE.MAINTAIN_FRAMERATE);
        public readonly VideoQuality WebcamLowQuality = new VideoQuality(EncoderResolutions._320x240, 7, 150, DEGRADATION_PREFERENCE.MAINTAIN_FRAMERATE);

        /// <summary>
        /// Normal, Quality and HIGH_QUALITY are one enum value, so all three reach the default arm.
        /// For example, Balanced returns 320x240 at 15 fps and 250 kbps, preferring to keep frame
        /// rate.
        /// </summary>
        public VideoQuality GetQuality(IVideoStreamOut.VideoQualityType qualityType) => qualityType switch
        {
            IVideoStreamOut.VideoQualityType.Low => WebcamLowQuality,
            IVideoStreamOut.VideoQualityType.Balanced => WebcamBalancedQuality,
            IVideoStreamOut.VideoQualityType.Screenshare => ScreenShareQuality,
            _ => WebcamQuality,
        };
    }
}
