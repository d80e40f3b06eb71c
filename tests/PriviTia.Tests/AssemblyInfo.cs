using Xunit;

// The library keeps static state (asset tables, caches, file IO), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
