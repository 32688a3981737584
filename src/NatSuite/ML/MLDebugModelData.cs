/*
 * Holds a serialized ONNX or TFLite model as an asset: the raw graph bytes, class labels,
 * preprocessing settings and the hub flags that steer execution. Deserialize builds an MLEdgeModel
 * from the graph bytes and the stored flags. SupportedFlags gives, for each platform, the groups
 * of flag choices that can be offered there. The two members share no state beyond the serialized
 * fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NatSuite.ML {

    using Features;
    using Internal;
    using AudioFormat = MLModelData.AudioFormat;
    using Normalization = MLModelData.Normalization;

    /// <summary>
    /// Debug ML model data holder.
    /// This allows you to serialize an ML model file (ONNX or TFLite) for machine learning
    /// inference with NatML in both edit and play mode.
    /// </summary>
    public sealed class MLDebugModelData : ScriptableObject {

        #region ---[Model]
        /// <summary>
        /// Raw model file bytes, handed unchanged to MLEdgeModel on each Deserialize call.
        /// </summary>
        [SerializeField, HideInInspector] internal byte[] graph;
        [field: SerializeField, HideInInspector] public string[] labels { get; internal set; }
        #endregion

        #region ---[Preprocessing]
        [field: SerializeField, HideInInspector] public Normalization normalization { get; internal set; }
        [field: SerializeField, HideInInspector] public MLImageFeature.AspectMode aspectMode { get; internal set; }
        [field: SerializeField, HideInInspector] public AudioFormat audioFormat { get; internal set; }
        #endregion


        #region --[Execution]
        /// <summary>
        /// Bitwise combination of NMLHubFlags values, read once per Deserialize call.
        /// </summary>
        [field: SerializeField, HideInInspector] public NMLHubFlags flags { get; internal set; }
        #endregion


        #region --[Deserialize]

        /// <summary>
        /// The flags property is copied into a local because C# cannot take the address of an
        /// auto-property's backing field. The pointer refers to stack memory and stays valid only
        /// until this method returns.
        /// </summary>
        public unsafe MLModel Deserialize () {
            var flags = this.flags;
            return new MLEdgeModel(null, graph, &flags);
        }

        /// <summary>
        /// Builds a new dictionary on every call, so callers may modify it freely. Each key names
        /// an option group, and each array starts with zero, meaning no flag from that group. For
        /// example, Android's provider group offers either zero or NNAPI.
        /// </summary>
        public static Dictionary<string, NMLHubFlags[]> SupportedFlags (RuntimePlatform platform) {
            switch (platform) {
                case RuntimePlatform.Android: return new Dictionary<string, NMLHubFlags[]> {
                    ["optimization"] = new [] { (NMLHubFlags)0, NMLHubFlags.BasicOptimizations, NMLHubFlags.ExtendedOptimizations, NMLHubFlags.AllOptimizations },
                    ["execution"] = new [] { (NMLHubFlags)0, NMLHubFlags.ParallelExecution },
                    ["provider"] = new [] { (NMLHubFlags)0, NMLHubFlags.NNAPI },
                    ["precision"] = new [] { (NMLHubFlags)0, NMLHubFlags.PrecisionFP16 },
                    ["layout"] = new [] { (NMLHubFlags)0, NMLHubFlags.ChannelsFirst },
                };
                // iOS adds a partitioning group and has no precision or layout groups, unlike
                // Android.
                case RuntimePlatform.IPhonePlayer: return new Dictionary<string, NMLHubFlags[]> {
                    ["optimization"] = new [] { (NMLHubFlags)0, NMLHubFlags.BasicOptimizations, NMLHubFlags.ExtendedOptimizations, NMLHubFlags.AllOptimizations },
                    ["execution"] = new [] { (NMLHubFlags)0, NMLHubFlags.ParallelExecution },
                    ["provider"] = new [] { (NMLHubFlags)0, NMLHubFlags.CoreML },
                    ["partitioning"] = new [] { (NMLHubFlags)0, NMLHubFlags.SubgraphPartitioning },
                };
                // The macOS editor and player share one table, the same as iOS's.
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer: return new Dictionary<string, NMLHubFlags[]> {
                    ["optimization"] = new [] { (NMLHubFlags)0, NMLHubFlags.BasicOptimizations, NMLHubFlags.ExtendedOptimizations, NMLHubFlags.AllOptimizations },
                    ["execution"] = new [] { (NMLHubFlags)0, NMLHubFlags.ParallelExecution },
                    ["provider"] = new [] { (NMLHubFlags)0, NMLHubFlags.CoreML },
                    ["partitioning"] = new [] { (NMLHubFlags)0, NMLHubFlags.SubgraphPartitioning },
                };
                // Windows has only optimization, execution and DirectML provider groups.
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor: return new Dictionary<string, NMLHubFlags[]> {
                    ["optimization"] = new [] { (NMLHubFlags)0, NMLHubFlags.BasicOptimizations, NMLHubFlags.ExtendedOptimizations, NMLHubFlags.AllOptimizations },
                    ["execution"] = new [] { (NMLHubFlags)0, NMLHubFlags.ParallelExecution },
                    ["provider"] = new [] { (NMLHubFlags)0, NMLHubFlags.DirectML },
                };
                // Unlisted platforms get an empty dictionary rather than null.
                default: return new Dictionary<string, NMLHubFlags[]> { };
            }
        }

        #endregion
    }
}
