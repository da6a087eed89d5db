using Xunit;

// The grammar of the control-rule language (DalmeVia) is shared and not thread-safe, and tests share one embedded database folder layout: run tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
