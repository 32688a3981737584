/*
 * Controls the local microphone stream over a TRTC connection. Publishing starts local capture at
 * speech quality, and unpublishing stops it. Capture volume follows a mic-level preference: it is
 * applied once in the constructor and again on each preference change. Local volume readings from
 * the connection's event handler are cached for GetDetectedVolume and re-raised. Dispose detaches
 * both subscriptions.
 */
using System;
using JalroLix.Core.Unity;
using Tangle.App.Preferences;
using UnityEngine;

namespace Tangle.App.Streaming.Tencent
{
    public class TencentAudioStreamOut : IAudioStreamOut
    {
        public event Action<bool> TransmittingStateChanged;
        public event Action<float> DetectedVolumeChanged;
        
        protected TencentStreamingConnection _tencentConnection;
        
        private readonly TencentEventHandler _eventHandler;
        private readonly IPref<float> _micLevelPref;
        private bool isPublished;
        private float _detectedVolume;
        /// <summary>
        /// Multiplier from the preference scale to the SDK capture volume: a preference of 1.0 maps
        /// to 50, and the 2.0 maximum maps to 100.
        /// </summary>
        private const int TENCENT_GAIN = 50;


        public TencentAudioStreamOut(TencentStreamingConnection tencentConnection, IPref<float> micLevelPref)
        {
            _micLevelPref = micLevelPref;
            _tencentConnection = tencentConnection;
            _eventHandler = tencentConnection.eventHandler;
            _eventHandler.LocalDetectedVolumeChanged += OnDetectedVolumeChanged;
            // Applied before subscribing to changes, so the stored preference takes effect without
            // waiting for the first change event.
            SetOutgoingStreamVolume(micLevelPref.GetValue());
            _micLevelPref.PrefChanged += OnMicLevelPrefChanged;
        }

        public void Dispose()
        {
            if (_eventHandler != null)
                _eventHandler.LocalDetectedVolumeChanged -= OnDetectedVolumeChanged;
            if(_micLevelPref != null)
                _micLevelPref.PrefChanged -= OnMicLevelPrefChanged;
        }

        public void SetPublishTo(bool publish)
        {
            if (publish)
            {
                _tencentConnection.TRTCCloud.startLocalAudio(trtc.TRTCAudioQuality.TRTCAudioQualitySpeech);
            }
            else
            {
                _tencentConnection.TRTCCloud.stopLocalAudio();
            }

            isPublished = publish;
        }

        private void OnMicLevelPrefChanged(float newValue)
        {
            SetOutgoingStreamVolume(newValue);
        }

        /// <summary>
        /// Clamps the volume to 0..2, scales it by 50 and rounds. Math.Round rounds halves to even,
        /// so 0.73 gives 36.5 and then 36, while 2.4 clamps to 2 and gives 100. Returns true
        /// regardless of what the SDK call does.
        /// </summary>
        public bool SetOutgoingStreamVolume(float volume)
        {
            volume = Math.Clamp(volume, 0f, 2f);
            int tencentVolume = (int)Math.Round(volume * TENCENT_GAIN);
            _tencentConnection.TRTCCloud.setAudioCaptureVolume(tencentVolume);
            return true;
        }

        public bool IsPublished() => isPublished;
        
        public float GetDetectedVolume() => _detectedVolume;

        private void OnDetectedVolumeChanged(float detectedVolume)
        {
            _detectedVolume = detectedVolume;
            DetectedVolumeChanged?.SafeInvoke(detectedVolume, UnityEngine.Debug.LogException);
        }
    }
}
