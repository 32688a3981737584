// Stand-in for NatML (NatSuite.ML): the model types that MLDebugModelData builds. Inference has no runtime
// here, so an edge model only keeps the graph bytes and execution flags it was made from. The flags enum
// (NMLHubFlags) is the project's own (NatSuite.ML.Internal), so the constructor takes the pointer to it untyped.
using System;

namespace NatSuite.ML
{
    public abstract class MLModel
    {
    }

    public sealed class MLEdgeModel : MLModel
    {
        readonly byte[] graph;
        readonly int flags;

        // The package-internal constructor; session is the hub session, null for a local graph.
        public unsafe MLEdgeModel(string session, byte[] graph, void* flags)
        {
            this.graph = graph ?? throw new ArgumentNullException(nameof(graph));
            this.flags = flags == null ? 0 : *(int*)flags;
        }
    }

    public sealed class MLModelData
    {
        [Serializable] public struct Normalization { }
        [Serializable] public struct AudioFormat { }
    }
}

namespace NatSuite.ML.Features
{
    public sealed class MLImageFeature
    {
        public enum AspectMode { ScaleToFit = 0, AspectFill = 1, AspectFit = 2 }
    }
}
