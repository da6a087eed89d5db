using Xunit;

// The control-rule grammar of part 005 is shared and not thread-safe, and tests share one embedded database folder layout: run tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
