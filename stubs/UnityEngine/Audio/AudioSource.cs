// Stand-in for UnityEngine.AudioSource (Unity engine): a source plays its clip in audio time. A mixer
// hook, run each frame, moves every playing source's playhead over the DSP frames that passed (by
// pitch, looping or ending with the clip), honours scheduled start and end times, and, for a source
// whose GameObject has components with OnAudioFilterRead(float[] data, int channels), feeds them the
// clip's samples scaled by volume, one DSP buffer at a time, in component order.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// Sound is only simulated: no samples reach a device, and the mixer runs on the engine loop,
    /// not on an audio thread as in Unity.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        sealed class OneShot { public AudioClip clip; public double pos; public float scale; }

        static readonly List<AudioSource> s_Playing = new List<AudioSource>();
        static long s_Mixed;
        static bool s_Hooked;

        static AudioSource() => EngineLoop.ResetHandlers += () => { s_Playing.Clear(); s_Hooked = false; };

        [SerializeField] AudioClip m_Clip;
        /// <summary>
        /// Pan, spatial blend, spread, Doppler level and priority are only stored here: the mixer
        /// never reads them, while in Unity they shape what is heard.
        /// </summary>
        [SerializeField] float m_Volume = 1f, m_Pitch = 1f, m_PanStereo, m_SpatialBlend, m_Spread, m_DopplerLevel = 1f;
        [SerializeField] int m_Priority = 128;
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public bool mute { get; set; }
        [field: SerializeField] public bool playOnAwake { get; set; } = true;
        /// <summary>
        /// Stored only and never routed, while Unity sends the source's output through this group.
        /// </summary>
        [field: SerializeField] public AudioMixerGroup outputAudioMixerGroup { get; set; }

        bool m_Playing, m_Paused;
        double m_Pos;          // playhead in clip sample frames
        long m_Start, m_End;   // scheduled start/end in output frames (m_End 0: none)
        readonly List<OneShot> m_OneShots = new List<OneShot>();

        public AudioClip clip
        {
            get => m_Clip;
            set { if (m_Clip == value) return; EndClip(); m_Clip = value; }
        }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        public float panStereo { get => m_PanStereo; set => m_PanStereo = Mathf.Clamp(value, -1f, 1f); }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public float spread { get => m_Spread; set => m_Spread = Mathf.Clamp(value, 0f, 360f); }
        public float dopplerLevel { get => m_DopplerLevel; set => m_DopplerLevel = Mathf.Clamp(value, 0f, 5f); }
        public int priority { get => m_Priority; set => m_Priority = Mathf.Clamp(value, 0, 256); }

        public bool isPlaying => (m_Playing || m_OneShots.Count > 0) && !m_Paused;
        public float time
        {
            get => m_Clip ? (float)(m_Pos / m_Clip.frequency) : 0f;
            set { if (m_Clip) m_Pos = Math.Max(0f, value) * (double)m_Clip.frequency; }
        }
        public int timeSamples { get => (int)m_Pos; set => m_Pos = Math.Max(0, value); }

        public void Play() => Begin(AudioSettings.Frames);
        public void PlayDelayed(float delay) => Begin(AudioSettings.Frames + ToFrames(delay));
        public void PlayScheduled(double time) => Begin(ToFrames(time));

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!clip) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            if (!Playable()) return;
            m_OneShots.Add(new OneShot { clip = clip, scale = volumeScale });
            Track();
        }

        public void SetScheduledStartTime(double time) { if (m_Playing) m_Start = ToFrames(time); }
        public void SetScheduledEndTime(double time) { if (m_Playing) m_End = ToFrames(time); }

        public void Stop()
        {
            EndClip();
            m_Paused = false;
            m_OneShots.Clear();
            s_Playing.Remove(this);
        }

        public void Pause() => m_Paused = true;
        public void UnPause() => m_Paused = false;

        void OnEnable() { if (playOnAwake) Play(); }
        void OnDisable() => Stop();

        static long ToFrames(double seconds) => (long)Math.Round(seconds * AudioSettings.outputSampleRate);

        bool Playable()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        // Play restarts a playing clip, resumes a paused one and starts a stopped one from its time.
        void Begin(long at)
        {
            if (!Playable() || !m_Clip) return;
            if (m_Clip.loadState == AudioDataLoadState.Unloaded) m_Clip.LoadAudioData();
            if (m_Playing && !m_Paused) m_Pos = 0;
            m_Playing = true;
            m_Paused = false;
            m_Start = at;
            m_End = 0;
            Track();
        }

        void EndClip()
        {
            m_Playing = false;
            m_Pos = 0;
            m_End = 0;
        }

        void Track()
        {
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
            if (s_Hooked) return;
            s_Hooked = true;
            s_Mixed = AudioSettings.Frames;
            EngineLoop.Register(EnginePhase.Initialization, Mix);
        }

        internal static void StopAll()
        {
            foreach (var s in s_Playing.ToArray()) s.Stop();
            s_Mixed = AudioSettings.Frames;
        }

        bool Running => isPlaying && !AudioListener.pause;

        // The mixer: runs every frame while sources play, over the output frames since the last run.
        static bool Mix()
        {
            // Called once per engine frame for every buffer that passed since the last call. Unity
            // calls OnAudioFilterRead on its audio thread as each buffer is mixed, so timing seen
            // by filters differs here.
            long now = AudioSettings.Frames;
            int block = AudioSettings.s_Config.dspBufferSize, channels = AudioSettings.Channels;
            foreach (var source in s_Playing.ToArray())
            {
                var filters = source.GetComponents<MonoBehaviour>()
                    .Where(b => b.isActiveAndEnabled && EngineLoop.MessageOf(b.GetType(), "OnAudioFilterRead", 2) != null).ToArray();
                // Without filters no samples are written at all; only the playheads move, while
                // Unity always produces output.
                if (filters.Length == 0) { source.Advance(s_Mixed, now, null, channels); continue; }
                var data = new float[block * channels];
                for (long at = s_Mixed; at < now && source.Running; at += block)
                {
                    source.Advance(at, at + block, data, channels);
                    foreach (var f in filters) EngineLoop.Call(f, "OnAudioFilterRead", data, channels);
                }
            }
            s_Mixed = now;
            return s_Hooked = s_Playing.Count > 0;
        }

        // Moves the playheads over output frames [from, to); with a buffer, writes the samples there.
        void Advance(long from, long to, float[] data, int channels)
        {
            if (data != null) Array.Clear(data);
            if (!Running) return;
            float gain = mute ? 0f : m_Volume;
            double rate = AudioSettings.outputSampleRate;
            if (m_Playing && m_Clip)
            {
                long start = Math.Max(from, m_Start), end = m_End > 0 ? Math.Min(to, m_End) : to;
                bool more = end <= start || Render(m_Clip, ref m_Pos, m_Pitch * m_Clip.frequency / rate, loop, gain, data, channels, start - from, end - from);
                if (!more || (m_End > 0 && to >= m_End)) EndClip();
            }
            for (int i = m_OneShots.Count - 1; i >= 0; i--)
            {
                var o = m_OneShots[i];
                if (!Render(o.clip, ref o.pos, m_Pitch * o.clip.frequency / rate, false, gain * o.scale, data, channels, 0, to - from))
                    m_OneShots.RemoveAt(i);
            }
            if (!isPlaying) s_Playing.Remove(this);
        }

        // Plays a clip from pos over buffer frames [first, last); false once a clip that does not loop has ended.
        static bool Render(AudioClip clip, ref double pos, double step, bool loop, float gain, float[] data, int channels, long first, long last)
        {
            int n = clip.samples, cc = clip.channels;
            if (data == null) pos += step * (last - first);
            else for (long i = first; i < last; i++, pos += step)
            {
                if (!Wrap(ref pos, n, loop)) return false;
                int f = (int)pos * cc;
                for (int c = 0; c < channels; c++)
                    data[i * channels + c] += (cc == 1 ? clip.m_Data[f] : c < cc ? clip.m_Data[f + c] : 0f) * gain;
            }
            return Wrap(ref pos, n, loop);
        }

        static bool Wrap(ref double pos, int n, bool loop)
        {
            if (pos >= 0 && pos < n) return true;
            if (!loop) return false;
            pos = (pos % n + n) % n;
            return true;
        }
    }
}
