namespace NatSuite.ML.Internal {

    /// <summary>
    /// Each member is a single distinct bit, so options from different groups combine with bitwise
    /// OR. For example, BasicOptimizations | ParallelExecution gives 0x0480, and zero means no
    /// option is set.
    /// </summary>
    [System.Flags]
    public enum NMLHubFlags : int {
        #region --General--
        /// <summary>
        /// Enable ML features.
        /// </summary>
        Hub             = 0x0001,
        #endregion


        #region --Execution Provider--
        /// <summary>
        /// Enable execution on CoreML provider (iOS).
        /// </summary>
        CoreML          = 0x0002,
        /// <summary>
        /// Enable execution on Neural Networks API provider (Android).
        /// </summary>
        NNAPI           = 0x0004,
        /// <summary>
        /// Enable execution on DirectML provider (Windows).
        /// </summary>
        DirectML        = 0x0008,
        #endregion


        #region --Optimization--
        /// <summary>
        /// Enable optimizations that are compatible with most execution providers.
        /// </summary>
        BasicOptimizations     = 0x0080,
        /// <summary>
        /// Enable advanced optimizations.
        /// </summary>
        ExtendedOptimizations  = 0x0100,
        /// <summary>
        /// Enable all possible optimizations.
        /// May impact session load time.
        /// </summary>
        AllOptimizations       = 0x0200,
        #endregion


        #region --Runtime--
        /// <summary>
        /// Enable multi-threaded execution on CPU.
        /// </summary>
        ParallelExecution = 0x0400,
        #endregion


        #region --Execution Policy--
        /// <summary>
        /// Enable support for FP16 execution by the provider.
        /// </summary>
        PrecisionFP16 = 0x1000,
        /// <summary>
        /// Compute with operators in `channels_first` format.
        /// </summary>
        ChannelsFirst = 0x2000,
        /// <summary>
        /// Enable partitioning of CoreML execution to Neural Engine.
        /// </summary>
        SubgraphPartitioning = 0x00010000,
        #endregion
    }
}
