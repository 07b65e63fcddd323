using Xunit;

// The tests share one database and one working folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
