using Xunit;

// The tests share the registry and ServiceApi's static base address, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
