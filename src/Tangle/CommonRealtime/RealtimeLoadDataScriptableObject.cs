using Normal.Realtime;
using UnityEngine;

namespace Tangle.CommonRealtime
{
    /// <summary>
    /// Asset loaded by name through Resources in CreateRealtimeObject, so it has to live under a
    /// Resources folder.
    /// </summary>
    [CreateAssetMenu(
        fileName = "RealtimeLoadData",
        menuName = "ScriptableObjects/RealtimeLoadDataScriptableObject",
        order = 1)]
    public class RealtimeLoadDataScriptableObject : ScriptableObject
    {
        /// <summary>
        /// Prefab for Normcore realtime gameObject.
        /// Should contain Realtime Component and CommonRealtimeManager derivative Component
        /// </summary>
        public Realtime realtimeRootPrefab;

        /// <summary>
        /// Must be of type NormcoreAppSettings if used.
        /// </summary>
        public ScriptableObject normalAppSettings;
    }
}
