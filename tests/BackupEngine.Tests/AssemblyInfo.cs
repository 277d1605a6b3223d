using Xunit;

// The engine keeps its settings folder and log file in statics: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
