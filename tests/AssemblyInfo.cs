using Xunit;

// The engine stand-in has one main thread and static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
