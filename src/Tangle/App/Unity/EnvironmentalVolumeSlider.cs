/*
 * Shows an environmental volume level by setting a slider value and choosing among a mute sprite
 * and three level sprites. UpdateVolumeSlider applies the chosen sprite to every indicator image
 * and shows the separate mute marker only at exactly zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    public class EnvironmentalVolumeSlider : MonoBehaviour
    {
        [SerializeField] 
        Slider volumeSlider = default;
        [Header("Environment Volume Sprites")]
        [SerializeField] 
        Image[] environmentalVolumeIndicator = default;
        [SerializeField]
        GameObject environmentalVolumeMuteIndicator = default;
        [SerializeField] 
        Sprite volumeMute = default;
        [SerializeField] 
        Sprite volumeOne = default;
        [SerializeField] 
        Sprite volumeTwo = default;
        [SerializeField] 
        Sprite volumeThree = default;
        
        /// <summary>
        /// These thresholds split the range into three level sprites; with the defaults, 0.3 and
        /// 0.6, the bands are below 0.3, between 0.3 and 0.6, and above 0.6.
        /// </summary>
        [SerializeField]
        float volumeOneThreshold = 0.3f;
        [SerializeField]
        float volumeTwoThreshold = 0.6f;
        
        public Slider VolumeSlider => volumeSlider;

        public void UpdateVolumeSlider(float volume)
        {
            // Assigning the value here can fire the slider's own onValueChanged listeners when the
            // value differs.
            volumeSlider.value = volume;

            foreach (var indicator in environmentalVolumeIndicator)
            {
                indicator.sprite = EnvironmentalVolumeSprite(volume);
            }
            environmentalVolumeMuteIndicator.SetActive(volume == 0f);
        }
        
        /// <summary>
        /// Maps a volume to a sprite using the thresholds: with the defaults, 0 gives volumeMute,
        /// 0.2 gives volumeOne, 0.45 gives volumeTwo and 0.8 gives volumeThree.
        /// </summary>
        Sprite EnvironmentalVolumeSprite(float volume)
        {
            switch (volume)
            {
                case 0:
                    return volumeMute;
                case > 0 when volume < volumeOneThreshold:
                    return volumeOne;
                case var v when v > volumeOneThreshold && v < volumeTwoThreshold:
                    return volumeTwo;
                case var v when v > volumeTwoThreshold:
                    return volumeThree;
                default:
                    return volumeThree;
            }
        }
    }
}
