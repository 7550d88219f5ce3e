using Xunit;

// The engine stand-in, the transport and the game's singletons are process-wide, as in Unity.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
