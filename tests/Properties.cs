using Xunit;

// The stand-in's active provider is one for the process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
