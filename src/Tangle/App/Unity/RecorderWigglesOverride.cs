/*
 * Drives a wiggle shader on a sibling UI Image. A target volume, set from wiggleAmount while
 * overriding or through SetTargetVolume, is eased into _Volume each frame and also speeds up a
 * running _Offset. While enabled, the Image gets its own copy of the material so these values
 * affect only this Image.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    public class RecorderWigglesOverride : MonoBehaviour
    {
        [Range(0, 1)]
        public float wiggleAmount = 0;
        public bool overrideWiggle = false;

        [SerializeField]
        AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField]
        float volumeWaveChangeSpeed = 6;
        [SerializeField]
        float minVolumeWaveIntensity = 0;
        [SerializeField]
        float maxVolumeWaveIntensity = 40;

        static readonly int VolumeID = Shader.PropertyToID("_Volume");
        static readonly int OffsetID = Shader.PropertyToID("_Offset");

        float targetVolume;
        float currentVolume;
        float offset;
        Image image;
        Material originalMaterial;

        void OnEnable()
        {
            if (TryGetComponent(out image))
            {
                originalMaterial = image.material;
                image.material = Instantiate(originalMaterial);
            }
        }

        void OnDisable()
        {
            if (image != null)
            {
                // Destroys the per-instance copy and puts the shared material back.
                Destroy(image.material);
                image.material = originalMaterial;
            }
        }

        void Update()
        {
            if (overrideWiggle)
                SetTargetVolume(wiggleAmount);
        }

        void LateUpdate()
        {
            image.enabled = overrideWiggle;
            // Moves a fraction volumeWaveChangeSpeed * deltaTime of the gap each frame, so at 60
            // fps with a speed of 6 that is about a tenth.
            currentVolume = Mathf.Lerp(currentVolume, targetVolume, volumeWaveChangeSpeed * Time.deltaTime);
            // The offset advances faster as the volume rises, so with the defaults a volume of 0.5
            // adds 20 per second.
            offset += Time.deltaTime * Mathf.Lerp(minVolumeWaveIntensity, maxVolumeWaveIntensity, currentVolume);

            image.materialForRendering.SetFloat(VolumeID, currentVolume);
            image.materialForRendering.SetFloat(OffsetID, offset);
        }

        public void SetTargetVolume(float volume)
        {
            // The curve output is clamped to 0..1, and the default ease curve maps 0.5 to 0.5.
            targetVolume = Mathf.Clamp01(curve.Evaluate(volume));
        }
    }
}
