// Stand-in for UnityEngine.AudioSettings, AudioConfiguration, AudioSpeakerMode and AudioListener (Unity
// engine). The audio clock (dspTime) follows the engine's real-time clock in whole DSP buffers; the
// output is 48 kHz stereo in 1024-frame buffers until Reset applies another configuration.
namespace UnityEngine
{
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize;
        public int sampleRate;
        public int numRealVoices;
        public int numVirtualVoices;
    }

    public sealed class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);
        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;

        static readonly AudioConfiguration s_Default = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo, dspBufferSize = 1024, sampleRate = 48000, numRealVoices = 32, numVirtualVoices = 512 };
        internal static AudioConfiguration s_Config = s_Default;

        static AudioSettings() => EngineLoop.ResetHandlers += () => { s_Config = s_Default; OnAudioConfigurationChanged = null; };

        // Output frames mixed so far: the engine's real time, in whole DSP buffers.
        internal static long Frames => (long)(Time.realtimeSinceStartupAsDouble * s_Config.sampleRate / s_Config.dspBufferSize) * s_Config.dspBufferSize;
        internal static int Channels => s_Config.speakerMode switch
        {
            AudioSpeakerMode.Mono => 1, AudioSpeakerMode.Quad => 4, AudioSpeakerMode.Surround => 5,
            AudioSpeakerMode.Mode5point1 => 6, AudioSpeakerMode.Mode7point1 => 8, _ => 2
        };

        public static double dspTime => Frames / (double)s_Config.sampleRate;
        public static int outputSampleRate => s_Config.sampleRate;
        public static AudioSpeakerMode speakerMode => s_Config.speakerMode;
        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;

        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
        {
            bufferLength = s_Config.dspBufferSize;
            numBuffers = 4;
        }

        public static AudioConfiguration GetConfiguration() => s_Config;

        // Restarts the output with the new configuration: every playing source stops, as in Unity.
        public static bool Reset(AudioConfiguration config)
        {
            if (config.sampleRate <= 0 || config.dspBufferSize <= 0) return false;
            AudioSource.StopAll();
            s_Config = config;
            OnAudioConfigurationChanged?.Invoke(false);
            return true;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }

        static AudioListener() => EngineLoop.ResetHandlers += () => { volume = 1f; pause = false; };
    }
}
