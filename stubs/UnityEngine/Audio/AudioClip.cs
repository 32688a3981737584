// Stand-in for UnityEngine.AudioClip (Unity engine): a clip holds its interleaved samples for real;
// Create makes one, GetData/SetData read and write it (wrapping around the end as Unity does), and
// Load/UnloadAudioData move its load state.
namespace UnityEngine
{
    /// <summary>
    /// Samples live in memory and the clip reports Loaded from the start; LoadAudioData finishes at
    /// once here, while Unity can load a clip in the background and report Loading meanwhile.
    /// </summary>
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }

    public sealed class AudioClip : Object
    {
        internal float[] m_Data;
        AudioDataLoadState m_State = AudioDataLoadState.Loaded;
        bool m_Stream;

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                Debug.LogError("Length of created clip, number of channels and frequency must be larger than 0.");
                return null;
            }
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Stream = stream, m_Data = new float[lengthSamples * channels] };
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;
        public AudioDataLoadState loadState => m_State;
        /// <summary>
        /// Never gives CompressedInMemory, unlike Unity, where an imported clip reports its import
        /// setting.
        /// </summary>
        public AudioClipLoadType loadType => m_Stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad;
        /// <summary>
        /// Always true here, while Unity follows the clip's import setting.
        /// </summary>
        public bool preloadAudioData => true;

        public bool LoadAudioData() { m_State = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { m_State = AudioDataLoadState.Unloaded; return true; }

        public bool GetData(float[] data, int offsetSamples) => Copy(data, offsetSamples, false);
        public bool SetData(float[] data, int offsetSamples) => Copy(data, offsetSamples, true);

        bool Copy(float[] data, int offsetSamples, bool write)
        {
            if (data == null || offsetSamples < 0) return false;
            for (int i = 0; i < data.Length; i++)
            {
                int at = (int)(((long)offsetSamples * channels + i) % m_Data.Length);
                if (write) m_Data[at] = data[i]; else data[i] = m_Data[at];
            }
            return true;
        }
    }
}
