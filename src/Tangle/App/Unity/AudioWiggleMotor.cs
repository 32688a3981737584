/*
 * Drives a wiggle shader on the sibling UI Image from an audio volume fed in through
 * SetTargetVolume. OnEnable swaps the image's material for a private copy and OnDisable destroys
 * that copy and restores the original, so the per-instance shader values don't touch the shared
 * material. Each LateUpdate shows or hides the image from the injected audio-wiggle preference.
 * While it is shown, LateUpdate eases the current volume toward the target, advances a phase
 * offset, and writes both to the shader's _Volume and _Offset properties.
 */
using Tangle.App.Preferences;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class AudioWiggleMotor : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve curve = AnimationCurve.EaseInOut(0,0,1,1);
        [SerializeField]
        private float volumeWaveChangeSpeed = 6.0f;
        [SerializeField]
        private float minVolumeWaveIntensity = 0.0f;
        [SerializeField]
        private float maxVolumeWaveIntensity = 40.0f;
        
        private static readonly int VolumeID = Shader.PropertyToID("_Volume");
        private static readonly int OffsetID = Shader.PropertyToID("_Offset");
        private float targetVolume;
        private float currentVolume;
        private float offset;
        
        private UnityEngine.UI.Image image;
        private Material sourceMaterial;
        private IPreferencesProvider _preferences;
        
        [Inject]
        public void Construct(IPreferencesProvider preferences)
        {
            _preferences = preferences;
        }

        void OnEnable()
        {
            if (TryGetComponent(out image))
            {
                sourceMaterial = image.material;
                image.material = Instantiate(sourceMaterial);
            }
        }

        void OnDisable()
        {
            if (image != null)
            {
                // Destroys the copy made in OnEnable; restoring the source lets the next OnEnable
                // copy from the original material instead of a destroyed one.
                Destroy(image.material);
                image.material = sourceMaterial;
            }
        }

        void LateUpdate()
        {
            var shouldContinue = _preferences.AudioWiggleEnabled.GetValue();
            if (image.enabled != shouldContinue)
                image.enabled = shouldContinue;
            
            if (!shouldContinue)
                return;
            
            // Frame-rate-scaled smoothing: at speed 6 and 60 fps, each frame closes about 10% of
            // the remaining gap (6 × 1/60 = 0.1).
            currentVolume = Mathf.Lerp(currentVolume, targetVolume, volumeWaveChangeSpeed * Time.deltaTime);
            // The phase runs faster at higher volume: at volume 0.5 with intensities 0 to 40, it
            // gains 20 per second.
            offset += Time.deltaTime * Mathf.Lerp(minVolumeWaveIntensity, maxVolumeWaveIntensity, currentVolume);
            image.materialForRendering.SetFloat(VolumeID, currentVolume);
            image.materialForRendering.SetFloat(OffsetID, offset);
        }

        public void SetTargetVolume(float volume)
        {
            // The curve reshapes the raw volume, and the result is clamped to 0..1 because
            // LateUpdate uses it as a blend factor between the min and max intensities.
            targetVolume = Mathf.Clamp01(curve.Evaluate(volume));
        }
    }
}
