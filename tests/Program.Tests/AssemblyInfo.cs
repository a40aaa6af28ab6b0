using Xunit;

// The EditModel client keeps process-wide state (SystemLimits.Instance, one Mono dispatcher thread), so
// the test classes that connect to appliance stand-ins run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
