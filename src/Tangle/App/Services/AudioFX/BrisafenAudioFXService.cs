/*
 * Plays sound effects by key through the shared AudioManager and gets UI volume from it too. The
 * constructor initializes AudioManager from a Resources config, so the class must be built before
 * UIVolume or any Play call is used. Both public Play overloads lead to one private overload,
 * which checks the CanPlayAudio gate, looks up the key in the global sound bank and logs a warning
 * when there is no match.
 */
using Tangle.App.Services.AudioFX;
using UnityEngine;

namespace Tangle.App.Services.AudioFX
{
    public class BrisafenAudioFXService : IAudioFXService
    {
        private readonly ITangleLogger _logger;

        public float UIVolume
        {
            get => AudioManager.Instance.UIVolume.Value;
            set => AudioManager.Instance.UIVolume.Value = value;
        }

        /// <summary>
        /// An auto-property that starts false, so every Play call returns silently until a caller
        /// sets this to true.
        /// </summary>
        public bool CanPlayAudio { get; set; }

        public BrisafenAudioFXService(ITangleLogger logger)
        {
            _logger = logger;
            AudioManager.Initialize(Resources.Load<AudioConfig>("audio config"));
        }

        public void Play(AudioKey sfxKey, float volume = 1)
        {
            Play(sfxKey, Vector3.zero, volume);
        }

        public void Play(AudioKey sfxKey, Tangle.Float2 position, float volume = 1)
        {
            Play(sfxKey, new Vector3(position.X, position.Y), volume);
        }

        /// <summary>
        /// The overload without a position plays at Vector3.zero, and a Float2 becomes (X, Y, 0). A
        /// lookup miss only logs a warning and never throws.
        /// </summary>
        private void Play(AudioKey sfxKey, Vector3 position, float volume = 1)
        {
            if (!CanPlayAudio)
            {
                return;
            }

            var sound = AudioManager.Instance.GloablSoundBank.FindAsset(sfxKey.Key);
            if (sound)
            {
                AudioPlayHelper.Play(sound, position, volumes: new AudioVolumeStruct(volume));
            }
            else
            {
                _logger.Warning($"couldn't find sound with the key {sfxKey.Key} in SoundBank {AudioManager.Instance.GloablSoundBank.name}! no sound will be played!");
            }
        }
    }
}
