using Xunit;

// The library keeps process-wide state (contexts, communicators, caches): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
