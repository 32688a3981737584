/*
 * Sets Unity's frame-rate cap and vsync for normal or low-power running.
 */
using UnityEngine;

namespace Tangle.App.Unity {
    public static class PerformanceSettings {

        public static void Setup(bool lowMode) {
            Application.targetFrameRate = lowMode ? 30 : -1;
            QualitySettings.vSyncCount = lowMode ? 0 : 1;
        }

        public static void Limit(bool limit, bool lowMode) {
            // In low mode this caps at 5 fps when limited and 30 otherwise. Outside low mode it is
            // -1 either way, Unity's default uncapped rate.
            Application.targetFrameRate = limit ? (lowMode) ? 5 : -1 : (lowMode) ? 30 : -1;
            QualitySettings.vSyncCount = lowMode ? 0 : 1;
        }
    }
}
