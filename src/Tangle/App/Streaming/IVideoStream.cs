/*
 * Defines the video stream contracts shared by the local camera or screen and by remote users. The
 * base interface raises lifecycle and frame events. The outgoing side adds publishing, quality
 * presets and screen-share selection. The incoming side adds subscription, visibility and a
 * quality scenario. IVideoRenderTarget binds one stream to a display, through Initialize and an
 * async Cleanup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Tangle.App.Streaming
{
    public interface IVideoStream
    {
        event Action Prepping;
        event Action Started;
        event Action Stopped;
        event Action<bool> Error;
        event Action<VideoFrameData> VideoFrameDataReceived;

        bool Streaming();
        bool FirstFrameReceived();
        bool NeedToFlipStream();
    }

    public interface IVideoStreamOut : IVideoStream, IDisposable
    {
        /// <summary>
        /// Normal, Quality and HIGH_QUALITY are one preset, Low and LOW_QUALITY another.
        /// </summary>
        public enum VideoQualityType { Normal, Quality = Normal, HIGH_QUALITY = Normal, Low, LOW_QUALITY = Low, Balanced, Screenshare }

        /// <summary>
        /// A whole screen is Screen, also named Display.
        /// </summary>
        public enum ScreenshareMode { Screen, Display = Screen, Window, Rect }

        /// <summary>
        /// Describes what to capture when screen sharing starts: a mode, plus display, window or
        /// rectangle fields, the frame rate and whether to draw the cursor.
        /// </summary>
        public struct ScreenshareConfig
        {
            public ScreenshareMode captureMode;
            public uint displayID;
            public ulong windowID;
            public int framerate;
            public bool captureMouseCursor;
            public System.Drawing.Rectangle captureRectangle;
        }

        /// <summary>
        /// One capturable source offered to the user, with optional thumbnail and icon images held
        /// as raw buffers and their pixel sizes.
        /// </summary>
        public struct ScreenshareInfo
        {
            public string sourceName;
            public ScreenshareMode captureMode;
            public uint displayID;
            public ulong windowID;
            public byte[] thumbBuffer;
            public int thumbWidth, thumbHeight;
            public byte[] iconBuffer;
            public int iconWidth, iconHeight;
        }

        event Action<bool> LocalScreenshareStateChanged;

        void SetPublishTo(bool publish);
        bool IsPublished();
        bool IsScreensharing();
        void EnableScreenshare(ScreenshareConfig config);
        void DisableScreenshare();
        /// <summary>
        /// The sizes default to 0.
        /// </summary>
        List<ScreenshareInfo> GetAvailableScreenshare(int thumbnailWidth = 0, int thumbnailHeight = 0, int iconWidth = 0, int iconHeight = 0);
    }

    public interface IVideoStreamIn : IVideoStream, IDisposable
    {
        bool IsSubscribed { get; }
        /// <summary>
        /// Visibility is half of the video subscription rule in AVSubscriptionManager: a remote
        /// video is subscribed only while IsVisible is true and the user shares the local user's
        /// room.
        /// </summary>
        bool IsVisible { get; set; }
        bool IsScreenSharing { get; set; }
        bool Subscribe();
        bool Unsubscribe();
        /// <summary>
        /// Takes the same quality enum as the outgoing side, which VideoConfig.GetQuality maps to
        /// encoder presets.
        /// </summary>
        void SetQualityScenario(IVideoStreamOut.VideoQualityType quality);
    }

    /// <summary>
    /// Shows one video stream (a user panel, the settings preview).
    /// </summary>
    public interface IVideoRenderTarget
    {
        event Action OnFirstFrameReceived;
        void Initialize(IVideoStream stream);
        UniTask Cleanup(CancellationToken cancellationToken = default);
        void SetActive(bool active);
        void UpdateFlip();
    }
}
