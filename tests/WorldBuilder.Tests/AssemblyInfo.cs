using Xunit;

// The stand-in's scene and the managers are static
[assembly: CollectionBehavior(DisableTestParallelization = true)]
