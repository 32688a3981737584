// Stand-in for UnityEngine.Video (Unity engine): a VideoPlayer that plays in engine time. Nothing is
// decoded: Prepare succeeds in the next frame when a source is set (a clip, or a url), playback moves
// `time` by the frame's real time times playbackSpeed, and at the clip's length it loops or stops,
// raising loopPointReached. A url's length is not known here (0), so a url plays without end.
// VideoClip has a stand-in constructor (length, frameRate): Unity makes clips only as imported assets.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
    public enum VideoSource { VideoClip, Url }

    public sealed class VideoClip : Object
    {
        public VideoClip(double length, double frameRate) { this.length = length; this.frameRate = frameRate; }
        public double length { get; }
        public double frameRate { get; }
        public ulong frameCount => (ulong)(length * frameRate);
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler loopPointReached, prepareCompleted, started;
        public event ErrorEventHandler errorReceived;

        static readonly List<VideoPlayer> s_Active = new List<VideoPlayer>();
        static bool s_Hooked;

        static VideoPlayer() => EngineLoop.ResetHandlers += () => { s_Active.Clear(); s_Hooked = false; };

        [SerializeField] string m_Url;
        [SerializeField] VideoClip m_Clip;
        [field: SerializeField] public VideoSource source { get; set; }
        /// <summary>
        /// renderMode, targetTexture and aspectRatio are only stored in this stub because no frames
        /// are drawn; Unity draws each frame to the camera plane, render texture or material that
        /// they select.
        /// </summary>
        [field: SerializeField] public VideoRenderMode renderMode { get; set; }
        [field: SerializeField] public RenderTexture targetTexture { get; set; }
        [field: SerializeField] public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        [field: SerializeField] public float playbackSpeed { get; set; } = 1f;
        [field: SerializeField] public bool isLooping { get; set; }

        bool m_Preparing, m_StartPending;
        double m_Time;

        public string url { get => m_Url; set { m_Url = value; source = VideoSource.Url; } }
        public VideoClip clip { get => m_Clip; set { m_Clip = value; source = VideoSource.VideoClip; } }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get => m_Time; set => m_Time = Math.Max(0, value); }
        public double length => source == VideoSource.VideoClip && m_Clip ? m_Clip.length : 0;
        /// <summary>
        /// With a url source the frame stays 0 here, because no frame rate is known, while Unity
        /// counts the decoded frames.
        /// </summary>
        public long frame => isPrepared ? (long)(m_Time * (source == VideoSource.VideoClip && m_Clip ? m_Clip.frameRate : 0)) : -1;

        public void Prepare()
        {
            if (isPrepared || m_Preparing) return;
            m_Preparing = true;
            Track();
        }

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Cannot Play a disabled VideoPlayer."); return; }
            isPlaying = m_StartPending = true;
            Prepare();
            Track();
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = isPrepared = m_Preparing = m_StartPending = false;
            m_Time = 0;
            s_Active.Remove(this);
        }

        void OnDisable() => Stop();

        void Track()
        {
            if (!s_Active.Contains(this)) s_Active.Add(this);
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.Register(EnginePhase.PreUpdate, Tick);
        }

        static bool Tick()
        {
            foreach (var p in s_Active.ToArray()) p.Step();
            return s_Hooked = s_Active.Count > 0;
        }

        void Step()
        {
            if (m_Preparing)
            {
                m_Preparing = false;
                if (source == VideoSource.Url ? string.IsNullOrEmpty(m_Url) : !m_Clip)
                {
                    Stop();
                    errorReceived?.Invoke(this, source == VideoSource.Url ? "VideoPlayer cannot play url without url" : "VideoPlayer cannot play without a VideoClip");
                    return;
                }
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
            if (!isPlaying) { if (!m_Preparing) s_Active.Remove(this); return; }
            if (m_StartPending) { m_StartPending = false; started?.Invoke(this); return; }
            m_Time += Time.unscaledDeltaTime * playbackSpeed;
            double end = length;
            if (end <= 0 || m_Time < end) return;
            if (isLooping) m_Time %= end;
            else { isPlaying = false; m_Time = 0; }
            loopPointReached?.Invoke(this);
        }
    }
}
