using Xunit;

// The tests share process-wide state (current directory, singletons, stand-in processes).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
