using Xunit;

// The stand-in's host is one application per process (like the plug-in), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
