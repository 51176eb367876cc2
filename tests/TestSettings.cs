using Xunit;

// The engine keeps static state (the physics world, the network, the game's instances): test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
